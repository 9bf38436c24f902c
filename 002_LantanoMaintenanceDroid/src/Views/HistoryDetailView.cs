/*
 * Hosts the two tabs of a history item, detail and documents, each bound to its own child of the
 * item's view model. When back is pressed with unsaved changes, it asks before discarding them.
 */
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform;
using Plugin.FilePicker.Abstractions;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity()]
    public class HistoryDetailView : BaseTabsFragmentView<HistoryDetailViewModel>
    {
        public HistoryDetailView() : base(Resource.Layout.HistoryDetail)
        {
        }

        protected override void AddTabs(Bundle args)
        {
            // The tags "detail" and "dms" identify the tabs, and the captions come from string
            // resources.
            AddTab<HistoryDetailDetailView>("detail", Resources.GetString(Resource.String.input), args, ViewModel.DetailViewModel);
            AddTab<HistoryDetailDmsView>("dms", Resources.GetString(Resource.String.dms), args, ViewModel.DmsViewModel);
        }

        public override void OnBackPressed()
        {
            // Asks only when the item has changes and the app is not returning to root. Otherwise
            // back behaves as usual.
            if (ViewModel.Item.Changed && !CoreUtils.IsReturningToRoot)
            {
                AlertDialog ad = new AlertDialog.Builder(this).Create();
                
                ad.SetCancelable(false); // This blocks the 'BACK' button
                ad.SetMessage(Resources.GetString(Resource.String.changes_will_be_lost));
                ad.SetButton("OK", (object sender, DialogClickEventArgs args) =>
                {
                    ad.Dismiss();
                    // OK discards the changes by closing the activity directly, without going
                    // through base.OnBackPressed.
                    Finish();
                    return;
                });

                ad.SetButton2("Storno", (object sender, DialogClickEventArgs args) =>
                {
                    // Storno only closes the dialog, leaving the user on the item with the changes
                    // kept.
                    ad.Dismiss();
                    return;
                });

                ad.Show();
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
