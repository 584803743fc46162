/*
 * Holds foreground and background colors as two parallel arrays of ARGB integers, addressed by
 * index. New instances start from copies of the five-entry standard arrays, and the static dark
 * arrays are a further preset. Values are converted to and from Color on each get and set, and
 * Clone copies both arrays.
 */
using System;
using System.Drawing;

namespace bravelia.TraceListener
{
    public sealed class ForeBackColorArray : ICloneable
    {
        public static int[] mStdForeColors = { Color.Blue.ToArgb(), Color.Black.ToArgb(), Color.Black.ToArgb(), Color.Black.ToArgb(), Color.White.ToArgb() };
        public static int[] mStdBackColors = { Color.White.ToArgb(), Color.FromArgb(128, 255, 128).ToArgb(), Color.Yellow.ToArgb(), Color.FromArgb(255, 128, 0).ToArgb(), Color.Red.ToArgb() };
        public static int[] mDarkForeColors = { Color.Cyan.ToArgb(), Color.Lime.ToArgb(), Color.Yellow.ToArgb(), Color.FromArgb(255, 128, 0).ToArgb(), Color.Red.ToArgb() };
        public static int[] mDarkBackColors = { Color.Black.ToArgb(), Color.Black.ToArgb(), Color.Black.ToArgb(), Color.Black.ToArgb(), Color.Black.ToArgb() };

        /// <summary>
        /// Cloned so that a default instance does not write into the shared static arrays.
        /// </summary>
        private int[] mForeColors = (int[])mStdForeColors.Clone();
        private int[] mBackColors = (int[])mStdBackColors.Clone();

        public ForeBackColorArray() { }

        /// <summary>
        /// Each Color becomes its ARGB integer; the two arrays keep the lengths passed in, which
        /// need not match.
        /// </summary>
        public ForeBackColorArray(Color[] foreColors, Color[] backColors)
        {
            mForeColors = new int[foreColors.Length];
            for (int i = foreColors.Length - 1; i >= 0; i--)
            {
                mForeColors[i] = foreColors[i].ToArgb();
            }

            mBackColors = new int[backColors.Length];
            for (int i = backColors.Length - 1; i >= 0; i--)
            {
                mBackColors[i] = backColors[i].ToArgb();
            }
        }

        public ForeBackColorArray(int[] foreColors, int[] backColors)
        {
            mForeColors = (int[])foreColors.Clone();
            mBackColors = (int[])backColors.Clone();
        }

        /// <summary>
        /// Returns and stores the array itself, not a copy, so edits made through it change this
        /// instance.
        /// </summary>
        public int[] ForeColors
        {
            get { return mForeColors; }
            set { mForeColors = value; }
        }

        public int[] BackColors
        {
            get { return mBackColors; }
            set { mBackColors = value; }
        }

        public Color getForeColor(int index)
        {
            // An index outside the array throws IndexOutOfRangeException; FromArgb keeps the
            // stored alpha.
            return Color.FromArgb(mForeColors[index]);
        }

        public Color getBackColor(int index)
        {
            return Color.FromArgb(mBackColors[index]);
        }

        public void setForeColor(int index, Color color)
        {
            mForeColors[index] = color.ToArgb();
        }

        public void setBackColor(int index, Color color)
        {
            mBackColors[index] = color.ToArgb();
        }

        public object Clone()
        {
            // Copies both arrays so the clone and the original change independently.
            return new ForeBackColorArray() { mForeColors = (int[])mForeColors.Clone(), mBackColors = (int[])mBackColors.Clone() };
        }
    }
}
