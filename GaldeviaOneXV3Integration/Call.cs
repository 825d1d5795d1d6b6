using System;

namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// Internal representation of a call
    /// </summary>
    public class Call : ICall
    {
        /// <summary>
        /// Gets or sets the call identifier.
        /// </summary>
        /// <value>
        /// The call identifier.
        /// </value>
        public string CallId { get; set; }
        /// <summary>
        /// Gets or sets the state of the call.
        /// </summary>
        /// <value>
        /// The state of the call.
        /// </value>
        public CallState CallState { get; set; }

        /// <summary>
        /// Gets or sets the call direction.
        /// </summary>
        /// <value>
        /// The call direction.
        /// </value>
        public CallDirection CallDirection { get; set; }

        /// <summary>
        /// Gets or sets the conference identifier.
        /// </summary>
        /// <value>
        /// The conference identifier.
        /// </value>
        public string ConferenceId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [on remote hold].
        /// </summary>
        /// <value>
        /// <c>true</c> if [on remote hold]; otherwise, <c>false</c>.
        /// </value>
        public bool OnRemotehold { get; set; }

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the remote party number.
        /// </summary>
        /// <value>
        /// The remote party number.
        /// </value>
        public string RemotePartyNumber { get; set; }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Used for log lines. A null CallId, DisplayName, RemotePartyNumber or ConferenceId is
            // written as an empty slot and does not throw. The "type" label shows the call
            // direction. Calls.PlaceCall never sets OnRemotehold, so calls created there always
            // show false here.
            return string.Format("Id: {0}, type: {1}, state: {2}, displayname: {3}, remotePartyNumber: {4}, conferenceId: {5}, onRemoteHold: {6}", CallId, CallDirection, CallState, DisplayName, RemotePartyNumber, ConferenceId, OnRemotehold);
        }
    }
}
