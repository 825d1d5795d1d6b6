/*
 * Pairs a SubtargetID with a display name, both fixed at construction.
 */
namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    public class Subtarget
    {
        public Subtarget(SubtargetID id, string name)
        {
            Id = id;
            Name = name;
        }

        public SubtargetID Id { get; }
        public string Name { get; }
    }
}
