namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// ILogger interface
    /// </summary>
    public interface ILogger
    {
        #region Methods

        /// <summary>
        /// Write a message to a log.
        /// </summary>
        /// <param name="message">Message to log</param>
        void Write(string message);

        #endregion Methods
    }
}
