/*
 * Pairs a LanguageId with a display name, keeping an empty string when the name is null.
 */
namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    public class Language
    {
        public Language(LanguageId id, string name)
        {
            Id = id;
            Name = name ?? "";
        }

        public LanguageId Id { get; }
        public string Name { get; }
    }
}
