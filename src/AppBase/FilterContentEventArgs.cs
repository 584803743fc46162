using System;
using System.Collections.Generic;

namespace AppBase
{
    /// <summary>
    /// Collects the values column ColIndex can be filtered by: FilterContents maps a sort key to
    /// the text shown and compared.
    /// </summary>
    public class FilterContentEventArgs : EventArgs
    {
        public FilterContentEventArgs(int colIndex)
        {
            ColIndex = colIndex;
            FilterContents = new SortedDictionary<object, string>();
        }

        public int ColIndex { get; private set; }

        public SortedDictionary<object, string> FilterContents { get; private set; }
    }
}
