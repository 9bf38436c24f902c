using System;
using System.ComponentModel;
using Android.App;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
	/// <summary>
	/// One critical fault: machine, shift (loaded for the machine), error time, error type and comment are picked on
	/// the loaded item; save is enabled once the item is ready and closes the screen when the server took the change.
	/// </summary>
	[Activity]
	public class CriticalDetailView : BaseFormView<CriticalDetailViewModel>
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

			OnSave(ViewModel.SaveCritical, Finish);
		}

		/// <summary>
		/// The edit icons do nothing until the item is loaded.
		/// </summary>
		protected override bool CanEdit => ViewModel.Item != null;

		protected override bool CanSave => ViewModel.Item != null && ViewModel.Item.IsReady;

		protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.ViewModelPropertyChanged(sender, e);

			// The item tells its own changes, so the save button follows them too.
			if (e.PropertyName == "Item")
				ViewModel.Item.PropertyChanged += (s, a) => UpdateSaveButton();
		}
	}
}
