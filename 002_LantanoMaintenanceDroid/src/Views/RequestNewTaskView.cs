/*
 * Lets the user enter a new maintenance task: picker buttons edit the view model's fields, a file
 * picker attaches an image, and the order button submits the task through RequestMaintenance. The
 * enabled states of the order button and of the work-type and work-reason pickers are set when the
 * view model is attached and then recomputed from its property changes. Work type follows whether
 * a task is chosen, and work reason follows whether a work type is chosen. Back navigation is
 * blocked while the view model is busy.
 */
using System;
using System.ComponentModel;

using Android.App;
using Android.OS;
using Android.Widget;

using MvvmCross.Binding.Droid.BindingContext;

using ZXing.Mobile;

using Plugin.FilePicker;
using System.IO;
using static Plugin.FilePicker.CrossFilePicker;
using Java.Security;

namespace Lantano.Maintenance.Droid.Views
{
    [Android.App.Activity]
    public class RequestNewTaskView : BaseView<Core.ViewModels.RequestNewTaskViewModel>
    {
        /// <summary>
        /// Runs once the view model is attached: the layout is set after base.OnViewModelSet, then
        /// the initial enabled states are read from the view model before ViewModelPropertyChanged
        /// takes over updating them.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.view_request_newtask);

            DroidUtils.SetButtonEnabled(this, ViewModel.IsReady, Resource.Id.btnMakeOrder, Resource.Drawable.buttonBlue);

            DroidUtils.SetImageViewEnabled(this, ViewModel.IsTask, Resource.Id.imgWorkType, Resource.Drawable.maintenance_valuepicker);
            DroidUtils.SetImageViewEnabled(this, ViewModel.IsWorkType, Resource.Id.imgWorkReason, Resource.Drawable.maintenance_valuepicker);

            // These pickers edit RequestNewTaskViewModel itself rather than an item, with the
            // string naming the property; each handler drops taps that SingleClickHelper rejects.
            FindViewById<ImageView>(Resource.Id.btPriority).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                ValuePickers.ListValuePickerPage.PickValue(this,
                    new ListValuePickerParams(ViewModel, "Priority")
                    {
                        CaptionPart = Resources.GetString(Resource.String.priority)
                    });
            };

            FindViewById<ImageView>(Resource.Id.btPartId).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // The task picker starts at the level given by ReportTaskParentPartId and, unlike
                // most pickers here, gets no caption part.
                ValuePickers.TaskValuePickerPage.PickValue(this,
                    new TaskValuePickerParams(ViewModel, "Task")
                    {
                        InitLevel = ViewModel.ReportTaskParentPartId
                    });
            };

            FindViewById<ImageView>(Resource.Id.btWorkTypeVariant).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                ValuePickers.ListValuePickerPage.PickValue(this,
                    new ListValuePickerParams(ViewModel, "VariantList")
                    {
                        CaptionPart = Resources.GetString(Resource.String.variant)
                    });
            };

            FindViewById<ImageView>(Resource.Id.btDefinedPart).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // The defined part picker also gets no caption part.
                ValuePickers.CatValuePickerPage.PickValue(this,
                    new CatValuePickerParams(ViewModel, "DefinedPart"));
            };

            FindViewById<ImageView>(Resource.Id.btCatQty).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                ValuePickers.TextValuePickerPage.PickValue(this,
                    new ValuePickerParams(ViewModel, "CatQty")
                    {
                        CaptionPart = Resources.GetString(Resource.String.cat_qty)
                    });
            };

            FindViewById<ImageView>(Resource.Id.imgWorkType).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // The picker opens only when IsTask holds, which is the same condition used to
                // enable this image.
                if (ViewModel.IsTask) {
                    ValuePickers.ListValuePickerPage.PickValue(this,
                        new ListValuePickerParams(ViewModel, "WorkType")
                        {
                            CaptionPart = Resources.GetString(Resource.String.work_type_full)
                        });
                }
            };

            FindViewById<Button>(Resource.Id.btnMakeOrder).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // The list's refresh flag is raised before the request is sent; the success
                // callback only shows a toast, and the screen stays open.
                RequestListView.refreshNeeded = true;
                ViewModel.RequestMaintenance(() =>
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.task_saved), ToastLength.Short).Show();
                });
            };

            FindViewById<ImageView>(Resource.Id.imgWorkReason).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // No work reason load while busy; otherwise the list loads first and the picker
                // opens from its completion callback.
                if (!ViewModel.IsBusy)
                {
                    ViewModel.LoadWorkReasonList(() =>
                    {
                        ValuePickers.ListValuePickerPage.PickValue(this,
                            new ListValuePickerParams(ViewModel, "WorkReason")
                            {
                                CaptionPart = Resources.GetString(Resource.String.work_reason)
                            });
                    });
                }
            };

            FindViewById<ImageView>(Resource.Id.btNote).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }
                
                ValuePickers.TextValuePickerPage.PickValue(this,
                    new ValuePickerParams(ViewModel, "Note")
                    {
                        CaptionPart = Resources.GetString(Resource.String.note)
                    });
            };

            FindViewById<ImageView>(Resource.Id.btAttachFile).Click += async (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // Offers image files only; a cancelled pick yields null, and then nothing happens.
                var file = await CrossFilePicker.Current.PickFile(new string[] { "image/*" });
                if (file != null)
			    {
				    byte[] data = file.DataArray;
				    // 41943040 bytes is 40 × 1024 × 1024, so files over 40 MiB are refused with a
				    // message and never reach the view model.
				    if (data.Length > 41943040)
				    {
                        DroidUtils.OpenDialog(this, Resources.GetString(Resource.String.toobig_file), () =>
                        {
					    });
				    }
				    else
				    {
					    // Only the file name is kept along with the full byte content; for
					    // example, a path ending in /DCIM/photo.jpg gives photo.jpg.
					    ViewModel.SetFile(Path.GetFileName(file.FileName), data);
				    }
			    }
            };
        }

        /// <summary>
        /// On any property change, the order button is enabled only when the view model is ready
        /// and neither busy nor loading; the picker images follow changes to Task and WorkType.
        /// </summary>
        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);

            Button btnMakeOrder = FindViewById<Button>(Resource.Id.btnMakeOrder);
            if (btnMakeOrder != null)
            {
                bool enable = !ViewModel.IsBusy && !ViewModel.IsLoading && ViewModel.IsReady;
                DroidUtils.SetButtonEnabled(this, enable, btnMakeOrder, Resource.Drawable.buttonBlue);
            }

            if (e.PropertyName == "Task")
            {
                DroidUtils.SetImageViewEnabled(this, ViewModel.IsTask, Resource.Id.imgWorkType, Resource.Drawable.maintenance_valuepicker);
            }

            if (e.PropertyName == "WorkType")
            {
                DroidUtils.SetImageViewEnabled(this, ViewModel.IsWorkType, Resource.Id.imgWorkReason, Resource.Drawable.maintenance_valuepicker);
            }
        }

        /// <summary>
        /// While a request is busy, back shows the cant_exit message and the activity stays open;
        /// otherwise it closes normally.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ViewModel.IsBusy)
            {
                DroidUtils.OpenDialog(this, Resources.GetString(Resource.String.cant_exit), () =>
                {
                });
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
