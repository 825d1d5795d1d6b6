/*
 * Pairs a TargetID with a display name, fixed at construction.
 */
namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    public class Target
    {
        public Target(TargetID id, string name)
        {
            Id = id;
            Name = name;
        }

        public TargetID Id { get; }
        public string Name { get; }
    }
}
