using System;

namespace com.zalrenex
{
    /// <summary>
    /// Flags of a message sent through the MessageManager.
    /// </summary>
    [Flags]
    public enum TypeMessage
    {
        forUser = 1
    }
}
