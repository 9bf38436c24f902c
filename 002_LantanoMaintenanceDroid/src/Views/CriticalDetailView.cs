using System;
using System.ComponentModel;
using Android.App;
using Android.Widget;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
	/// <summary>
	/// One critical fault: machine, shift (loaded for the machine), error time, error type and comment are picked on
	/// the loaded item; save is enabled once the item is ready and closes the screen when the server took the change.
	/// </summary>
	[Activity]
	public class CriticalDetailView : BaseView<CriticalDetailViewModel>
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			SetContentView(Resource.Layout.critical_detail);
			UpdateSaveButton();

			OnEdit(Resource.Id.editMachine, () => ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel.Item, "Machine")
			{
				CaptionPart = Resources.GetString(Resource.String.critical_machine)
			}));

			OnEdit(Resource.Id.editShift, () => ViewModel.Item.LoadShiftList(() =>
			{
				ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel.Item, "Shift")
				{
					CaptionPart = Resources.GetString(Resource.String.critical_shift)
				});
			}, message => DroidUtils.OpenDialog(this, message, () => { })));

			OnEdit(Resource.Id.editErrorTime, () =>
			{
				// Only the time is picked; the date of the fault stays.
				var time = ViewModel.Item.ErrorTime;
				var picker = new TimePickerDialog(this, (sender, args) =>
					ViewModel.Item.SetValue("ErrorTime", time.Date.Add(new TimeSpan(args.HourOfDay, args.Minute, 0))), time.Hour, time.Minute, true);
				picker.SetTitle(Resources.GetString(Resource.String.critical_error_time));
				picker.Show();
			});

			OnEdit(Resource.Id.editErrorType, () => ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel.Item, "ErrorType")
			{
				CaptionPart = Resources.GetString(Resource.String.critical_error_type)
			}));

			OnEdit(Resource.Id.editComment, () => TextValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel.Item, "Comment")
			{
				CaptionPart = Resources.GetString(Resource.String.critical_comment)
			}));

			FindViewById<Button>(Resource.Id.saveButton).Click += (sender, args) =>
			{
				if (!SingleClickHelper.Instance.IsSingleClick())
					return;

				ViewModel.SaveCritical(() =>
				{
					Toast.MakeText(this, Resources.GetString(Resource.String.saved), ToastLength.Short).Show();
					Finish();
				});
			};
		}

		/// <summary>
		/// The edit icons do nothing until the item is loaded, nor while the view model is busy.
		/// </summary>
		void OnEdit(int imageViewId, Action edit)
		{
			FindViewById<ImageView>(imageViewId).Click += (sender, args) =>
			{
				if (!SingleClickHelper.Instance.IsSingleClick() || ViewModel.Item == null || ViewModel.IsBusy)
					return;

				edit();
			};
		}

		protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.ViewModelPropertyChanged(sender, e);

			// The item tells its own changes, so the save button follows them too.
			if (e.PropertyName == "Item")
				ViewModel.Item.PropertyChanged += (s, a) => UpdateSaveButton();
			UpdateSaveButton();
		}

		void UpdateSaveButton()
		{
			var save = FindViewById<Button>(Resource.Id.saveButton);
			if (save != null)
				DroidUtils.SetButtonEnabled(this, !ViewModel.IsBusy && !ViewModel.IsLoading && ViewModel.Item != null && ViewModel.Item.IsReady, save);
		}
	}
}
