/*
 * Names the internal update flows: standard update, transfer only, or deferred update.
 */
namespace CydaZo.FirmwareUpdate
{
    internal enum UpdateFlow
    {
        StandardUpdate,
        TransferOnly,
        DeferUpdate,
    }
}
