using System;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// A control that can be made read-only instead of disabled (see ViewParser.setEnabled).
    /// </summary>
    public interface IReadOnly
    {
        bool ReadOnly { get; set; }
    }
}
