namespace BluecorePsKeyApi
{
    /// <summary>
    /// There are many other persistent store keys available in the hardware. Some of those keys are accessible only with
    /// special firmware builds. The keys listed here are the ones available without additional firmware changes.
    /// </summary>
    public enum PS_KEY_ID
    {
        /// <summary>
        /// Each value is the key's numeric identifier in the chip's persistent store, so changing
        /// one addresses a different key.
        /// </summary>
        PS_KEY_ID_BD_ADDR = 0x0001,
        PS_KEY_ID_SERIAL_NUMBER = 0x02C3,
        PS_KEY_INITIAL_BOOTMODE = 0x03CD,
    }

    /// <summary>
    /// Calling tools read these numeric codes to learn the outcome of open, read, write and clear
    /// steps, so existing values must keep their numbers.
    /// </summary>
    public enum ReturnCode
    {
        /// <summary>
        /// Zero alone means success.
        /// </summary>
        OK = 0, //! No Error
        Success = OK,
        NOT_OPENED = 1, //! Error due PS Key file closure, during PS Key management operation
        ALREADY_OPEN = 2, //! Error due PS Key  already open  when the open operation is triggered
        OPEN_FAILED = 3, //! Error due  PS Key file open failure.
        READ_FAILED = 4, //! Error due  read error for a valid PS key
        WRITE_FAILED = 5, //! Error due  write error for a valid PS key
        CLEAR_FAILED = 6, //!  Error due  clear operation of PS key file failure
        MAX_LENGTH_EXCEEDED = 7, //! Error due to length field of the passed PS Key exceeding the maximum length.
    }
}
