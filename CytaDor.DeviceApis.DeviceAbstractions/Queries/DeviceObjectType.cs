/*
 * Numeric values of the DevObjectType property; Aqs.FormatValue writes enum values as these
 * integers, so AQS queries compare against them.
 */
namespace CytaDor.DeviceApis.DeviceAbstractions.Queries
{
    /// <summary>
    /// Values of System.Devices.DevObjectType.
    /// </summary>
    public enum DeviceObjectType
    {
        Unknown = 0,
        DeviceInterface = 1,
        DeviceContainer = 2,
        Device = 3,
        DeviceInterfaceClass = 4,
        AssociationEndpoint = 5,
        AssociationEndpointContainer = 6,
        AssociationEndpointService = 7,
    }
}
