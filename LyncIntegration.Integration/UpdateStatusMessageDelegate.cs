/*
 * Callback signature for passing along a single status message string.
 */
namespace LyncIntegration.Integration
{
    internal delegate void UpdateStatusMessageDelegate(string msg);
}
