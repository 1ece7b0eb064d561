/*
 * Log entry kinds as one-bit flags, so several kinds combine with OR.
 */
using Newtonsoft.Json;
using System;

namespace Cyrotor.Services
{
    [Flags]
    public enum LogEntryType
    {
        Info = 0x0001,
        Operating = 0x0002,
        Debug = 0x0004,
        Error = 0x0008
    }
}
