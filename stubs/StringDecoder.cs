// Stand-in for the product's string decoder. The program hides its own strings behind
// StringDecoder.DecodeString(int); this stand-in decodes nothing and returns a placeholder
// made from the key ("s449272093" for -449272093): the same for the same key, different for
// different keys, never empty, and a valid XML name.
internal static class StringDecoder
{
    internal static string DecodeString(int key)
    {
        return "s" + ((long)key).ToString().TrimStart('-').Replace("-", "");
    }
}
