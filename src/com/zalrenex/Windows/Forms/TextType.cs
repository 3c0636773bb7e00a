using System;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// Type of element held by a textbox based control; TextBoxHelper validates, steps and
    /// formats the text by it.
    /// </summary>
    public enum TextType
    {
        Text = 0,
        Integer,
        PositiveInteger,
        Decimal,
        PositiveDecimal,
        Time,
        TimeWithSeconds,
        IP,

        // Older names still used by some forms
        Alphabetic = Text,
        Numerical = PositiveInteger,
        NumericAcceptNegative = Integer
    }
}
