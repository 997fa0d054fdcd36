/*
 * Immutable event data pairing a workstation ID with whether logon is currently possible for it.
 */
using System;

namespace Valvavan.BLE.Mobile.Helpers;

public class CanLogonChangedEventArgs : EventArgs
{
    public Guid WorkstationId { get; }

    public bool CanLogon { get; }

    public CanLogonChangedEventArgs(Guid workstationId, bool canLogon)
    {
        WorkstationId = workstationId;
        CanLogon = canLogon;
    }
}
