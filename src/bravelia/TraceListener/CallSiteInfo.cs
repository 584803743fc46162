namespace bravelia.TraceListener
{
    /// <summary>
    /// Where an event was logged: source file (held in namespaceName), class, method and line.
    /// </summary>
    internal sealed class CallSiteInfo
    {
        internal string namespaceName;
        internal string className;
        internal string methodName;
        internal uint lineNumber;

        internal string FilePath { get { return namespaceName; } }
        internal uint LineNumber { get { return lineNumber; } }

        internal bool IsValid()
        {
            return !string.IsNullOrEmpty(namespaceName) || !string.IsNullOrEmpty(className) || !string.IsNullOrEmpty(methodName);
        }

        public override string ToString()
        {
            return string.Format("{0}.{1} {2}({3})", className, methodName, namespaceName, lineNumber);
        }
    }
}
