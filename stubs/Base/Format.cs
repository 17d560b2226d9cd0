// Stands in for the client framework library Base: text formatting for labels.
using System.Drawing;

namespace Base
{
    public static class Format
    {
        /// <summary>Breaks the line with '\n' between words so each part fits the width in the font.</summary>
        public static void TextWordWrap(ref string line, Graphics g, Font font, int width)
        {
            string[] words = line.Split(' ');
            string result = string.Empty;
            string current = string.Empty;
            foreach (string word in words)
            {
                string next = current.Length == 0 ? word : current + " " + word;
                if (current.Length > 0 && g.MeasureString(next, font).Width > width)
                {
                    result += current + "\n";
                    current = word;
                }
                else
                    current = next;
            }
            line = result + current;
        }
    }
}
