using System;
using Android.App;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
	/// <summary>
	/// Form for a new critical fault; save is enabled once machine, shift and error type are set, and the form is
	/// cleared for the next fault when the server took it.
	/// </summary>
	[Activity]
	public class CriticalNewView : BaseFormView<CriticalNewViewModel>
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			SetContentView(Resource.Layout.critical_new);
			UpdateSaveButton();

			OnEdit(Resource.Id.editMachine, () => ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel, "Machine")
			{
				CaptionPart = Resources.GetString(Resource.String.critical_machine)
			}));

			OnEdit(Resource.Id.editShift, () => ViewModel.LoadShiftList(() =>
			{
				ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel, "Shift")
				{
					CaptionPart = Resources.GetString(Resource.String.critical_shift)
				});
			}));

			OnEdit(Resource.Id.editErrorTime, () =>
			{
				// Only the time is picked; the date of the fault stays.
				var time = ViewModel.ErrorTime;
				var picker = new TimePickerDialog(this, (sender, args) =>
					ViewModel.SetValue("ErrorTime", time.Date.Add(new TimeSpan(args.HourOfDay, args.Minute, 0))), time.Hour, time.Minute, true);
				picker.SetTitle(Resources.GetString(Resource.String.critical_error_time));
				picker.Show();
			});

			OnEdit(Resource.Id.editErrorType, () => ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel, "ErrorType")
			{
				CaptionPart = Resources.GetString(Resource.String.critical_error_type)
			}));

			OnEdit(Resource.Id.editComment, () => TextValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel, "Comment")
			{
				CaptionPart = Resources.GetString(Resource.String.critical_comment)
			}));

			OnSave(ViewModel.CreateNewCritical);
		}

		protected override bool CanEdit => !ViewModel.IsLoading;

		protected override bool CanSave => ViewModel.IsReady;
	}
}
