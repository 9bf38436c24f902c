using System;
using System.ComponentModel;
using Android.App;
using Android.Widget;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
	/// <summary>
	/// Form for a new downtime; save is enabled once a node is set, and the form is cleared for the next downtime
	/// when the server took it.
	/// </summary>
	[Activity]
	public class DowntimeNewView : BaseView<DowntimeNewViewModel>
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			SetContentView(Resource.Layout.downtime_new);
			UpdateSaveButton();

			OnEdit(Resource.Id.editFromTime, () => DateTimeValuePickerPage.PickValue(this, new DateTimeValuePickerParams(ViewModel, "FromTime")
			{
				CaptionPart = Resources.GetString(Resource.String.downtime_from)
			}));

			OnEdit(Resource.Id.editTillTime, () => DateTimeValuePickerPage.PickValue(this, new DateTimeValuePickerParams(ViewModel, "TillTime")
			{
				CaptionPart = Resources.GetString(Resource.String.downtime_till)
			}));

			OnEdit(Resource.Id.editNode, () => TaskValuePickerPage.PickValue(this, new TaskValuePickerParams(ViewModel, "NodeId")
			{
				SelectionFlag = TaskValuePickerParams.SelectionFlags.DefinedPart
			}));

			// The subnode is picked below the node.
			OnEdit(Resource.Id.editSubnode, () => TaskValuePickerPage.PickValue(this, new TaskValuePickerParams(ViewModel, "SubnodeId")
			{
				SelectionFlag = TaskValuePickerParams.SelectionFlags.DefinedPart,
				InitLevel = ViewModel.NodeId
			}));

			OnEdit(Resource.Id.editReason, () => ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel, "Reason")
			{
				CaptionPart = Resources.GetString(Resource.String.downtime_reason)
			}));

			OnEdit(Resource.Id.editClassifyBy, () => ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel, "ClassifyBy")
			{
				CaptionPart = Resources.GetString(Resource.String.downtime_classify_by)
			}));

			OnEdit(Resource.Id.editNote, () => TextValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel, "Note")
			{
				CaptionPart = Resources.GetString(Resource.String.note)
			}));

			FindViewById<Button>(Resource.Id.saveButton).Click += (sender, args) =>
			{
				if (!SingleClickHelper.Instance.IsSingleClick())
					return;

				ViewModel.CreateNewDowntime(() =>
				{
					Toast.MakeText(this, Resources.GetString(Resource.String.saved), ToastLength.Short).Show();
				});
			};
		}

		void OnEdit(int imageViewId, Action edit)
		{
			FindViewById<ImageView>(imageViewId).Click += (sender, args) =>
			{
				if (!SingleClickHelper.Instance.IsSingleClick() || ViewModel.IsLoading || ViewModel.IsBusy)
					return;

				edit();
			};
		}

		protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.ViewModelPropertyChanged(sender, e);

			UpdateSaveButton();
		}

		void UpdateSaveButton()
		{
			var save = FindViewById<Button>(Resource.Id.saveButton);
			if (save != null)
				DroidUtils.SetButtonEnabled(this, !ViewModel.IsBusy && !ViewModel.IsLoading && ViewModel.IsReady, save);
		}
	}
}
