/*
 * Hosts the detail and info tabs of a storno task and controls its stop button. Tapping stop runs
 * the stop at once unless the item needs approval it lacks. In that case it opens the NFC picker
 * and sets isApproving, and the next OnResume stops only if the item is now approved. The stop
 * button is enabled only while the view model is neither busy nor loading.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using MvvmCross.Platform;
using MvvmCross.Droid.FullFragging.Fragments;
using MvvmCross.Platform.Converters;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.ViewModels;
using Android.Views;
using System.ComponentModel;
using Lantano.Maintenance.Droid.Utils;
using Lantano.Maintenance.Droid.ValuePickers;
using Android.Content;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity(Label = "Storno")]
	public class StornoTaskDetailView : BaseTabsFragmentView<StornoTaskDetailViewModel>
	{
		/// <summary>
		/// True only between a stop tap that opened the approval picker and the next OnResume,
		/// which clears it so later resumes do not stop again.
		/// </summary>
		bool isApproving;

		public StornoTaskDetailView() : base(Resource.Layout.StornoTaskDetailView)
		{
		}

		protected override void AddTabs(Bundle args)
		{
			base.AddTab<StornoTaskDetailDetailView>("detail", "Detail", args, ViewModel.DetailViewModel);
			base.AddTab<StornoTaskDetailInfoView>("info", "Info", args, ViewModel.InfoViewModel);
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			var btnStop = FindViewById<Button>(Resource.Id.btnStopMaintenance);
			btnStop.Click += (sender, args) =>
			{
				// With ApproveNeeded true and Approved false, the picker opens. With ApproveNeeded
				// false, or both true, the stop runs immediately.
				if(ViewModel.Item.ApproveNeeded && !ViewModel.Item.Approved)
				{
					isApproving = true;
					NfcValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel.Item, "Approval")
					{
						CaptionPart = "Schválení"
					});
				}
				else
				{
					DoStopMaintenance();
				}
			};
		}

		private void DoStopMaintenance()
		{
			var btnStop = FindViewById<Button>(Resource.Id.btnStopMaintenance);
			// Disables the button before the view-model call so further taps cannot start another
			// stop while it runs.
			DroidUtils.SetButtonEnabled(this, false, btnStop, Resource.Drawable.Button_Disabled);
			// The callback shows a success toast and finishes the activity.
			ViewModel.StopMaintenance(() =>
			{
				Toast.MakeText(this, "úspěšně stornováno...", ToastLength.Short).Show();
				this.Finish();
			});
		}

		protected override void OnResume()
		{
			base.OnResume();
			// If the picker returned without setting Approved, nothing runs and the flag is still
			// cleared, so the user must tap stop again.
			if(isApproving)
			{
				if(ViewModel.Item.ApproveNeeded && ViewModel.Item.Approved)
				{
					DoStopMaintenance();
				}
			}
			isApproving = false;
		}

		protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.ViewModelPropertyChanged(sender, e);

			var btnStop = FindViewById<Button>(Resource.Id.btnStopMaintenance);
			// FindViewById returns null if the button is not in the current content view, so the
			// enabled state is only updated when it exists.
			if (btnStop != null)
			{
				// Example: IsBusy false and IsLoading true give false, which disables the button.
				var isEnabled = !ViewModel.IsBusy && !ViewModel.IsLoading;
				DroidUtils.SetButtonEnabled(this, isEnabled, btnStop, Resource.Drawable.Button_Disabled);
			}
		}
	}
}
