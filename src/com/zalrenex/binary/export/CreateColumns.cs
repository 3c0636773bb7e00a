using System;

namespace com.zalrenex.binary.export
{
    /// <summary>
    /// Which columns an export adds for data found in the files but not defined: none, all, or
    /// all but those the flags drop (unknown data type or probe, data type already exported).
    /// </summary>
    [Flags]
    public enum CreateColumns
    {
        none = 0,
        NONE = none,
        noCreate = none,
        UnknowDatatype = 1,
        UnknowProbe = 2,
        duplicateDatatype = 4,
        duplicateDatatypeForDataColumn = 8,
        all = 16
    }
}
