internal static partial class EmbeddedAssemblyResolver
{
    private sealed partial class EmbeddedAssemblyInfo
    {
        /// <summary>
        /// Loads, once, the assembly held in the manifest resource this entry is named after;
        /// null where the build embeds none.
        /// </summary>
        internal System.Reflection.Assembly GetAssembly()
        {
            if (_asm == null)
            {
                lock (this)
                {
                    if (_asm == null)
                    {
                        using (System.IO.Stream stream = EmbeddedAssemblyResolver._asm.GetManifestResourceStream(_resName))
                        {
                            if (stream == null) { return null; }
                            byte[] bytes = new byte[stream.Length];
                            stream.Read(bytes, 0, bytes.Length);
                            _asm = System.Reflection.Assembly.Load(bytes);
                        }
                    }
                }
            }
            return _asm;
        }
    }
}
