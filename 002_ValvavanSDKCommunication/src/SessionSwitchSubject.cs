/*
 * Values count up from 0, so the obsolete NonValvavan holds 3; removing it would renumber every
 * later member.
 */
using System;

namespace Valvavan.SDK.Communication
{
    public enum SessionSwitchSubject
    {
        RFID,
        Dongle,
        Proximity,
        [Obsolete("use 'Manual' instead")]
        NonValvavan,
        AccessCancelled,
        WinBle,
        Manual
    }
}
