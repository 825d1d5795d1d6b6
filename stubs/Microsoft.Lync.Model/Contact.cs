// Stand-in for the Lync 2013 SDK's Contact, ContactInformationType,
// PublishableContactInformationType and ContactInformationChangedEventArgs (assembly
// Microsoft.Lync.Model), as far as 056 uses them for the user's own contact.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model
{
    /// <summary>
    /// The SDK's ContactInformationType has many more members, such as DisplayName; this stub has
    /// only these three, so other information cannot be asked for.
    /// </summary>
    public enum ContactInformationType
    {
        Availability,
        Activity,
        ContactEndpoints,
    }

    /// <summary>
    /// The SDK also lets more kinds be published, such as PersonalNote; this stub has only
    /// availability and activity.
    /// </summary>
    public enum PublishableContactInformationType
    {
        Availability,
        ActivityId,
    }

    public class ContactInformationChangedEventArgs : EventArgs
    {
        internal ContactInformationChangedEventArgs(IEnumerable<ContactInformationType> changedContactInformation)
        {
            ChangedContactInformation = changedContactInformation;
        }

        public IEnumerable<ContactInformationType> ChangedContactInformation { get; }
    }

    public class Contact
    {
        private readonly List<ContactEndpoint> endpoints = new List<ContactEndpoint>();
        private int availability;
        private string activity = string.Empty;

        internal Contact()
        {
        }

        public event EventHandler<ContactInformationChangedEventArgs> ContactInformationChanged;

        /// <summary>
        /// Availability comes as the number of a ContactAvailability, Activity as text and
        /// ContactEndpoints as a List&lt;object&gt; of ContactEndpoint.
        /// </summary>
        public object GetContactInformation(ContactInformationType contactInformationType)
        {
            switch (contactInformationType)
            {
                case ContactInformationType.Availability:
                    return availability;
                case ContactInformationType.Activity:
                    return activity;
                case ContactInformationType.ContactEndpoints:
                    lock (endpoints)
                    {
                        return new List<object>(endpoints);
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(contactInformationType));
            }
        }

        internal void Update(int newAvailability, string newActivity)
        {
            var changed = new List<ContactInformationType>();
            if (newAvailability != availability)
            {
                changed.Add(ContactInformationType.Availability);
            }

            if (newActivity != activity)
            {
                changed.Add(ContactInformationType.Activity);
            }

            availability = newAvailability;
            activity = newActivity;
            if (changed.Count > 0)
            {
                ContactInformationChanged?.Invoke(this, new ContactInformationChangedEventArgs(changed));
            }
        }

        internal void AddEndpoint(ContactEndpoint endpoint)
        {
            lock (endpoints)
            {
                endpoints.Add(endpoint);
            }
        }
    }
}
