namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// ICall interface
    /// </summary>
    public interface ICall
    {
        /// <summary>
        /// CallId
        /// </summary>
        string CallId { get; set; }

        /// <summary>
        /// CallState
        /// </summary>
        CallState CallState { get; set; }

        /// <summary>
        /// CallDirection
        /// </summary>
        CallDirection CallDirection { get; set; }

        /// <summary>
        /// ConferenceId
        /// </summary>
        string ConferenceId { get; set; }

        /// <summary>
        /// OnRemotehold
        /// </summary>
        bool OnRemotehold { get; set; }

        /// <summary>
        /// DisplayName
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// RemotePartyNumber
        /// </summary>
        string RemotePartyNumber { get; set; }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        string ToString();
    }
}
