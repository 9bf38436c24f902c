/*
 * Backs the settings screen through two child view models that each keep a reference to this
 * parent and forward busy and loading state to it. The connection child edits local copies of the
 * service site, service id and login. Verify or VerifyByID writes them to Settings only after the
 * service accepts them, then loads config, refreshes the about child and checks accessibility. The
 * about child fetches new-version info only while a user id is stored, and otherwise clears it.
 */
using System;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public SettingsViewModel()
        {
            // Both children receive this parent so they can reach Service and HandleException and
            // can raise change notifications on it.
            ConnectionViewModel = new SettingsConnectionViewModel(this);
            AboutViewModel = new SettingsAboutViewModel(this);
        }

        public SettingsConnectionViewModel ConnectionViewModel { get; private set; }
        public SettingsAboutViewModel AboutViewModel { get; private set; }

        /// <summary>
        /// Forwarded from the about child, which raises "NewVersion" on this parent whenever it
        /// changes the value.
        /// </summary>
        public NewVersionEntity NewVersion => AboutViewModel.NewVersion;

        /// <summary>
        /// IsLoading is cleared synchronously here, although the about child's version fetch may
        /// still be running.
        /// </summary>
        public override void Refresh(bool isNew)
        {
            ConnectionViewModel.Refresh(isNew);
            AboutViewModel.Refresh(isNew);
            IsLoading = false;
        }

        public void ShowMainView()
        {
            ShowViewModelEx<MainViewModel>(null);
        }
    }

    public class SettingsConnectionViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        readonly SettingsViewModel mainViewModel;

        public SettingsConnectionViewModel(SettingsViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Fields are copied from Settings only when the view is new, so a re-shown view keeps any
        /// unsaved edits.
        /// </summary>
        internal void Refresh(bool isNew)
        {
            if (isNew)
            {
                ServiceSite = Settings.ServiceSite;
                ServiceID = Settings.ServiceID;
                UserLogin = Settings.UserLogin;
            }
        }

        string serviceSite;
        public string ServiceSite
        {
            get { return serviceSite; }
            set
            {
                serviceSite = value;
                RaisePropertyChanged("ServiceSite");
            }
        }

        string serviceID;
        public string ServiceID
        {
            get { return serviceID; }
            set
            {
                serviceID = value;
                RaisePropertyChanged("ServiceID");
            }
        }
        /// <summary>
        /// Computed from Settings on each read, so it changes only when a notification for
        /// "UserName" is raised, as in Logout or after a verify.
        /// </summary>
        public string UserName
        {
            get
            {
                if (string.IsNullOrEmpty(Settings.UserID))
                    return CoreUtils.LocalizedStrings.UserNotConnected;
                else
                    return string.Format(CoreUtils.LocalizedStrings.UserConnected, Settings.UserName);
            }
        }

        string userLogin;
        public string UserLogin
        {
            get { return userLogin; }
            set
            {
                userLogin = value;
                RaisePropertyChanged("UserLogin");
            }
        }

        string userPassword;
        public string UserPassword
        {
            get { return userPassword; }
            set
            {
                userPassword = value;
                RaisePropertyChanged("UserPassword");
            }
        }

        public bool IsUserEmpty => string.IsNullOrEmpty(Settings.UserID);
        public bool AllowQRLogin => Settings.AllowQRLogin;

        /// <summary>
        /// Forwarded to the parent so the whole settings screen shares one loading flag.
        /// </summary>
        public bool IsLoading
        {
            get { return mainViewModel.IsLoading; }
            set {
                mainViewModel.IsLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public bool IsBusy
        {
            get { return mainViewModel.IsBusy; }
            set
            {
                this.mainViewModel.IsBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Clears the stored identity, while ServiceSite and ServiceID stay stored. The field is
        /// written directly, so "UserLogin" is raised by hand below.
        /// </summary>
        public void Logout()
        {
            Settings.UserID = string.Empty;
            Settings.UserLogin = string.Empty;
            Settings.UserName = string.Empty;
            userLogin = string.Empty;
            // With UserID now empty, the about child sets NewVersion to null without calling the
            // service.
            mainViewModel.AboutViewModel.Refresh(false);

            RaisePropertyChanged("IsUserEmpty");
            RaisePropertyChanged("UserLogin");
            RaisePropertyChanged("UserName");
        }

        /// <summary>
        /// Settings are written only after the service returns success. A failed check leaves the
        /// stored connection unchanged and passes the service message to fail.
        /// </summary>
        public void Verify(Action<string> success, Action<string> fail)
        {
            Action doVerify = async () =>
            {
                try
                {
                    // The service id is normalized before sending. Example: " ab12 " becomes
                    // "AB12".
                    serviceID = (serviceID ?? "").Trim().ToUpper();
                    VerificationResult result = await mainViewModel.Service.Verify(serviceSite, serviceID, userLogin, userPassword);
                    if (!result.Success)
                    {
                        fail(result.Message);
                        return;
                    }
                    Settings.ServiceSite = serviceSite;
                    Settings.ServiceID = serviceID;
                    Settings.UserID = result.UserID;
                    Settings.UserLogin = userLogin;
                    Settings.UserName = result.UserName;
                    // The password is not kept once verification succeeds.
                    userPassword = "";

                    await mainViewModel.Service.LoadConfig();
                    mainViewModel.AboutViewModel.Refresh(false);

                    // Raises every property, which covers the fields written directly above as
                    // well as UserName and IsUserEmpty, which are computed from Settings.
                    this.RaiseAllPropertiesChanged();

                    string checkInfo = string.Empty;
                    // An unreachable service after login does not fail the verify. Its message is
                    // appended to the text passed to success, after two line breaks.
                    try
                    {
                        await mainViewModel.Service.CheckAccessibility();
                    }
                    catch (Exception x)
                    {
                        checkInfo = Environment.NewLine + Environment.NewLine + (x.InnerException == null ? x.Message : x.InnerException.Message);
                    }

                    success(checkInfo);
                }
                catch (Exception x)
                {
                    // The inner exception's message is preferred when there is one.
                    fail(x.InnerException == null ? x.Message : x.InnerException.Message);
                }
                finally
                {
                    IsBusy = false;
                }
            };

            IsBusy = true;
            doVerify();
        }
    
        /// <summary>
        /// The scan code must contain a tab. The part before it is run through CoreUtils.CheckGuid
        /// and the part after it is kept as is. Without a tab, split[1] throws and fail receives
        /// the exception message.
        /// </summary>
        public void VerifyByID(string scanCode, Action<string> success, Action<string> fail)
        {
            Action doVerify = async () =>
            {
                try
                {
                    serviceID = (serviceID ?? "").Trim().ToUpper();

                    string[] split = scanCode.Split(new[] { "\t" }, StringSplitOptions.None);

                    string id = split[0];
                    string qrLogin = split[1];

                    scanCode
                        = CoreUtils.CheckGuid(id) + "\t" + qrLogin;

                    // The rebuilt code uses the same tab separator between the two parts.
                    VerificationResult result = await mainViewModel.Service.VerifyByID(serviceSite, serviceID, scanCode);
                    if (!result.Success)
                    {
                        fail(result.Message);
                        return;
                    }

                    Settings.ServiceSite = serviceSite;
                    Settings.ServiceID = serviceID;
                    Settings.UserID = result.UserID;
                    Settings.UserLogin = result.UserLogin;
                    Settings.UserName = result.UserName;
                    // The login comes from the service reply because the scan carried no login, so
                    // the local field is updated from result.UserLogin.
                    userLogin = result.UserLogin;
                    userPassword = "";

                    await mainViewModel.Service.LoadConfig();
                    mainViewModel.AboutViewModel.Refresh(false);

                    this.RaiseAllPropertiesChanged();

                    string checkInfo = string.Empty;
                    try
                    {
                        await mainViewModel.Service.CheckAccessibility();
                    }
                    catch (Exception x)
                    {
                        checkInfo += Environment.NewLine + Environment.NewLine + (x.InnerException == null ? x.Message : x.InnerException.Message);
                    }

                    success(checkInfo);
                }
                catch (Exception x)
                {
                    fail(x.InnerException == null ? x.Message : x.InnerException.Message);
                }
                finally
                {
                    IsBusy = false;
                }
            };

            IsBusy = true;
            doVerify();
        }
    }

    public class SettingsAboutViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        readonly SettingsViewModel mainViewModel;

        public SettingsAboutViewModel(SettingsViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        /// <summary>
        /// isNew is not used. The user id alone decides between clearing NewVersion and fetching
        /// it.
        /// </summary>
        internal void Refresh(bool isNew)
        {
            if (string.IsNullOrEmpty(Settings.UserID))
            {
                NewVersion = null;
                RaisePropertyChanged("NewVersion");
                // The parent is notified as well, because its NewVersion property forwards this
                // one.
                mainViewModel.RaisePropertyChanged("NewVersion");
                return;
            }

            // The fetch runs in an async lambda, so Refresh returns before NewVersion is set. A
            // failure goes to the parent's HandleException and leaves the previous value in place.
            Action getNewVersionInfo = async () =>
            {
                try
                {
                    NewVersion = await mainViewModel.Service.GetNewVersionInfo();
                    RaisePropertyChanged("NewVersion");
                    mainViewModel.RaisePropertyChanged("NewVersion");
                }
                catch (Exception x)
                {
                    mainViewModel.HandleException(x, false);
                }
            };
            getNewVersionInfo();
        }

        public NewVersionEntity NewVersion { get; private set; }
    }
}
