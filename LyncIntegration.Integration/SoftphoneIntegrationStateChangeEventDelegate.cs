/*
 * Callback signature that hands the host an IntegrationState with its connected flag.
 */
using SoftphoneIntegrationPartInterface;

namespace LyncIntegration.Integration
{
    internal delegate void SoftphoneIntegrationStateChangeEventDelegate(IntegrationState integrationState);
}
