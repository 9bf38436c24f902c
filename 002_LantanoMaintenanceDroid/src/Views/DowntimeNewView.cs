/*
 * Wires the new-downtime form. After the layout is set, each edit field opens a value picker bound
 * by property name to the view model itself, so picks land on its own FromTime, NodeId, Note and
 * the other fields rather than on a loaded item. Editing waits while the view model is loading.
 * Save follows IsReady and calls CreateNewDowntime.
 */
using Android.App;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
	/// <summary>
	/// Form for a new downtime; save is enabled once a node is set, and the form is cleared for the next downtime
	/// when the server took it.
	/// </summary>
	[Activity]
	public class DowntimeNewView : BaseFormView<DowntimeNewViewModel>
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

			// The subnode picker below reads NodeId inside its lambda, so it opens at whatever
			// node is set when it is tapped, not at the node set when the form was built.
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

			// No second action is given, so saving does not finish this activity, unlike the
			// detail form, which passes Finish.
			OnSave(ViewModel.CreateNewDowntime);
		}

		protected override bool CanEdit => !ViewModel.IsLoading;

		protected override bool CanSave => ViewModel.IsReady;
	}
}
