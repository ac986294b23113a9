/*
 * Sequential-layout struct holding one call ID, marshalled as a UTF-16 string pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace AgatConnector
{
    [StructLayout(LayoutKind.Sequential)]
    public struct MakeCallResult
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public String CallID;
    }
}
