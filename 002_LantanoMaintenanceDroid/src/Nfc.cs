namespace Lantano.Maintenance.Droid
{
    /// <summary>
    /// NFC of the activity in front, for pages that write tags; it forwards to that activity's
    /// NfcHelper, which also receives the tag intents.
    /// </summary>
    internal static class Nfc
    {
        static NfcHelper Helper => ((ValuePickers.BaseActivity)DroidUtils.CurrentActivity).Nfc;

        internal static NfcState State => Helper.State;

        internal static bool WritePending => Helper.WritePending;

        internal static void StartWriting(string value) => Helper.StartWriting(value);

        internal static void CancelWriting() => Helper.CancelWriting();
    }
}
