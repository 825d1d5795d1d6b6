// Stand-in for the Lync 2013 SDK's Microsoft.Lync.Controls.ContactAvailability (assembly
// Microsoft.Lync.Controls), with the names 056 uses. The values are the Lync availability codes
// that the client publishes and GetContactInformation(Availability) returns as a number.
namespace Microsoft.Lync.Controls
{
    public enum ContactAvailability
    {
        None = 0,
        Free = 3500,
        FreeIdle = 5000,
        Busy = 6500,
        BusyIdle = 7500,
        DoNotDisturb = 9500,
        Away = 15500,
    }
}
