using System;
using Plugin.Settings;

namespace Lantano.Maintenance.Core
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// These keys are the stored names. Renaming one makes the value saved under the old key
        /// unreachable.
        /// </summary>
        private const string keyUserID = "user_id";
        private const string keyUserLogin = "user_login";
		private const string keyUserName = "user_name";
		private const string keyServiceSite = "service_site";
        private const string keyServiceID = "service_id";
        private const string keyDoNotification = "do_notification";
        private const string keyLastNotifyCheck= "last_notify_check";
        private const string keyLastNotifyCheckLocal= "last_notify_check_local";
        private const string keyStartTaskSuggestions = "start_task_suggestions";
        private const string keyRequestTaskSuggestions = "request_task_suggestions";
        private const string keyHistoryTaskSuggestions = "history_task_suggestions";
        private const string keyStackSuggestions = "stack_task_suggestions";        
        private const string keyAllowQRLogin= "allow_qr_login";


        public static string ServiceSite
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyServiceSite, string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(keyServiceSite, value); }
        }

        public static string ServiceID
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyServiceID, string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(keyServiceID, value); }
        }

        public static string UserID
        {
            // Reads are normalised by CheckGuid, so a stored 32-char or braced value comes back as
            // 36-char lowercase. Writes store the value as given.
            get { return CoreUtils.CheckGuid(CrossSettings.Current.GetValueOrDefault(keyUserID, string.Empty)); }
            set { CrossSettings.Current.AddOrUpdateValue(keyUserID, value); }
        }

        public static string UserLogin
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyUserLogin, string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(keyUserLogin, value); }
        }

        public static string UserName
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyUserName, String.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(keyUserName, value); }
        }

        public static bool DoNotification
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyDoNotification, false); }
            // Turning notifications on clears the server check mark, so the next poll sends an
            // empty one. Turning them off keeps it.
            set {
                CrossSettings.Current.AddOrUpdateValue(keyDoNotification, value);
                if (value)
                {
                    // LastNotifyCheckLocal is not reset, so the 1.5-minute wait in GetNotifList
                    // still applies.
                    LastNotifyCheck = String.Empty;
                }
            }
        }

        public static string LastNotifyCheck
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyLastNotifyCheck, String.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(keyLastNotifyCheck, value); }
        }

        public static DateTime LastNotifyCheckLocal
        {
            // An absent value reads as DateTime.MinValue. A stored value that is not a valid date
            // makes DateTime.Parse throw. RoundtripKind restores the Kind that "o" wrote.
            get { String s = CrossSettings.Current.GetValueOrDefault(keyLastNotifyCheckLocal, string.Empty); return String.IsNullOrEmpty(s) ? DateTime.MinValue : DateTime.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind); }
            set { CrossSettings.Current.AddOrUpdateValue(keyLastNotifyCheckLocal, value.ToString("o")); }
        }

        public static string StartTaskSuggestions
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyStartTaskSuggestions, string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(keyStartTaskSuggestions, value); }
        }

        public static string RequestTaskSuggestions
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyRequestTaskSuggestions, string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(keyRequestTaskSuggestions, value); }
        }

        public static string HistoryTaskSuggestions
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyHistoryTaskSuggestions, String.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(keyHistoryTaskSuggestions, value); }
        }

        public static string StackSuggestions
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyStackSuggestions, String.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(keyStackSuggestions, value); }
        }

        public static bool AllowQRLogin
        {
            get { return CrossSettings.Current.GetValueOrDefault(keyAllowQRLogin, false); }
            set { CrossSettings.Current.AddOrUpdateValue(keyAllowQRLogin, value); }
        }

        #region Server customization
        /// <summary>
        /// The server customization flags are not persisted. Each is false until set from inside
        /// this assembly.
        /// </summary>
        public static bool IsStockEnabled { get; internal set; }     // Umozneni prace se sklady

        public static bool AllowNegativeStock { get; internal set; } // Moznost davat do zaporneho poctu hodnot

        public static bool IsPriceEditable { get; internal set; }    // Moznost menit cenu polozky

        public static bool AllowTranRequest { get; internal set; }   // Moznost vystavit pozadavek a vytisknout pozadavku dokument

        public static bool AllowTranStart { get; internal set; }     // Moznost spustit praci

        public static bool AllowStartedTran { get; internal set; }   // Moznost zapisu naladu v jiz spustene praci

        public static bool AllowHistory { get; internal set; }       // Moznost zapisu naladu v historii

        public static bool AllowTranOrder { get; internal set; }     // Moznost vydat prikaz a vytisknout prikaz ukol dokument

        public static bool AllowOrdTranChange { get; internal set; } // Moznost zmenit typ ukolu v prikazu (z planu)

        public static bool AllowLineStructNFC { get; internal set; } // Moznost zasunout/vysunout NFC ctecku v prehledu struktur

        public static bool AllowCatLocationNFC { get; internal set; } // Moznost zasunout/vysunout NFC ctecku v prehledu struktur katalogu

        public static bool AllowPersonNFC { get; internal set;  }    // Moznost zasunout/vysunout NFC ctecku pri prihlaseni a zmene pracovnika

        public static bool ShowSectionOthers { get; internal set; } // Moznost vyuzit i ostatni zalozky nejen se seznamem postupu

        public static bool AttendanceByQRCode { get; internal set; } // Umozneni prace s docházkou (příchod/odchod)

        public static bool AllowHistoryChange { get; internal set; } // Moznost pracovat s historií (zmena a odstraneni)
        #endregion
    }
}
