// Stand-in for the property value types of the vendor's PanaCastAPI.dll (the PanaCast camera SDK).
namespace PanaCastAPI
{
    /// <summary>
    /// A camera property as read: its id, the key of its current value and the allowed keys.
    /// </summary>
    public class ManagedReadPropertyValue
    {
        public string guid;
        public int currValueKey;
        public int[] valueRange;
    }

    /// <summary>
    /// A value to write to a camera property.
    /// </summary>
    public class ManagedWritePropertyValue
    {
        public string guid;
        public int value;

        public ManagedWritePropertyValue(string guid, int value)
        {
            this.guid = guid;
            this.value = value;
        }
    }
}
