/*
 * Drives the settings screen on the simulated phone and checks both the screen dump and the stored
 * settings afterwards. Some tests write Settings before StartApp, so the app starts with that
 * stored state; others change AndroidPlatform values and restore them in a finally block.
 * JobScheduled and AlarmSet read the simulated platform to tell whether notifications use a
 * scheduled job or an alarm.
 */
using System.Linq;
using System.Reflection;
using Android.App;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Droid;
using Plugin.Settings;
using Xunit;

namespace LantanoMaintenance.DeviceTests
{
    /// <summary>The settings screen's jobs: log in by password or QR code, log out, theme, notifications.</summary>
    public class SettingsJobTests : DeviceTest
    {
        /// <summary>
        /// Screen lines that several tests look for.
        /// </summary>
        const string SaveDisabled = "IDSaveButton Button \"Uložit\" disabled";
        const string Connected = "IDUserName TextView \"Přihlášen: Jan Novák\"";

        [Fact]
        public void LogInWithPassword()
        {
            // A first start: on a real phone a new process, which knows of no main screen opened before.
            typeof(Setup).Assembly.GetType("Lantano.Maintenance.Droid.DroidUtils")
                .GetProperty("IsMainViewOpened", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            // After the reflection step the app starts as if for the first time, with no user
            // logged in.
            Assert.Contains("IDUserName TextView \"Nepřihlášen\"", StartApp());
            Run("type IDServiceSite " + Site);
            Run("type IDServiceID demo");
            // With site, service ID and login typed but no password yet, Save stays disabled.
            Assert.Contains(SaveDisabled, Run("type IDLogin novak"));

            // A wrong password leaves UserID empty, and Save becomes enabled again once the dialog
            // is dismissed.
            Run("type IDPassword spatne");
            Assert.Contains("dialog: \"Neznámé přihlášení\"", Run("tap IDSaveButton"));
            Assert.Equal("", Settings.UserID);
            Assert.Contains("IDSaveButton Button \"Uložit\" enabled", Run("dialog ok"));

            Run("type IDPassword novak123");
            var screen = Run("tap IDSaveButton");
            Assert.Contains("dialog: \"Připojeno: \"", screen);
            Assert.Contains(Connected, screen);
            // A successful log-in stores the user's ID, the service ID, the login and the site
            // together.
            Assert.Equal((NovakId, "DEMO", "novak", Site), (Settings.UserID, Settings.ServiceID, Settings.UserLogin, Settings.ServiceSite));
            Assert.StartsWith("SettingsView", Run("dialog ok"));
            Assert.StartsWith("MainView", Run("back"));
        }

        [Fact]
        public void LogInByQrCode()
        {
            // A phone set up earlier for a plant that allows QR log-in, its user logged out.
            Settings.ServiceSite = Site;
            // These settings are written before StartApp, so the app reads them at start.
            Settings.ServiceID = "DEMO";
            Settings.AllowQRLogin = true;
            StartApp();

            Assert.Contains("camera: scanning", Run("tap IDScanButton"));
            // A code holding only the ID is refused: the dialog shows the exception message and no
            // user is stored.
            Assert.Contains("dialog: \"Index was outside the bounds of the array.\"", Run("scan " + NovakId));
            Assert.Equal("", Settings.UserID);

            Run("dialog ok");
            Run("tap IDScanButton");
            // The doubled backslash puts the two characters \t in the command text before the
            // login, not a tab.
            var screen = Run("scan " + NovakId + "\\tnovak");
            Assert.Contains("dialog: \"Připojeno: \"", screen);
            Assert.Contains(Connected, screen);
            Assert.Equal((NovakId, "novak"), (Settings.UserID, Settings.UserLogin));
        }

        [Fact]
        public void LogOut()
        {
            StartAs();
            Assert.Contains(Connected, Run("tap settingsButton"));
            Assert.Contains("IDUploadButton", Run("tab about"));
            Run("tab settings");
            var screen = Run("tap IDLogoutButton");
            Assert.Contains("IDUserName TextView \"Nepřihlášen\"", screen);
            Assert.Contains("IDLogoutButton Button \"Odhlásit\" disabled", screen);
            // Logging out clears the user's ID, login and name but keeps the site.
            Assert.Equal(("", "", "", Site), (Settings.UserID, Settings.UserLogin, Settings.UserName, Settings.ServiceSite));
            // The about tab is built again: no NFC tag writing for a logged-out user.
            Assert.DoesNotContain("IDUploadButton", Run("tab about"));

            // Back from the settings screen closes the app with no dialog on the way.
            screen = Run("back");
            Assert.StartsWith("(no activity: the app is closed)", screen);
            Assert.DoesNotContain("dialog:", screen);
        }

        [Fact]
        public void SwitchTheme()
        {
            StartApp();
            Assert.Contains("IDUserInterfaceCheckbox CheckBox \"Světlý vzhled\" unchecked", Run("tab about"));
            var screen = Run("check IDUserInterfaceCheckbox");
            Assert.Contains("IDUserInterfaceCheckbox CheckBox \"Světlý vzhled\" checked", screen);
            Assert.Contains("toast: \"Změna se projeví po novém spuštění aplikace\"", screen);
            // The choice is stored under "theme_light", and after the restart below the checkbox
            // is still checked.
            Assert.True(CrossSettings.Current.GetValueOrDefault("theme_light", false));

            // After a restart of the phone the stored choice stays, and so does the check.
            StartApp();
            Assert.Contains("IDUserInterfaceCheckbox CheckBox \"Světlý vzhled\" checked", Run("tab about"));
        }

        [Fact]
        public void TurnNotificationsOnAndOff()
        {
            StartAs();
            Run("tap settingsButton");
            Assert.Contains("IDServiceNotifyText TextView \"Upozornění jsou vypnuta\"", Run("tab about"));

            // Each check toggles notifications: the first turns them on and schedules the job, the
            // second turns them off and removes it.
            var screen = Run("check IDServiceNotify");
            Assert.Contains("toast: \"Upozornění zapnuta\"", screen);
            Assert.Contains("IDServiceNotifyText TextView \"Upozornění jsou zapnuta\"", screen);
            Assert.True(Settings.DoNotification);
            Assert.True(JobScheduled);

            screen = Run("check IDServiceNotify");
            Assert.Contains("toast: \"Upozornění vypnuta\"", screen);
            Assert.Contains("IDServiceNotifyText TextView \"Upozornění jsou vypnuta\"", screen);
            Assert.False(Settings.DoNotification);
            Assert.False(JobScheduled);

            // Before Android 8 an alarm instead of a job.
            AndroidPlatform.SdkInt = 25;
            // With SdkInt at 25 the toggles set and clear an alarm; the finally block puts SdkInt
            // back to 28 for the tests that follow.
            try
            {
                Run("check IDServiceNotify");
                Assert.True(AlarmSet);
                Run("check IDServiceNotify");
                Assert.False(AlarmSet);
            }
            finally
            {
                AndroidPlatform.SdkInt = 28;
            }
        }

        /// <summary>
        /// True when any scheduled job's service type is named JobBackgroundService.
        /// </summary>
        static bool JobScheduled => AndroidPlatform.Jobs.Values.Any(j => j.Service.Type.Name == "JobBackgroundService");

        /// <summary>
        /// The null-conditional operator makes an alarm whose intent has no component count as no
        /// match.
        /// </summary>
        static bool AlarmSet => AndroidPlatform.Alarms.Any(a => a.Intent.Component?.Type == typeof(AlarmReceiver));
    }
}
