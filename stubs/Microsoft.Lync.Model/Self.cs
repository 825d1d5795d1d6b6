// Stand-in for the Lync 2013 SDK's Self (assembly Microsoft.Lync.Model): the signed-in user.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Lync.Model
{
    public class Self
    {
        private readonly LyncClient client;

        internal Self(LyncClient client)
        {
            this.client = client;
            Contact = new Contact();
        }

        public Contact Contact { get; }

        /// <summary>
        /// Publishes the user's availability (a ContactAvailability value) and activity; the client
        /// then reports the changed contact information.
        /// </summary>
        public IAsyncResult BeginPublishContactInformation(IDictionary<PublishableContactInformationType, object> contactInformation, AsyncCallback contactInformationCallback, object state)
        {
            var fields = new List<object> { "publish" };
            fields.AddRange(contactInformation.Select(i => i.Key + "=" + (i.Key == PublishableContactInformationType.Availability ? Convert.ToInt32(i.Value) : i.Value)));
            return client.Request(contactInformationCallback, state, fields.ToArray());
        }
    }
}
