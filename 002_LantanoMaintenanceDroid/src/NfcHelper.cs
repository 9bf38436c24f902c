/*
 * Wraps the activity's NFC adapter so that the activity can read and write a single NDEF text
 * record. The owner calls EnableNfcDispatch and DisableNfcDispatch to turn foreground dispatch on
 * and off, and passes each incoming intent to HandleIntent. HandleIntent writes the text armed by
 * StartWriting while WritePending is set, and otherwise reads. Either way, ReadedValue holds the
 * resulting text. On Android 4.3 and later, a nested broadcast receiver tracks adapter state
 * changes, re-enables dispatch when NFC comes back on, and raises NfcStateChanged.
 */
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using System;
using System.Globalization;
using System.Text;

namespace Lantano.Maintenance.Droid
{
    internal class NfcHelper
    {
        /// <summary>
        /// Compared against intent.Type in ReadTag, so only text/plain NDEF tags are read.
        /// </summary>
        internal static string MIME_TEXT_PLAIN = "text/plain";

        private readonly NfcAdapter nfcAdapter;
        private readonly NfcStateChangeReceiver receiver;
        /// <summary>
        /// Holds the well-known Text record type bytes as a plain array, because the NdefRecord
        /// constructor in WriteTag needs a byte[].
        /// </summary>
        private readonly byte[] rtdText;
        private readonly Android.App.Activity activity;

        private string valueToWrite;

        /// <summary>
        /// Lets DisableNfcDispatch unregister only a receiver that was actually registered, since
        /// Android throws when asked to unregister an unknown receiver.
        /// </summary>
        private bool recieverRegistered;

        /// <summary>
        /// Picks both the payload encoding and status bit 7 in WriteTag: UTF-8 when true, UTF-16
        /// when false.
        /// </summary>
        internal bool WriteInUTF8 { get; set; } = true;

        internal NfcHelper(Android.App.Activity activity)
        {
            this.activity = activity;

            // Null on devices without NFC, which State, the dispatch methods and HandleIntent each
            // check before using it.
            nfcAdapter = NfcAdapter.GetDefaultAdapter(activity);
            receiver = new NfcStateChangeReceiver(DoNfcStateChanged);

            rtdText = new byte[NdefRecord.RtdText.Count];
            NdefRecord.RtdText.CopyTo(rtdText, 0);
        }

        /// <summary>
        /// Checked in order, so a missing adapter reports NotSupported before IsEnabled is ever
        /// read.
        /// </summary>
        internal NfcState State
        {
            get
            {
                if (nfcAdapter == null)
                    return NfcState.NotSupported;
                if (!nfcAdapter.IsEnabled)
                    return NfcState.Disabled;
                return NfcState.Ready;
            }
        }

        internal bool WritePending { get; private set; }

        /// <summary>
        /// Arms the next tag intent that reaches HandleIntent for writing. WritePending is cleared
        /// only by CancelWriting, so later tags are also written until then.
        /// </summary>
        internal void StartWriting(string value)
        {
            valueToWrite = value;
            WritePending = true;
        }

        internal void CancelWriting()
        {
            WritePending = false;
            valueToWrite = String.Empty;
        }

        internal string ReadedValue { get; private set; }

        internal void DisableNfcDispatch()
        {
            if (nfcAdapter == null)
                return;

            if (nfcAdapter.IsEnabled)
                nfcAdapter.DisableForegroundDispatch(activity);

            // Matches the version check in EnableNfcDispatch, because the receiver is only ever
            // registered on 4.3 and later.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr2)
            {
                if (recieverRegistered)
                {
                    activity.UnregisterReceiver(receiver);
                    recieverRegistered = false;
                }
            }
        }

        internal event EventHandler NfcStateChanged;

        /// <summary>
        /// Receives raw adapter states from the receiver. Dispatch is dropped while the adapter is
        /// turning off and restored once it is on, and the event fires only for the settled on and
        /// off states.
        /// </summary>
        private void DoNfcStateChanged(int state)
        {
            if (state == NfcStateChangeReceiver.STATE_TURNING_OFF)
                nfcAdapter.DisableForegroundDispatch(activity);

            if (state == NfcStateChangeReceiver.STATE_ON)
                InternalEnableNfcDispatch();

            if (state == NfcStateChangeReceiver.STATE_ON || state == NfcStateChangeReceiver.STATE_OFF)
                NfcStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Registers the state receiver even when the adapter is currently disabled, so that
        /// turning NFC on later enables dispatch through DoNfcStateChanged.
        /// </summary>
        internal void EnableNfcDispatch()
        {
            if (nfcAdapter == null)
                return;

            if (nfcAdapter.IsEnabled)
                InternalEnableNfcDispatch();

            //The BroadcastReceiver that will allow us to be aware they NFC adapter state has changed
            //is not supported before 4.3, so don't register it.
            //NfcAdapter will still function properly, as long as we
            //are careful to disable and enable the dispatch and get battery life
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr2)
            {
                var filter = new IntentFilter("android.nfc.action.ADAPTER_STATE_CHANGED");
                activity.RegisterReceiver(receiver, filter);
                recieverRegistered = true;
            }
        }

        private void InternalEnableNfcDispatch()
        {
            var intent = new Intent(activity.ApplicationContext, activity.Class);
            // SingleTop delivers tag intents to the running activity instance instead of starting
            // a new one.
            intent.SetFlags(ActivityFlags.SingleTop);

            var pendingIntent = Android.App.PendingIntent.GetActivity(activity, 0, intent, 0);
            // Null filters and tech lists make every discovered tag dispatch to this activity.
            nfcAdapter.EnableForegroundDispatch(activity, pendingIntent, null, null);
        }

        /// <summary>
        /// Returns NotTagIntent for any intent that is not one of the three NFC discovery actions,
        /// so non-NFC intents can be passed in without harm.
        /// </summary>
        internal NfcResult HandleIntent(Intent intent)
        {
            if (nfcAdapter == null)
                return NfcResult.NotSupported;

            var action = intent.Action;

            if (!NfcAdapter.ActionNdefDiscovered.Equals(action) &&
                !NfcAdapter.ActionTechDiscovered.Equals(action) &&
                !NfcAdapter.ActionTagDiscovered.Equals(action))
                return NfcResult.NotTagIntent;

            NfcResult result;
            if (WritePending)
                result = WriteTag(intent);
            else
                result = ReadTag(intent);

            return result;
        }

        private NfcResult ReadTag(Intent intent)
        {
            // Reset first, so every failure path below leaves an empty string rather than the
            // previous value.
            ReadedValue = String.Empty;

            var ndef = Ndef.Get(intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag);
            if (ndef == null)
                return NfcResult.NotNdef;

            var mime = intent.Type;
            if (!MIME_TEXT_PLAIN.Equals(mime))
                return NfcResult.WrongMime;

            var records = ndef.CachedNdefMessage.GetRecords();
            NdefRecord partToRead = null;
            foreach (var record in records)
            {
                // Takes the first record with well-known TNF, without checking that its type is
                // Text.
                if (record.Tnf == NdefRecord.TnfWellKnown)
                {
                    partToRead = record;
                    break;
                }
            }

            if (partToRead == null)
                return NfcResult.WrongTnf;

            var payload = partToRead.GetPayload();

            /*
             * payload[0] contains the "Status Byte Encodings" field, per the
             * NFC Forum "Text Record Type Definition" section 3.2.1.
             *
             * bit7 is the Text Encoding Field.
             *
             * if (Bit_7 == 0): The text is encoded in UTF-8 (ST.33 of International Organization for Standardization)        
             * if (Bit_7 == 1): The text is encoded in UTF16              
             *
             * Bit_6 is reserved for future use and must be set to zero.
             *
             * Bits 5 to 0 are the length of the IANA language code.
             */

            var encoding = (payload[0] & 0x80) == 0 ? Encoding.UTF8 : Encoding.Unicode;
            // For example, a status byte of 0x02 means UTF-8 with a 2-byte language code. The
            // payload 0x02 "en" "Hello" (8 bytes) then decodes from index 3 for 5 bytes and gives
            // "Hello". A status byte of 0x82 selects UTF-16 instead.
            var languageCodeLength = payload[0] & 0x3F;

            // Rejects a language length that runs past the end of the payload, so GetString never
            // receives a negative count.
            if (payload.Length - languageCodeLength - 1 < 0)
                return NfcResult.WrongLangCodeLength;

            ReadedValue = encoding.GetString(payload, languageCodeLength + 1, payload.Length - languageCodeLength - 1);
            return NfcResult.ReadSuccess;
        }

        private NfcResult WriteTag(Intent intent)
        {
            var tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
            if (tag == null)
                return NfcResult.WrongTag;

            // RTD_TEXT or RTD_WELL_KNOWN_TYPE_TEXT

            var encoding = WriteInUTF8 ? Encoding.UTF8 : Encoding.Unicode;
            // 128 sets bit 7 (0x80), which marks the text as UTF-16, matching the check in
            // ReadTag.
            int statusByte = WriteInUTF8 ? 0 : 128;

            var toWriteBytes = encoding.GetBytes(valueToWrite);
            // The language code comes from the current UI culture, for example "en", which is 2
            // ASCII bytes.
            var langBytes = Encoding.ASCII.GetBytes(CultureInfo.CurrentCulture.TwoLetterISOLanguageName);

            // Layout is the status byte, then the language code, then the text. For "AB" in UTF-8
            // with "en", this is 5 bytes: 0x02, 'e', 'n', 'A', 'B'.
            var recordPayload = new byte[1 + (langBytes.Length + toWriteBytes.Length)];
            recordPayload[0] = (byte)(statusByte + langBytes.Length);
            System.Array.Copy(langBytes, 0, recordPayload, 1, langBytes.Length);
            System.Array.Copy(toWriteBytes, 0, recordPayload, 1 + langBytes.Length, toWriteBytes.Length);

            var textRecord = new NdefRecord(NdefRecord.TnfWellKnown, rtdText, new byte[0], recordPayload);
            var message = new NdefMessage(new NdefRecord[] { textRecord });

            // A tag without NDEF is formatted with the message in one step if it is formattable.
            var ndef = Ndef.Get(tag);
            if (ndef == null)
            {
                var ndefFormatable = NdefFormatable.Get(tag);
                if (ndefFormatable == null)
                    return NfcResult.NdefNotSupported;

                try
                {
                    ndefFormatable.Connect();
                    ndefFormatable.Format(message);
                    ReadedValue = valueToWrite;
                    return NfcResult.WriteSuccess;
                }
                catch
                {
                    return NfcResult.CannotFormat;
                }
            }

            try
            {
                ndef.Connect();
            }
            catch
            {
                return NfcResult.CannotWrite;
            }

            if (!ndef.IsWritable)
                return NfcResult.ReadonlyTag;

            // Compares the full serialized message, headers included, against the tag's capacity
            // before writing.
            var size = message.ToByteArray().Length;
            if (ndef.MaxSize < size)
                return NfcResult.NotEnoughSpace;

            // Exceptions thrown here are not caught in this method, so they reach the caller of
            // HandleIntent.
            ndef.WriteNdefMessage(message);

            // Mirrors the written text, so callers read the outcome from ReadedValue after both
            // reads and writes.
            ReadedValue = valueToWrite;
            return NfcResult.WriteSuccess;
        }

        private class NfcStateChangeReceiver : BroadcastReceiver
        {
            private const string EXTRA_ADAPTER_STATE = "android.nfc.extra.ADAPTER_STATE";
            internal const string ACTION_ADAPTER_STATE_CHANGED = "android.nfc.action.ADAPTER_STATE_CHANGED";

            /// <summary>
            /// These values match NfcAdapter's adapter states. Turning on (2) is not listed, so it
            /// triggers nothing in DoNfcStateChanged.
            /// </summary>
            internal const int STATE_OFF = 1;
            internal const int STATE_ON = 3;
            internal const int STATE_TURNING_OFF = 4;

            private readonly Action<int> doNfcStateChanged;

            internal NfcStateChangeReceiver(Action<int> doNfcStateChanged)
            {
                this.doNfcStateChanged = doNfcStateChanged;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                var action = intent.Action;
                if (ACTION_ADAPTER_STATE_CHANGED.Equals(action))
                {
                    // A missing state extra is treated as off.
                    var state = intent.GetIntExtra(EXTRA_ADAPTER_STATE, STATE_OFF);
                    doNfcStateChanged(state);
                }
            }
        }
    }
}
