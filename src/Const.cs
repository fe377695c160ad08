using System;
using System.Windows.Forms;

namespace Alligator
{
    /// <summary>
    /// One constituent's display settings, slope and bias calibration, and limits; values are
    /// stored unchecked, so Lal, Lwl, Uwl and Ual may arrive in any order.
    /// </summary>
    public class Const
    {
        public string Constituent { get; set; } // GUID into Constituents table in database as the Key to the record
        public string Name { get; set; } // description of the constituent
        public float Bias { get; set; } // bias to add to the data before inference test and before displaying as the Prediction
        public float Slope { get; set; } // the Prediction is the probe data multipled by the Slope then biased by the Bias
        public string Unit { get; set; } // String descrbing the unit of the prediction
        public bool Display { get; set; } // display the Prediction ?
        public int Decimals { get; set; } // Display to how many decimal places ?
        public int Position { get; set; } // Position field used when sorting/displaying the predictions
        public float Lal { get; set; } // Lower accept limit used for soft sensor and NIR status and to pick preferenced measurements for calibration model building
        public float Lwl { get; set; } // Lower warn limit used for soft sensor and NIR status and to pick preferenced measurements for calibration model building
        public float Uwl { get; set; } // Upper warn limit used for soft sensor and NIR status and to pick preferenced measurements for calibration model building
        public float Ual { get; set; } // Upper accept limit used for soft sensor and NIR status and to pick preferenced measurements for calibration model building
        /// <summary>
        /// Leaves Constituent, Name and Unit null and every number zero, Slope included.
        /// </summary>
        public Const()
        {
        }
        /// <summary>
        /// Decimals comes before display here, unlike the property order, so positional callers
        /// must follow this signature.
        /// </summary>
        public Const(String Const, String name, float bias, float slope, String unit, int decimals, Boolean display, int position, float lal, float lwl, float uwl, float ual)
        {
            // Parameter Const fills Constituent.
            Constituent = Const;
            Name = name;
            Bias = bias;
            Slope = slope;
            Unit = unit;
            Decimals = decimals;
            Display = display;
            Position = position;
            Lal = lal;
            Lwl = lwl;
            Uwl = uwl;
            Ual = ual;
        }
    }
}
