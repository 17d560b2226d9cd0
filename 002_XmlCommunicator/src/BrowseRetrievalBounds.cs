/*
 * Holds an inclusive index window for a browse request, starting by default at lower 1 and upper
 * 0, and writes it as a bounds element with lower and upper attributes. MoveToNext and
 * MoveToPrevious shift the window by its own width.
 */
using System.Xml;

namespace XmlCommunicator
{
    public class BrowseRetrievalBounds
    {
        internal const string ClassElementName = "bounds";

        public static readonly int LowerDefault = 1;
        public static readonly int UpperUserDefault = 0;
        public static readonly int UpperUnbounded = -1;




        private int _LowerBound = LowerDefault;
        /// <summary>
        /// Udává nejnižší vrácený index
        /// </summary>
        public int LowerBound
        {
            get { return _LowerBound; }
            set { _LowerBound = value; }
        }


        private int _UpperBound = UpperUserDefault;
        /// <summary>
        /// Udává nejvyšší vrácený index
        /// </summary>
        public int UpperBound
        {
            get { return _UpperBound; }
            set { _UpperBound = value; }
        }

        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement(ClassElementName);
            writer.WriteAttributeString("lower",LowerBound.ToString());
            writer.WriteAttributeString("upper", UpperBound.ToString());
            writer.WriteEndElement();
        }

        public void MoveToNext()
        {
            _PreviousNext(true);
        }

        public void MoveToPrevious()
        {
            _PreviousNext(false);
        }

        /// <summary>
        /// The width is upper - lower + 1. For example, 1..50 has width 50: next gives 51..100, and
        /// previous from 51..100 gives 1..50. If stepping back would go below LowerDefault, the
        /// window snaps to 1..width, so 20..69 goes back to 1..50.
        /// </summary>
        private void _PreviousNext(bool next)
        {
            int lower = LowerBound;
            int upper = UpperBound;
            // With the default 1..0 the width is 0, so paging in either direction leaves the
            // bounds unchanged.
            int difference = upper - lower + 1;

            if (next)
            {
                lower += difference;
                upper += difference;
            }
            else
            {
                if (lower - difference < LowerDefault)
                {
                    lower = LowerDefault;
                    upper = difference;
                }
                else
                {
                    lower -= difference;
                    upper -= difference;
                }
            }
            LowerBound = lower;
            UpperBound = upper;
        }
    }
}
