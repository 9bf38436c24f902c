namespace Lantano.Maintenance.Droid
{
    /// <summary>
    /// State of the device's NFC reader as NfcHelper reports it. DoesNotExist and NoAdapter are
    /// other names some screens use for NotSupported.
    /// </summary>
    public enum NfcState
    {
        Ready,
        NotSupported,
        Disabled,
        DoesNotExist = NotSupported,
        NoAdapter = NotSupported,
    }
}
