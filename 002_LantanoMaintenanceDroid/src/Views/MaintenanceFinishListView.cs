/*
 * Lists the maintenance items to finish and sends them with one finish button, whose enabled state
 * follows FinishAllowed and the view-model's loading flag. Leaving with the back key while there
 * are unsaved changes asks for confirmation first.
 */
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity(Label = "Ukončení")]
    public class MaintenanceFinishListView : BaseView<MaintenanceFinishListViewModel>
	{
		protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.m_view_finish);

            var finishButton = FindViewById<Button>(Resource.Id.b_finish_allowed);

            DroidUtils.SetButtonEnabled(this, ViewModel.FinishAllowed(), finishButton, 
                Resource.Drawable.maintenance_btn);

            finishButton.Click += (sender, args) =>
            {
                // Disabling before the call keeps a second tap from sending it again; the button
                // comes back only through ViewModelPropertyChanged.
                DroidUtils.SetButtonEnabled(this, false, finishButton, Resource.Drawable.maintenance_btn);
                ViewModel.FinishMaintenance();
            };
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);
            var finishButton = FindViewById<Button>(Resource.Id.b_finish_allowed);
            if (finishButton != null)
            {
                DroidUtils.SetButtonEnabled(this, !ViewModel.IsLoading && ViewModel.FinishAllowed(),
                    finishButton, Resource.Drawable.maintenance_btn);
            }
        }

        public override void OnBackPressed()
        {
            if (ViewModel.Changed)
            {
                var ad = new AlertDialog.Builder(this).Create();
                // The dialog is not cancelable, so it closes only through one of its two buttons.
                // OK calls Finish directly and drops the changes; Storno just closes the dialog
                // and stays on the screen.
                ad.SetCancelable(false);
                ad.SetMessage("Při návratu na výchozí obrazovku budou ztraceny provedené změny. Přejete si pokračovat?");
                ad.SetButton("OK", (sender, args) =>
                {
                    ad.Dismiss();
                    Finish();
                });
                ad.SetButton2("Storno", (sender, args) => { ad.Dismiss(); });
                ad.Show();
            }
            else
            {
                base.OnBackPressed();
            }
        }
	}
}
