using Android.App;
using MvvmCross.Droid.Views;

namespace Lantano.Maintenance.Droid
{
    /// <summary>
    /// Launcher: runs Setup and shows the app's start screen, then leaves the stack.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true)]
    public class SplashScreen : MvxSplashScreenActivity
    {
    }
}
