using System;

namespace com.zalrenex
{
    /// <summary>
    /// Flags of a message sent through MessageManager; forUser messages are shown to the user.
    /// </summary>
    [Flags]
    public enum TypeMessage
    {
        forUser = 1
    }
}
