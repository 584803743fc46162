namespace bravelia.TraceListener
{
    /// <summary>
    /// Where an event was logged: source file, class, method and line.
    /// </summary>
    internal sealed class CallSiteInfo
    {
        internal string filePath;
        internal string className;
        internal string methodName;
        internal uint lineNumber;

        internal bool IsValid()
        {
            return !string.IsNullOrEmpty(filePath) || !string.IsNullOrEmpty(className) || !string.IsNullOrEmpty(methodName);
        }

        public override string ToString()
        {
            return string.Format("{0}.{1} {2}({3})", className, methodName, filePath, lineNumber);
        }
    }
}
