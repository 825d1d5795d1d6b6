/*
 * Pairs a device group and identifier. ProductTypeId packs them as group*256 + identifier, so
 * group 2 and identifier 5 give 517.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class DeviceType
    {
        public DeviceType(int group, int identifier)
        {
            Group = group;
            Identifier = identifier;
        }

        public int Group { get; }

        public int Identifier { get; }

        public int ProductTypeId => (Group * 256) + Identifier;
    }
}
