/*
 * Shows the editable detail tab of a history item and keeps its save button in step with the
 * item's changed flag. OnCreateView subscribes to the hosting activity's view model, inflates the
 * bound layout and wires four actions: start a new task, save changes, edit the note, and edit the
 * duration. The save button starts disabled. It is enabled only by a "Changed" notification and is
 * disabled again after a save. OnDestroyView removes the subscription, so each created view adds
 * and removes one handler.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
    [Register("lantano.maintenance.droid.views.HistoryDetailDetailView")]
    public class HistoryDetailDetailView : BaseTabFragment
    {
        public HistoryDetailDetailViewModel ViewModel => (HistoryDetailDetailViewModel)base.ViewModel;

        private View view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Subscribes to the activity's view model, not this fragment's. Notifications
            // therefore arrive for the whole item, even though the handler reads the item through
            // this fragment's view model.
            ParentTabActivity.ViewModel.PropertyChanged += ViewModelPropertyChanged;

            base.OnCreateView(inflater, container, savedInstanceState);

            view = this.BindingInflate(Resource.Layout.HistoryDetailDetail, null);

            view.FindViewById<Button>(Resource.Id.createNewTaskButton).Click += (sender, args) =>
            {
                // A tap that IsSingleClick rejects is dropped here, and the same guard opens every
                // other click handler in these views.
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // A coaction item cannot spawn a new task. The user gets a dialog whose callback
                // does nothing, and no request is made.
                if (ViewModel.Item.IsCoaction)
                {
                    DroidUtils.OpenDialog(ParentTabActivity, Resources.GetString(Resource.String.coactions_denied), () => { });
                    return;
                }

                ViewModel.MainViewModel.ShowNewTaskRequest();
            };

            var closeTaskButton = view.FindViewById<Button>(Resource.Id.closeTaskButton);
            // Starts disabled whatever the item's current state. Only a later "Changed"
            // notification can enable it.
            DroidUtils.SetButtonEnabled(ParentTabActivity, false, closeTaskButton, Resource.Drawable.button_history_rounded_border);
            closeTaskButton.Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // The callback given to SaveTaskChange disables the button again, looking it up by
                // id, and shows the saved toast.
                ViewModel.MainViewModel.SaveTaskChange(() =>
                {
                    DroidUtils.SetButtonEnabled(ParentTabActivity, false, Resource.Id.closeTaskButton, Resource.Drawable.button_history_rounded_border);
                    Toast.MakeText(ParentTabActivity, Resources.GetString(Resource.String.saved), ToastLength.Short).Show();
                });
            };

            view.FindViewById<ImageView>(Resource.Id.editNote).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // The picker is given the item together with the target property named as the
                // string "Note".
                TextValuePickerPage.PickValue(ParentTabActivity, new ValuePickerParams(ViewModel.Item, "Note")
                {
                    CaptionPart = Resources.GetString(Resource.String.note)
                });
            };

            view.FindViewById<ImageView>(Resource.Id.editTime).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // Opens the date-time picker with TimeOnly set, targeting the item's "Duration"
                // property.
                DateTimeValuePickerPage.PickValue(ParentTabActivity, new DateTimeValuePickerParams(ViewModel.Item, "Duration")
                {
                    CaptionPart = Resources.GetString(Resource.String.duration),
                    TimeOnly = true
                });
            };

            return view;
        }

        /// <summary>
        /// The view is made again each time the tab is shown, so the handler added with it goes with it.
        /// </summary>
        public override void OnDestroyView()
        {
            ParentTabActivity.ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            base.OnDestroyView();
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			// The handler sits on another object's event, so it can run while this fragment has no
			// parent activity. In that case it does nothing.
			if (ParentTabActivity == null)
			{
				return;
			}
            // Only the "Changed" notification matters here. The button state is read from the
            // item, so Changed true enables the save button and false disables it.
            if (e.PropertyName == "Changed")
            {
                DroidUtils.SetButtonEnabled(ParentTabActivity, ViewModel.Item.Changed, Resource.Id.closeTaskButton, Resource.Drawable.button_history_rounded_border);
            }
        }
    }
}
