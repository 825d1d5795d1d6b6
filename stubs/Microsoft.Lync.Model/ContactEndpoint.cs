// Stand-in for the Lync 2013 SDK's ContactEndpoint and ContactEndpointType (assembly
// Microsoft.Lync.Model): the user's published phone endpoints.
namespace Microsoft.Lync.Model
{
    public enum ContactEndpointType
    {
        UserWork,
        UserHome,
    }

    public class ContactEndpoint
    {
        internal ContactEndpoint(ContactEndpointType type, string uri, string displayName)
        {
            Type = type;
            Uri = uri;
            DisplayName = displayName;
        }

        public ContactEndpointType Type { get; }

        public string DisplayName { get; }

        public string Uri { get; }
    }
}
