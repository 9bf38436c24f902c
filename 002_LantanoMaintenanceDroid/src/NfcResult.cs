namespace Lantano.Maintenance.Droid
{
    /// <summary>
    /// Values from NfcWrongState through CannotFormat are failures numbered from 0; successes start
    /// at 52, so a check for a value of 52 or above also takes in UnknownError.
    /// </summary>
    public enum NfcResult
    {
        NfcWrongState, // The NFC controller on the device is in the wrong state (turning on or off)
        NotSupported, // NFC is not supported on the device
        Disabled, // NFC is disabled on the device
        NoDispatch, //EnableDispatch has not been called for the current Activity
        NoIntent, // When calling HandleIntent, the passed in intent was null
        NotTagIntent, // The passed in intent was not a tag dispatch, this will happen if the user scans an NDEF or unformatted tag with no NDEF message while the app is in the forground
        NotNdef, // The tag does not support NDEF
        WrongMime, // MIME type is not text/plain
        WrongTag, // Not NdefFormatable in WriteTag method
        WrongTnf, // Unknown payload type
        WrongLangCodeLength, // Unknown language code length

        ReadonlyTag, // Attempt to write to a read-only tag
        NdefNotSupported, // Tag doesn't support NDEF writing, but is formatable
        NotEnoughSpace, // NDEF message too large for tag memory space
        CannotWrite, // The tag has a bad connection and writing failed
        CannotFormat, // The tag is formatable, but failed to format

        /// <summary>
        /// Fixed value kept apart from the failure codes above it.
        /// </summary>
        ReadSuccess = 52,
        WriteSuccess,
        UnknownError,
    }
}
