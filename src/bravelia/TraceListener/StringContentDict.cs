using System.Collections;
using System.Collections.Generic;

namespace bravelia.TraceListener
{
    /// <summary>
    /// Interns strings, so that equal texts of many entries share one instance, and lists them.
    /// </summary>
    internal sealed class StringContentDict : IEnumerable<string>
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        private readonly int _maxCount;

        internal StringContentDict() : this(int.MaxValue) { }

        /// <param name="maxCount">the most strings kept; past it, strings pass through unchanged</param>
        internal StringContentDict(int maxCount)
        {
            _maxCount = maxCount;
        }

        /// <summary>
        /// Replaces s by the kept instance of its text. Returns true when s was new.
        /// </summary>
        internal bool getString(ref string s)
        {
            if (s == null) { return false; }
            lock (_strings)
            {
                string known;
                if (_strings.TryGetValue(s, out known))
                {
                    s = known;
                    return false;
                }
                if (_strings.Count >= _maxCount) { return false; }
                _strings.Add(s, s);
                return true;
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            lock (_strings)
            {
                return new List<string>(_strings.Keys).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
