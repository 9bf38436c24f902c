/*
 * Tabbed activity that shows a task being finished, with detail, related-task and DMS tabs, each
 * bound to its own child view model. Pressing back first checks for negative quantities on the
 * item and then on its selected related tasks. If either is found, a non-cancelable message is
 * shown and its OK button closes the activity. The value-picker interfaces are answered with fixed
 * defaults.
 */
using System;
using System.Collections;
using System.Linq;
using Android.App;
using Android.Content;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity]
	public class FinishTaskDetailView : BaseTabsFragmentView<FinishTaskDetailViewModel>, IValuePickerSource, IListValuePickerSource
	{			
		public FinishTaskDetailView() : base(Resource.Menu.FinishTaskDetailMenu) { }

		protected override void AddTabs(Android.OS.Bundle args)
		{
			// Each tab gets a tag, a localized title, the creation bundle and the child view model
			// it binds to.
			this.AddTab<FinishTaskDetailDetailView>("detail", this.Resources.GetString(Resource.String.StartedTask_Detail), args, this.ViewModel.DetailViewModel);
			this.AddTab<FinishTaskDetailRelatedView>("related", this.Resources.GetString(Resource.String.StartedTask_RelatedTabTitle), args, this.ViewModel.RelatedViewModel);
			this.AddTab<FinishTaskDetailDmsView>("dms", this.Resources.GetString(Resource.String.StartedTask_DmsTabTitle), args, this.ViewModel.DmsViewModel);
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
		}

		protected override void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.ViewModelPropertyChanged(sender, e);
		}

		public override void OnBackPressed()
		{
			// While the app is returning to its root screen, both checks are skipped and back goes
			// straight to the base handling.
			if (!CoreUtils.IsReturningToRoot)
			{
				// If ReturnReason contains negative Qty from ReturnReason.Template, then show message
				if (this.ViewModel.Item.IsNegativeQty)
				{
					// Ask about discarding return to detail
					AlertDialog ad = new AlertDialog.Builder(this).Create();

					ad.SetCancelable(false);
					ad.SetMessage(this.Resources.GetString(Resource.String.FinishTaskDetail_DiscardReturn1));

					// Add OK button
					ad.SetButton("OK",
						(object sender, DialogClickEventArgs args) =>
					{
						ad.Dismiss();
						// OK both dismisses the dialog and finishes the activity, so the message
						// only informs; there is no way to stay on this screen.
						this.Finish();
					});

					// Show message
					ad.Show();
					return;
				}

				// Check Details collection in Realted task to detect negative Qty
				if (this.ViewModel.Item.SelectedRelatedTaskList.Any(rt => rt.IsNegativeQty))
				{
					// Ask about discarding return to detail
					AlertDialog ad = new AlertDialog.Builder(this).Create();

					ad.SetCancelable(false);
					ad.SetMessage(this.Resources.GetString(Resource.String.FinishTaskDetail_DiscardReturn2));

					// Add OK button
					ad.SetButton("OK",
						(object sender, DialogClickEventArgs args) =>
					{
						ad.Dismiss();
						this.Finish();
					});

					// Show message
					ad.Show();
					return;
				}
			}

			// No negative quantity found, or returning to root: normal back handling.
			base.OnBackPressed();
		}

		/// <summary>
		/// Fixed answers for the value-picker interfaces: GetValue gives null, SetValue reports
		/// success without storing anything, GetItemsSource gives null and GetDisplayMemberPath
		/// gives an empty string.
		/// </summary>
		public object GetValue(string valueName)
		{
			return null;
		}

		public ValuePickerResult SetValue(string valueName, object value)
		{
			return new ValuePickerResult(true, "");
		}

		public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
		{
			
		}

		public IList GetItemsSource(string valueName)
		{
			return null;
		}

		public string GetDisplayMemberPath(string valueName)
		{
			return String.Empty;
		}
	}
}
