using Android.App;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
	/// <summary>
	/// One downtime: times, node and subnode (picked in the item tree), reason, classification and note are picked on
	/// the loaded item; save is enabled once a node is set and closes the screen when the server took the change.
	/// </summary>
	[Activity]
	public class DowntimeDetailView : BaseFormView<DowntimeDetailViewModel>
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			SetContentView(Resource.Layout.downtime_detail);
			UpdateSaveButton();

			OnEdit(Resource.Id.editFromTime, () => DateTimeValuePickerPage.PickValue(this, new DateTimeValuePickerParams(ViewModel.Item, "FromTime")
			{
				CaptionPart = Resources.GetString(Resource.String.downtime_from)
			}));

			OnEdit(Resource.Id.editTillTime, () => DateTimeValuePickerPage.PickValue(this, new DateTimeValuePickerParams(ViewModel.Item, "TillTime")
			{
				CaptionPart = Resources.GetString(Resource.String.downtime_till)
			}));

			OnEdit(Resource.Id.editNode, () => TaskValuePickerPage.PickValue(this, new TaskValuePickerParams(ViewModel.Item, "NodeId")
			{
				SelectionFlag = TaskValuePickerParams.SelectionFlags.DefinedPart
			}));

			// The subnode is picked below the node.
			OnEdit(Resource.Id.editSubnode, () => TaskValuePickerPage.PickValue(this, new TaskValuePickerParams(ViewModel.Item, "SubnodeId")
			{
				SelectionFlag = TaskValuePickerParams.SelectionFlags.DefinedPart,
				InitLevel = ViewModel.Item.NodeId
			}));

			OnEdit(Resource.Id.editReason, () => ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel.Item, "Reason")
			{
				CaptionPart = Resources.GetString(Resource.String.downtime_reason)
			}));

			OnEdit(Resource.Id.editClassifyBy, () => ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel.Item, "ClassifyBy")
			{
				CaptionPart = Resources.GetString(Resource.String.downtime_classify_by)
			}));

			OnEdit(Resource.Id.editNote, () => TextValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel.Item, "Note")
			{
				CaptionPart = Resources.GetString(Resource.String.note)
			}));

			OnSave(ViewModel.SaveDowntime, Finish);
		}

		/// <summary>
		/// The edit icons do nothing until the item is loaded.
		/// </summary>
		protected override bool CanEdit => ViewModel.Item != null;

		protected override bool CanSave => ViewModel.Item != null && ViewModel.IsSaveEnabled;
	}
}
