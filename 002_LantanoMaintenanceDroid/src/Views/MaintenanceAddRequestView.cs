/*
 * Builds the screen for filing a new maintenance request. Each picker icon opens a value picker
 * that receives the view-model and a property name as text. The add button sends the request.
 * Button and icon states are set once when the view-model arrives, then recomputed in
 * ViewModelPropertyChanged whenever the view-model raises a change.
 */
using System.ComponentModel;
using Android.App;
using Android.Widget;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity(Label = "Nové hlášení")]
    public class MaintenanceAddRequestView : BaseView<AddRequestViewModel>
    {
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.m_view_maintenance_add_request);

            // At start the add button depends only on IsReady; later changes in
            // ViewModelPropertyChanged also take IsBusy and IsLoading into account.
            DroidUtils.SetButtonEnabled(this, ViewModel.IsReady, Resource.Id.b_add_allowed, Resource.Drawable.maintenance_btn);
            DroidUtils.SetImageViewEnabled(this, ViewModel.IsTask, Resource.Id.b_work_type, Resource.Drawable.maintenance_valuepicker);

            FindViewById<ImageView>(Resource.Id.b_priority).Click += (sender, args) =>
            {
                ListValuePickerPage.PickValue(this, ViewModel, "Priority", "priority");
            };
            FindViewById<ImageView>(Resource.Id.b_task).Click += (sender, args) =>
            {
                TaskValuePickerPage.PickValue(this, ViewModel, "Task");
            };
            FindViewById<ImageView>(Resource.Id.b_defined_part).Click += (sender, args) =>
            {
                CatValuePickerPage.PickValue(this, ViewModel, "DefinedPart");
            };
            FindViewById<ImageView>(Resource.Id.b_cat_qty).Click += (sender, args) =>
            {
                TextValuePickerPage.PickValue(this, ViewModel, "CatQty", "množství");
            };
            // The handler checks IsTask again, so the work-type picker opens only when a task is
            // set, whatever state the icon was drawn in.
            FindViewById<ImageView>(Resource.Id.b_work_type).Click += (sender, args) =>
            {
                if (ViewModel.IsTask)
                {
                    ListValuePickerPage.PickValue(this, ViewModel, "WorkType", "druhu činnosti");
                }
            };
            FindViewById<ImageView>(Resource.Id.b_note).Click += (sender, args) =>
            {
                TextValuePickerPage.PickValue(this, ViewModel, "Note", "poznámky");
            };
            FindViewById<Button>(Resource.Id.b_add_allowed).Click += (sender, args) =>
            {
                // The lambda passed in shows a short confirmation toast; when it runs is decided
                // by RequestMaintenance.
                ViewModel.RequestMaintenance(() =>
                {
                    Toast.MakeText(this, "hlášení vytvořeno...", ToastLength.Short).Show();
                });
            };
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);
            var addButton = FindViewById<Button>(Resource.Id.b_add_allowed);
            // FindViewById returns null while no content view is set, so changes raised before
            // OnViewModelSet has inflated the layout are skipped.
            if (addButton != null)
            {
                DroidUtils.SetButtonEnabled(this, !ViewModel.IsBusy && !ViewModel.IsLoading && ViewModel.IsReady, addButton, Resource.Drawable.maintenance_btn);
            }
            // The property is compared by its text name, so renaming the view-model's Task
            // property would stop the work-type icon from following it.
            if (e.PropertyName == "Task")
            {
                DroidUtils.SetImageViewEnabled(this, ViewModel.IsTask, Resource.Id.b_work_type, Resource.Drawable.maintenance_valuepicker);
            }
        }
    }
}
