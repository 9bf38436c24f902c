/*
 * Shows one maintenance request as a tabbed activity with a detail tab and a documents tab, and
 * each tab fragment binds to its own child view model taken from the activity's view model. The
 * detail tab opens value pickers that edit properties of the request item. It listens to the
 * parent view model's property changes to keep the work-reason picker and the start button in
 * step, and it orders or saves the request through the main view model. The documents tab uploads
 * files and downloads single documents, asking for write-storage permission on Android 6.0 and
 * later and finishing the download once it is granted. Leaving the activity while the item reports
 * changes needs confirmation.
 */
using System;
using System.ComponentModel;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;

using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;

using Plugin.FilePicker;
using static Plugin.FilePicker.CrossFilePicker;
using ZXing.Mobile;
using MvvmCross.Binding.Binders;

namespace Lantano.Maintenance.Droid.Views
{
    [Android.App.Activity]
    public class RequestDetailView : BaseTabsFragmentView<Core.ViewModels.RequestDetailViewModel>
    {
        public RequestDetailView() : base(Resource.Layout.view_request_detail)
        {
        }

        /// <summary>
        /// Each tab gets a key, a localized title, the activity's arguments and its own child view
        /// model, so the detail and documents fragments bind to separate view models drawn from the
        /// same RequestDetailViewModel.
        /// </summary>
        protected override void AddTabs(Bundle args)
        {
            AddTab<RequestDetailDetailView>("detail", Resources.GetString(Resource.String.detail), args, ViewModel.DetailViewModel);
            AddTab<RequestDetailDmsView>("dms", Resources.GetString(Resource.String.documents), args, ViewModel.DmsViewModel);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);
        }

        /// <summary>
        /// Back is intercepted only when the item reports changes and the app is not returning to
        /// the root screen; otherwise the base behaviour closes the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ViewModel.Item.Changed && !CoreUtils.IsReturningToRoot)
            {
                var ad = new Android.App.AlertDialog.Builder(this).Create();
                // Not cancelable, so tapping outside or pressing back again cannot dismiss it; the
                // user has to choose one of the two buttons.
                ad.SetCancelable(false);
                ad.SetMessage(Resources.GetString(Resource.String.changed_request_storno));

                // Confirming leaves the request: the dialog is dismissed before Finish so it is
                // not left attached to a finishing activity.
                ad.SetButton("OK", (sender, args) =>
                 {
                     ad.Dismiss();
                     Finish();
                 });

                // Storno only closes the dialog, keeping the user on the request with the edits
                // still in place.
                ad.SetButton2("Storno", (sender, args) =>
                  {
                      ad.Dismiss();
                  });

                ad.Show();
                // Returning here skips base.OnBackPressed, which would otherwise close the
                // activity before the user answers.
                return;
            }
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// Register fixes the Java class name Android uses for this fragment, so it can be found by
    /// that name instead of a generated one.
    /// </summary>
    [Android.Runtime.Register("lantano.maintenance.droid.views.RequestDetailDetailView")]
    public class RequestDetailDetailView : BaseTabFragment
    {
        /// <summary>
        /// Shadows the base ViewModel with a typed cast; the cast throws InvalidCastException if
        /// the tab was given a view model of another type.
        /// </summary>
        public new Core.ViewModels.RequestDetailDetailViewModel ViewModel
        {
            get { return (Core.ViewModels.RequestDetailDetailViewModel) base.ViewModel; }
        }

        private View view;
        /// <summary>
        /// Set once the start button's Click handler is attached, so SetStartButton running on
        /// every property change does not stack handlers; reset in OnCreateView because a new view
        /// and button are inflated there.
        /// </summary>
        private bool clickAssigned;

        /// <summary>
        /// Subscribes to the parent activity's view model before building the view, so
        /// ViewModelPropertyChanged sees changes on the whole request and not only on this tab's
        /// view model.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ((MvxNotifyPropertyChanged)ParentTabActivity.ViewModel).PropertyChanged += ViewModelPropertyChanged;

            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflated with MvvmCross bindings; the root is kept in view because SetStartButton
            // and the order and save handlers look up the start button through it.
            view = this.BindingInflate(Resource.Layout.view_request_detail_detail, null);
            
            clickAssigned = false;
            // Each picker handler here first asks SingleClickHelper and drops taps it rejects, so
            // a quick double tap does not open two pickers. The string in the params names the
            // Item property the picker works on, here Priority.
            view.FindViewById<ImageView>(Resource.Id.btPriority).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }
                ValuePickers.ListValuePickerPage.PickValue(ParentTabActivity,
                    new ListValuePickerParams(ViewModel.Item, "Priority")
                    {
                        CaptionPart = Resources.GetString(Resource.String.priority)
                    });
            };

            view.FindViewById<ImageView>(Resource.Id.btTolerance).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                ValuePickers.TextValuePickerPage.PickValue(ParentTabActivity,
                    new ValuePickerParams(ViewModel.Item, "Tolerance")
                    {
                        CaptionPart = Resources.GetString(Resource.String.tolerance_level)
                    });
            };

            view.FindViewById<ImageView>(Resource.Id.btWho).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // One LoadPersonList serves two pickers; this flag tells the item which selection
                // is in progress, false here for Whom and true in the coordinator handler.
                ViewModel.Item.IsSelectingCoordinator = false;

                // The picker opens only from the success callback, after a first load with a null
                // search term; DoSearch reruns LoadPersonList with the typed text and the picker's
                // callbacks. A load failure shows its message in a dialog that triggers nothing
                // when closed.
                ViewModel.Item.LoadPersonList(null, () =>
                {
                    ValuePickers.ListValuePickerPage.PickValue(ParentTabActivity,
                        new ListValuePickerParams(ViewModel.Item, "Whom")
                        {
                            CaptionPart = Resources.GetString(Resource.String.coordinator_whom),
                            AllowSearch = true,
                            DoSearch = (s, a, r) => { ViewModel.Item.LoadPersonList(s, a, r); }
                        });
                }, (s) =>
                {
                    DroidUtils.OpenDialog(ParentTabActivity, s, () =>
                    {
                    });
                });
            };

            view.FindViewById<ImageView>(Resource.Id.imgCoordinator).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // Set to true, unlike the Whom handler, before the shared person list is loaded.
                ViewModel.Item.IsSelectingCoordinator = true;

                ViewModel.Item.LoadPersonList(null, () =>
                {
                    ValuePickers.ListValuePickerPage.PickValue(ParentTabActivity,
                        new ListValuePickerParams(ViewModel.Item, "Coordinator")
                        {
                            CaptionPart = Resources.GetString(Resource.String.coordinator),
                            AllowSearch = true,
                            DoSearch = (s, a, r) => { ViewModel.Item.LoadPersonList(s, a, r); }
                        });
                }, (s) =>
                {
                    DroidUtils.OpenDialog(ParentTabActivity, s, () =>
                    {
                    });
                });

            };

            view.FindViewById<ImageView>(Resource.Id.btnDeadline).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                ValuePickers.DateTimeValuePickerPage.PickValue(ParentTabActivity,
                    new DateTimeValuePickerParams(ViewModel.Item, "Deadline")
                    {
                        CaptionPart = Resources.GetString(Resource.String.deadline)
                    });
            };

            view.FindViewById<ImageView>(Resource.Id.btNote).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }
                
                ValuePickers.TextValuePickerPage.PickValue(ParentTabActivity,
                    new ValuePickerParams(ViewModel.Item, "Note")
                    {
                        CaptionPart = Resources.GetString(Resource.String.note)
                    });
            };

            view.FindViewById<ImageView>(Resource.Id.btWorkTypeVariant).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                ValuePickers.ListValuePickerPage.PickValue(ParentTabActivity,
                    new ListValuePickerParams(ViewModel.Item, "VariantList")
                    {
                        CaptionPart = Resources.GetString(Resource.String.variant)
                    });

            };

            view.FindViewById<ImageView>(Resource.Id.imgWorkType).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // Ignored while the main view model is busy; otherwise the work type list is
                // loaded first and the picker opens from the load's completion callback.
                if (!ViewModel.MainViewModel.IsBusy)
                {
                    ViewModel.MainViewModel.LoadWorkTypeList(() =>
                    {
                        ValuePickers.ListValuePickerPage.PickValue(ParentTabActivity,
                            new ListValuePickerParams(ViewModel.Item, "WorkType")
                            {
                                CaptionPart = Resources.GetString(Resource.String.work_type_full)
                            });
                    });
                }

            };

            view.FindViewById<ImageView>(Resource.Id.imgWorkReason).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }

                // Same pattern as work type: no new load while busy, and the picker appears only
                // after the reason list has loaded.
                if (!ViewModel.MainViewModel.IsBusy)
                {
                    ViewModel.MainViewModel.LoadWorkReasonList(() =>
                    {
                        ValuePickers.ListValuePickerPage.PickValue(ParentTabActivity,
                            new ListValuePickerParams(ViewModel.Item, "WorkReason")
                            {
                                CaptionPart = Resources.GetString(Resource.String.work_reason)
                            });
                    });
                }

            };

            // Passing true also sets the button's initial visibility, which is hidden while the
            // main view model is still loading.
            SetStartButton(true);

            return view;
        }

        /// <summary>
        /// Receives changes from the parent activity's view model; the null check drops events that
        /// arrive while the fragment has no parent activity, since the updates below need it.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentTabActivity == null)
            {
                return;
            }

            if (e.PropertyName == "WorkType")
            {
                // A work type change enables or disables the work reason picker according to
                // Item.IsWorkType.
                DroidUtils.SetImageViewEnabled(ParentTabActivity, ViewModel.Item.IsWorkType, Resource.Id.imgWorkReason, Resource.Drawable.maintenance_valuepicker);
            }

            // Enabled state and colour are recomputed on any property change, but visibility only
            // when IsLoading changes; for example, IsBusy turning false re-enables the button
            // without touching its visibility.
            SetStartButton(e.PropertyName == "IsLoading");
        }

        /// <summary>
        /// The button orders the request when it is in the Requested state and saves it otherwise.
        /// Its text and handler are chosen once, so a later state change updates the colour but not
        /// the action.
        /// </summary>
        private void SetStartButton(bool setVisibility)
        {
            var startButton = view.FindViewById<Button>(Resource.Id.btnStart);
            // Returns early when the inflated layout has no start button.
            if (startButton == null)
            {
                return;
            }

            // With no item yet, the enabled state, colour, text and handler are left alone, and
            // only the visibility below can still change.
            if (ViewModel.Item != null)
            {
                // Enabled only when the main view model is neither busy nor loading and
                // EnableButton is set; green marks an order, blue a save.
                bool enable = !ViewModel.MainViewModel.IsBusy && !ViewModel.MainViewModel.IsLoading && ViewModel.MainViewModel.EnableButton;
                bool showOrder = ViewModel.Item.ExtState == ExternalStates.Requested;

                DroidUtils.SetButtonEnabled(ParentTabActivity, enable, startButton, showOrder ? Resource.Drawable.buttonGreen : Resource.Drawable.buttonBlue);

                if (!clickAssigned)
                {
                    clickAssigned = true;
                    if (showOrder)
                    {
                        startButton.Text = Resources.GetString(Resource.String.start_request);
                        startButton.Click += StartButton_OrderClick;
                    }
                    else
                    {
                        startButton.Text = Resources.GetString(Resource.String.save);
                        startButton.Click += StartButton_SaveClick;
                    }
                }
            }

            if (setVisibility)
            {
                // Hidden with Gone, taking no space, when there is no main view model or it is
                // still loading.
                var visible = ViewModel.MainViewModel != null && !ViewModel.MainViewModel.IsLoading;
                startButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Disables the button at once so the order cannot be sent a second time while it runs.
        /// </summary>
        private void StartButton_OrderClick(object sender, EventArgs e)
        { 
            if (!SingleClickHelper.Instance.IsSingleClick())
            {
                return;
            }
            Button startButton = view.FindViewById<Button>(Resource.Id.btnStart);
            DroidUtils.SetButtonEnabled(ParentTabActivity, false, startButton, Resource.Drawable.buttonGreen);

            // On success the shared RequestListView.refreshNeeded flag is raised, a confirmation
            // toast shown and the whole request activity finished. On failure the error is shown
            // and the button is re-enabled only after that dialog closes, so the user can retry.
            ViewModel.MainViewModel.OrderRequest(() =>
            {
                RequestListView.refreshNeeded = true;

                Toast.MakeText(ParentTabActivity, Resources.GetString(Resource.String.request_saved), ToastLength.Short).Show();

                ParentTabActivity.Finish();
            },
            (s) =>
            {
                DroidUtils.OpenDialog(ParentTabActivity, s, () =>
                {
                    DroidUtils.SetButtonEnabled(ParentTabActivity, true, startButton, Resource.Drawable.buttonGreen);
                });
            });
        }

        /// <summary>
        /// Saves without leaving the screen: success raises the list's refresh flag and shows a
        /// toast. The button disabled here gets its state back from SetStartButton on the parent
        /// view model's next property change.
        /// </summary>
        private void StartButton_SaveClick(object sender, EventArgs e)
        {
            if (!SingleClickHelper.Instance.IsSingleClick())
            {
                return;
            }
            Button startButton = view.FindViewById<Button>(Resource.Id.btnStart);
            DroidUtils.SetButtonEnabled(ParentTabActivity, false, startButton, Resource.Drawable.buttonBlue);

            ViewModel.MainViewModel.SaveOrder(() =>
            {
                RequestListView.refreshNeeded = true;

                Toast.MakeText(ParentTabActivity, Resources.GetString(Resource.String.request_update), ToastLength.Short).Show();
            });

        }

    }

    [Android.Runtime.Register("lantano.maintenance.droid.views.RequestDetailDmsView")]
    public class RequestDetailDmsView : BaseTabFragment
    {
        /// <summary>
        /// Reuses DroidUtils.RequestWriteExternalStorage as the request code;
        /// OnRequestPermissionsResult uses it to recognise answers to this fragment's download
        /// requests.
        /// </summary>
        private const int DownloadDmsFileRequest = DroidUtils.RequestWriteExternalStorage;

        public new Core.ViewModels.RequestDetailDmsViewModel ViewModel
        {
            get { return (Core.ViewModels.RequestDetailDmsViewModel)base.ViewModel; }
        }

        private View view;
        /// <summary>
        /// Row whose download waits for the storage permission; only the most recently tapped row
        /// is kept, so the download resumed after the grant is for that row.
        /// </summary>
        private DmsEntity currentEntity;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = this.BindingInflate(Resource.Layout.view_request_detail_dms, null);

            // Uploads through DroidUtils with the request ID and its document list, awaited inside
            // the handler so the click itself returns at once.
            view.FindViewById<Button>(Resource.Id.btImport).Click += async (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }
                await DroidUtils.UploadDmsFile(ViewModel.Item.ID, ViewModel.Item.DmsList);
            };

            var dmsListView = view.FindViewById<MvxListView>(Resource.Id.list_TransDocSend);
            // The callback is given a row view and its data context, a DmsEntity, and wires that
            // row's download button to that entity.
            AdapterReplacer.ReplaceAdapterOfMvxListView(dmsListView, (v, dataContext) =>
            {
                var entity = (DmsEntity)dataContext;
                v.FindViewById<ImageView>(Resource.Id.btDownload).Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    // From Android 6.0 (API 23), write access to storage is a runtime permission;
                    // without it the entity is remembered, the system prompt is shown and the
                    // download waits for OnRequestPermissionsResult.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        if (Application.Context.PackageManager.CheckPermission(
                            Android.Manifest.Permission.WriteExternalStorage, Application.Context.PackageName) != Android.Content.PM.Permission.Granted)
                        {
                            currentEntity = entity;
                            RequestPermissions(new string[] {
						        Android.Manifest.Permission.WriteExternalStorage
					        }, DownloadDmsFileRequest);

                            return;
                        }
                    }

                    // Reached on older Android versions or when the permission is already granted.
                    DroidUtils.DownloadDmsFile(ViewModel.Item.ID, entity);
                };
            });

            return view;
        }

        /// <summary>
        /// Downloads the remembered entity only when exactly one result came back and it is
        /// Granted, so a denial does nothing; other request codes go to the base class.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == DownloadDmsFileRequest)
            {
                if (grantResults.Length == 1 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    DroidUtils.DownloadDmsFile(ViewModel.Item.ID, currentEntity);
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
    }
}
