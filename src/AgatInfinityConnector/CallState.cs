using System;

namespace AgatInfinityConnector
{
    /// <summary>
    /// The state of a call, numbered as the native library reports it.
    /// </summary>
    public enum CallState : UInt32
    {
        Unknown = 0,
        Dialing = 1,
        Ringing = 2,
        Connected = 3,
        Held = 4
    }
}
