/*
 * Lists the tasks related to the current task-detail item and lets each one be edited in place.
 * The add button opens a task picker on MainViewModel, starting at the item's ParentCirId. A
 * shared row template wires each related-task row's buttons to pickers on that row's
 * RelatedTaskEntity. Metrics, location, work type and work reason first ask the entity to load
 * data, opening the picker on success or showing an error dialog on failure. The same template is
 * given to two linear layouts.
 */
namespace Lantano.Maintenance.Droid.Views
{
    using System;

    using Android.Content.Res;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;

    using global::Lantano.Maintenance.Core;
    using global::Lantano.Maintenance.Core.Entities;
    using global::Lantano.Maintenance.Core.ViewModels;
    using global::Lantano.Maintenance.Droid.ValuePickers;

    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Binding.Droid.BindingContext;
    using MvvmCross.Binding.Droid.Views;

    [Register("lantano.maintenance.droid.views.FinishTaskDetailRelatedView")]
    public class FinishTaskDetailRelatedView : BaseTabFragment
    {
        public new FinishTaskDetailRelatedViewModel ViewModel
        {
            get
            {
                return (FinishTaskDetailRelatedViewModel)base.ViewModel;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.tab_FinishTaskDetail_related, null);

            // add related tasks 
            var btnAdd = view.FindViewById<Button>(Resource.Id.btnAddRelated);
            btnAdd.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    // The target here is MainViewModel, not Item, under the "AddRelated" member
                    // name; InitLevel is null when no Item is loaded.
                    TaskValuePickerPage.PickValue(
                        this.ParentTabActivity,
                        new TaskValuePickerParams(this.ViewModel.MainViewModel, "AddRelated")
                        {
                            InitLevel = this.ViewModel.Item?.ParentCirId
                        });
                };

            // Called with a row view and its data context, which must be a RelatedTaskEntity;
            // every handler closes over that entity, so pickers edit the row's own task.
            Action<View, object> template = (v, dataContext) =>
                {
                    var entity = (RelatedTaskEntity)dataContext;

                    // metrics reading
                    var button = v.FindViewById<ImageView>(Resource.Id.btnMetricsReading);
                    button.Click +=
                        (sender, args) =>
                            {
                                if (!SingleClickHelper.Instance.IsSingleClick())
                                {
                                    return;
                                }
                                // Previous readings are loaded on the entity before the metrics
                                // picker opens; a failure shows its message in a dialog and opens
                                // no picker.
                                entity.LoadPrevMetricsReadingsValue(
                                    () =>
                                    {
                                        MetricsValuePickerPage.PickValue(
                                            this.ParentTabActivity,
                                            new ValuePickerParams(entity, "MetricsReading"));
                                    },
                                    s => { DroidUtils.OpenDialog(this.ParentTabActivity, s, () => { }); });
                            };

                    // defined part
                    button = v.FindViewById<ImageView>(Resource.Id.btnAssetCategory);
                    button.Click += (sender, args) =>
                    {
                        if (!SingleClickHelper.Instance.IsSingleClick())
                        {
                            return;
                        }
                        // Defined parts use their own picker page, over "DefinedPartList" and with
                        // no caption part.
                        DefinedPartsPickerPage.PickValue(
                                this.ParentTabActivity,
                                new ListValuePickerParams(entity, "DefinedPartList"));
                    };

                    // variant
                    button = v.FindViewById<ImageView>(Resource.Id.btnVariant);
                    button.Click += (sender, args) =>
                        {
                            if (!SingleClickHelper.Instance.IsSingleClick())
                            {
                                return;
                            }
                            ListValuePickerPage.PickValue(
                                    this.ParentTabActivity,
                                    new ListValuePickerParams(entity, "VariantList")
                                        {
                                            CaptionPart = Resources.GetString(Resource.String.VariantCaption)
                                        });
                        };

                    // location
                    button = v.FindViewById<ImageView>(Resource.Id.btnLocation);
                    button.Click += (sender, args) =>
                        {
                            if (!SingleClickHelper.Instance.IsSingleClick())
                            {
                                return;
                            }
                            // The location list is loaded by the entity itself rather than by
                            // MainViewModel, and there is no IsBusy check, so every accepted tap
                            // starts a load.
                            entity.LoadLocationList(
                                () =>
                                {
                                    ListValuePickerPage.PickValue(
                                        this.ParentTabActivity,
                                        new ListValuePickerParams(entity, "Location")
                                            {
                                                CaptionPart = Resources.GetString(Resource.String.LocationCaption)
                                            });
                                },
                                s => DroidUtils.OpenDialog(this.ParentTabActivity, s, () => { }));
                        };

                    // work type
                    button = v.FindViewById<ImageView>(Resource.Id.btnWorkType);
                    button.Click += (sender, args) =>
                        {
                            if (!SingleClickHelper.Instance.IsSingleClick())
                            {
                                return;
                            }
                            // Same entity-level load-then-pick sequence as location, using the
                            // work type list.
                            entity.LoadWorkTypeList(() =>
                            {
                                ListValuePickerPage.PickValue(
                                    this.ParentTabActivity,
                                    new ListValuePickerParams(entity, "WorkType")
                                        {
                                            CaptionPart = Resources.GetString(Resource.String.WorkTypeCaption)
                                        });
                            }, s => DroidUtils.OpenDialog(this.ParentTabActivity, s, () => { }));
                        };

                    // work reason
                    button = v.FindViewById<ImageView>(Resource.Id.btnWorkReason);
                    button.Click += (sender, args) =>
                        {
                            if (!SingleClickHelper.Instance.IsSingleClick())
                            {
                                return;
                            }
                            // Same sequence for the work reason list; both failure paths show the
                            // message with an empty close action.
                            entity.LoadWorkReasonList(() =>
                            {
                                ListValuePickerPage.PickValue(
                                    this.ParentTabActivity,
                                    new ListValuePickerParams(entity, "WorkReason")
                                    {
                                        CaptionPart = Resources.GetString(Resource.String.WorkReasonCaption)
                                    });
                            }, s => DroidUtils.OpenDialog(this.ParentTabActivity, s, () => { }));
                        };

                    // remarks
                    button = v.FindViewById<ImageView>(Resource.Id.btnRemarks);
                    button.Click += (sender, args) =>
                        {
                            if (!SingleClickHelper.Instance.IsSingleClick())
                            {
                                return;
                            }
                            TextValuePickerPage.PickValue(
                                    this.ParentTabActivity,
                                    new ValuePickerParams(entity, "Note")
                                        {
                                            CaptionPart = Resources.GetString(Resource.String.RemarksCaption)
                                        });
                        };

                    // remove
                    button = v.FindViewById<ImageView>(Resource.Id.btnRemove);
                    // The remove button can be missing from a row layout, so it is null-checked,
                    // unlike the other buttons looked up here.
                    if (button != null)
                    {
                        button.Click += (sender, args) =>
                            {
                                if (!SingleClickHelper.Instance.IsSingleClick())
                                {
                                    return;
                                }
                                // Removal goes through the parent Item, not the entity.
                                this.ViewModel.Item.RemoveFromRelated(entity);
                            };
                    }

                    // No single-click guard here, so every tap flips TaskPartVisible: two quick
                    // taps hide and then show again.
                    v.FindViewById<ImageView>(Resource.Id.btnMore).Click += (sender, args) =>
                        {
                            entity.TaskPartVisible = !entity.TaskPartVisible;
                        };
                };

            // Both related-task layouts get the same template, so their rows behave alike.
            AdapterReplacer.ReplaceAdapterOfMvxLinearLayout(
                view.FindViewById<MvxLinearLayout>(Resource.Id.relatedTasks),
                template);
            AdapterReplacer.ReplaceAdapterOfMvxLinearLayout(
                view.FindViewById<MvxLinearLayout>(Resource.Id.relatedTasksWithLine),
                template);

            return view;
        }
    }
}
