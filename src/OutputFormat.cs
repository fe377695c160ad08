using System;
using System.Windows.Forms;

namespace Alligator
{
    /// <summary>
    /// Fileformat and Orientation are plain ints; nothing here limits them to the listed codes.
    /// </summary>
    public class OutputFormat
    {
        public String Name { get; set; }
        public String Description { get; set; }
        public int Fileformat { get; set; } // fileformat = 0 for Windows text (CR+CL) = 1 for Unix text (LF) = 2 fro Mac text (CR)
        public String Separator { get; set; }  // separator = <tab> | , | space
        public int Orientation { get; set; } // 0 = fill rows first then columns else fill columns first
        public String Sequence { get; set; }
        public OutputFormat()
        {
        }
    }
}
