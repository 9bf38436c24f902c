/*
 * Shows and edits one task-detail item while a task is being finished, using a bound layout whose
 * image buttons each open a value picker on the view model's Item and pass the name of the Item
 * member to edit as a string. Pickers that need data first call a MainViewModel loader, skip the
 * tap while MainViewModel.IsBusy is set, and open the picker only in the loader's callback. While
 * the view exists, the fragment listens to the parent activity view model's PropertyChanged. That
 * handler toggles the progress bar when busy changes and re-applies the serial-number and location
 * button states when Item changes. A barcode scanner made in OnCreate reads attendance by QR code
 * when Settings.AttendanceByQRCode is on; otherwise attendance goes through the NFC picker.
 */
namespace Lantano.Maintenance.Droid.Views
{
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

    using ZXing.Mobile;

    /// <summary>
    /// The attribute fixes the Java-side class name for this fragment instead of letting the
    /// Android binding generate one, so anything that names the fragment by class resolves to this
    /// string.
    /// </summary>
    [Register("lantano.maintenance.droid.views.FinishTaskDetailDetailView")]
    public class FinishTaskDetailDetailView : BaseTabFragment
    {
        /// <summary>
        /// Kept after OnCreateView returns because ViewModelPropertyChanged looks up the progress
        /// bar and two buttons in it later.
        /// </summary>
        private View view;

        /// <summary>
        /// One scanner per fragment instance; its overlay texts are set again before every scan, so
        /// no earlier scan's state carries over.
        /// </summary>
        private MobileBarcodeScanner scanner;

        /// <summary>
        /// Hides the base property with a cast to the concrete host activity; a host of another
        /// type throws InvalidCastException, while a null base value stays null, which the
        /// property-changed handler relies on.
        /// </summary>
        new internal FinishTaskDetailView ParentTabActivity
        {
            get
            {
                return (FinishTaskDetailView)base.ParentTabActivity;
            }
        }

        /// <summary>
        /// Same cast pattern for the tab's own view model; Item and MainViewModel below are always
        /// read through this property at tap time, never cached.
        /// </summary>
        public new FinishTaskDetailDetailViewModel ViewModel
        {
            get
            {
                return (FinishTaskDetailDetailViewModel)base.ViewModel;
            }
        }

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Created in OnCreate rather than OnCreateView, so the scanner survives the view being
            // destroyed and rebuilt while the fragment lives.
            this.scanner = new MobileBarcodeScanner();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Subscribed before inflation so busy and item changes raised while the layout is
            // built are not missed, and unsubscribed in OnDestroyView; the handler guards against
            // a missing parent activity.
            this.ParentTabActivity.ViewModel.PropertyChanged += this.ViewModelPropertyChanged;
            base.OnCreateView(inflater, container, savedInstanceState);

            // The binding inflate ties the layout's bindings to this fragment's view model; the
            // returned root is stored for the later lookups.
            this.view = this.BindingInflate(Resource.Layout.tab_FinishTaskDetail_detail, null);

            // Every button below uses the same shape: a SingleClickHelper guard, then a picker
            // given Item plus a member name as a plain string, so renaming that member on the
            // entity is not caught at compile time.
            var button = this.view.FindViewById<ImageView>(Resource.Id.btnBarcode);
            button.Click += (sender, args) =>
                {
                    // The helper is one shared instance, so a tap on any button shortly after a
                    // tap on another is also dropped, not just repeats on the same button.
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    // Despite the barcode button id, this opens a list picker over "QuantityList",
                    // with the scan caption as its title part.
                    ListValuePickerPage.PickValue(
                        this.ParentTabActivity,
                        new ListValuePickerParams(this.ViewModel.Item, "QuantityList")
                            {
                                CaptionPart = Resources.GetString(Resource.String.ScanToAssetCaption)
                            });
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnRemarks);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    TextValuePickerPage.PickValue(
                        this.ParentTabActivity,
                        new ValuePickerParams(this.ViewModel.Item, "Note")
                            {
                                CaptionPart = Resources.GetString(Resource.String.RemarksCaption)
                            });
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnVariant);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    ListValuePickerPage.PickValue(
                        this.ParentTabActivity,
                        new ListValuePickerParams(this.ViewModel.Item, "VariantList")
                            {
                                CaptionPart = Resources.GetString(Resource.String.VariantCaption)
                            });
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnAssetCategory);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    // OnStockOnly is copied from Item.IsStockMove at the moment of the tap, so a
                    // stock-move item only offers stock categories in this picker.
                    CatValuePickerPage.PickValue(
                        this.ParentTabActivity,
                        new CatValuePickerParams(this.ViewModel.Item, "DefinedPart") { OnStockOnly = this.ViewModel.Item.IsStockMove });
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnQuantity);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    TextValuePickerPage.PickValue(
                        this.ParentTabActivity,
                        new ValuePickerParams(this.ViewModel.Item, "CatQuantity")
                            {
                                CaptionPart = Resources.GetString(Resource.String.QuantityCaption)
                            });
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnMetricsReading);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    // The metrics picker gets no caption part, unlike the text and list pickers
                    // around it.
                    MetricsValuePickerPage.PickValue(
                        this.ParentTabActivity,
                        new ValuePickerParams(this.ViewModel.Item, "MetricsReading"));
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnWorkType);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    // A tap while another load runs is ignored outright, not queued; the user must
                    // tap again once IsBusy clears.
                    if (!this.ViewModel.MainViewModel.IsBusy)
                    {
                        // The picker opens only inside the callback, after the work type list has
                        // loaded; if the loader never calls back, nothing opens.
                        this.ViewModel.MainViewModel.LoadWorkTypeList(() =>
                            {
                                ListValuePickerPage.PickValue(
                                    this.ParentTabActivity,
                                    new ListValuePickerParams(this.ViewModel.Item, "WorkType")
                                        {
                                           CaptionPart = Resources.GetString(Resource.String.WorkTypeCaption)
                                        });
                            });
                    }
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnWorkReason);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    if (!this.ViewModel.MainViewModel.IsBusy)
                    {
                        // Same load-then-pick sequence as work type, using the work reason list.
                        this.ViewModel.MainViewModel.LoadWorkReasonList(() =>
                        {
                            ListValuePickerPage.PickValue(
                                this.ParentTabActivity,
                                new ListValuePickerParams(this.ViewModel.Item, "WorkReason")
                                {
                                    CaptionPart = Resources.GetString(Resource.String.WorkReasonCaption)
                                });
                        });
                    }
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnApprovedBy);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    // The approval is picked through the NFC picker; there is no list load and no
                    // busy check before it.
                    NfcValuePickerPage.PickValue(
                        this.ParentTabActivity,
                        new ValuePickerParams(this.ViewModel.Item, "Approval")
                            {
                                CaptionPart = Resources.GetString(Resource.String.ApprovedByCaption)
                            });
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnSerialNo);
            // Sets the initial look from ShowSerialNo; a null Item counts as false, so the button
            // starts disabled until an Item with the flag arrives through the "Item" change
            // handler.
            DroidUtils.SetImageViewEnabled(this.ParentTabActivity, this.ViewModel.Item?.ShowSerialNo ?? false, button, Resource.Color.defaultText);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    // The disabled look alone does not block taps, so the same flag is checked
                    // again here; no item loaded counts as disabled.
                    if (!(this.ViewModel.Item?.ShowSerialNo ?? false))
                    {
                        return;
                    }

                    // A null or empty CatID ends the tap silently, before either serial-number
                    // path is chosen.
                    if (string.IsNullOrEmpty(this.ViewModel.Item.CatID))
                    {
                        return;
                    }

                    // Stock-in items get free text entry of the serial number; every other item
                    // picks from a loaded "SerialNoList", and that path is also skipped while
                    // busy.
                    if (this.ViewModel.Item.IsStockIn)
                    {
                        TextValuePickerPage.PickValue(
                            this.ParentTabActivity,
                            new ValuePickerParams(this.ViewModel.Item, "SerialNo")
                                {
                                   CaptionPart = Resources.GetString(Resource.String.SerialNoCaption)
                                });
                        return;
                    }

                    if (!this.ViewModel.MainViewModel.IsBusy)
                    {
                        this.ViewModel.MainViewModel.LoadSerialNoList(() =>
                        {
                            // ExtraInfo is the localized label followed by the defined part's
                            // name; with no DefinedPartItem the null name concatenates as empty,
                            // so only the label shows.
                            ListValuePickerPage.PickValue(
                                this.ParentTabActivity,
                                new ListValuePickerParams(this.ViewModel.Item, "SerialNoList")
                                {
                                    CaptionPart = Resources.GetString(Resource.String.SerialNoCaption),
                                    ExtraInfo = Resources.GetString(Resource.String.inInventoryOf) + this.ViewModel.Item.DefinedPartItem?.Name
                                });
                        });
                        return;
                    }
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnLocation);
            // Same enabled pattern as the serial-number button, driven by CanChangeLocation and
            // re-applied on each Item change.
            DroidUtils.SetImageViewEnabled(this.ParentTabActivity, this.ViewModel.Item?.CanChangeLocation ?? false, button, Resource.Color.defaultText);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    if (this.ViewModel.Item?.CanChangeLocation ?? false)
                    {
                        if (!this.ViewModel.MainViewModel.IsBusy)
                        {
                            // The source-location load passes false, and the new-location button
                            // below passes true; both open the picker only in the callback.
                            this.ViewModel.MainViewModel.LoadLocationList(
                                false,
                                () =>
                                {
                                    ListValuePickerPage.PickValue(
                                        this.ParentTabActivity,
                                        new ListValuePickerParams(this.ViewModel.Item, "Location")
                                            {
                                                CaptionPart = Resources.GetString(Resource.String.FromCaption),
                                                ExtraInfo = this.ViewModel.Item.LocationFilterText,
                                                UseNfc = true
                                            });
                                });
                        }
                    }
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnNewLocation);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    if (!this.ViewModel.MainViewModel.IsBusy)
                    {
                        this.ViewModel.MainViewModel.LoadLocationList(
                            true,
                            () =>
                            {
                                ListValuePickerPage.PickValue(
                                    this.ParentTabActivity,
                                    new ListValuePickerParams(this.ViewModel.Item, "NewLocation")
                                        {
                                           CaptionPart = Resources.GetString(Resource.String.ToCaption),
                                           UseNfc = true
                                        });
                            });
                    }
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnLocationAssembleApprovePersonal);
            button.Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                    {
                        return;
                    }
                    // Unlike the MainViewModel loaders, this path sets IsBusy itself before the
                    // barcode lookup, so the progress bar shows and other guarded buttons are held
                    // off until a callback clears it.
                    if (!this.ViewModel.MainViewModel.IsBusy)
                    {
                        this.ViewModel.MainViewModel.IsBusy = true;
                        // The person barcode is looked up for the new location's ID; the success
                        // callback gets the code and the failure callback gets a message string.
                        CoreUtils.LoadPersonBarCode(
                            this.ViewModel.Item.NewLocationItem.ID,
                            (code) =>
                            {
                                // The expected code is stored on Item before the NFC picker opens,
                                // so it is already set when the picker starts.
                                this.ViewModel.Item.ApprovePersonalLocationExpectedBarCode = code;
                                NfcValuePickerPage.PickValue(
                                    this.ParentTabActivity,
                                    new ValuePickerParams(this.ViewModel.Item, "ApprovePersonalLocation")
                                        {
                                            CaptionPart = Resources.GetString(Resource.String.ApprovedByCaption)
                                        });
                                // In the success path busy is cleared only after the picker has
                                // been opened; the failure path clears it first and then shows the
                                // message.
                                this.ViewModel.MainViewModel.IsBusy = false;
                            },
                            (s) =>
                            {
                                this.ViewModel.MainViewModel.IsBusy = false;
                                // The dialog's close action is empty; dismissing it leaves no
                                // further step.
                                DroidUtils.OpenDialog(this.ParentTabActivity, s, () => { });
                            });
                    }
                };

            button = this.view.FindViewById<ImageView>(Resource.Id.btnAttendance);
            button.Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                {
                    return;
                }
                // The setting is read on each tap, so a change takes effect without rebuilding the
                // view.
                if (Settings.AttendanceByQRCode)
                {
                    // The scanner's built-in overlay is used, with localized top and bottom texts
                    // set fresh for this scan.
                    this.scanner.UseCustomOverlay = false;
                    this.scanner.TopText = this.Resources.GetString(Resource.String.QRCode_Scanning);
                    this.scanner.BottomText = this.Resources.GetString(Resource.String.QRCode_helpText);
                    // The continuation can run off the UI thread, so the result is handed back
                    // through RunOnUiThread before Item is changed.
                    this.scanner.Scan(this.ParentTabActivity, MobileBarcodeScanningOptions.Default).ContinueWith(
                        (t) =>
                            {
                                this.ParentTabActivity.RunOnUiThread(
                                    () =>
                                        {
                                            // Only a scan that ran to completion writes its text;
                                            // a cancelled or faulted task, or a null result,
                                            // writes null, so backing out of the scanner clears
                                            // any earlier attendance value.
                                            this.ViewModel.Item.SetValue("Attendance", t.IsCompletedSuccessfully ? t.Result?.Text : null);
                                        });
                            });
                }
                else
                {
                    // Without QR mode, attendance is read through the NFC picker under the same
                    // "Attendance" member name.
                    NfcValuePickerPage.PickValue(
                        this.ParentTabActivity,
                        new ValuePickerParams(this.ViewModel.Item, "Attendance")
                            {
                                CaptionPart = Resources.GetString(Resource.String.ScanToAttendance)
                            });
                }
            };

            return this.view;
        }

        /// <summary>
        /// The view is made again each time the tab is shown, so the handler added with it goes with it.
        /// </summary>
        public override void OnDestroyView()
        {
            this.ParentTabActivity.ViewModel.PropertyChanged -= this.ViewModelPropertyChanged;
            base.OnDestroyView();
        }

        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Events arriving once the fragment is detached from its activity are ignored.
            if (this.ParentTabActivity == null)
            {
                return;
            }

            // The progress bar follows MainViewModel.IsBusy; when the layout has no progress bar,
            // FindViewById returns null and the change is skipped.
            if (e.PropertyName == "IsBusy")
            {
                var progressBar = this.view.FindViewById<ProgressBar>(Resource.Id.progressBar);
                if (progressBar != null)
                {
                    progressBar.Visibility = this.ViewModel.MainViewModel.IsBusy ? ViewStates.Visible : ViewStates.Gone;
                }
            }

            // A new Item can change both flags, so the two buttons get the same enable call that
            // OnCreateView made; a null Item disables both.
            if (e.PropertyName == "Item")
            {
                var button = this.view.FindViewById<ImageView>(Resource.Id.btnSerialNo);
                DroidUtils.SetImageViewEnabled(this.ParentTabActivity, this.ViewModel.Item?.ShowSerialNo ?? false, button, Resource.Color.defaultText);

                button = this.view.FindViewById<ImageView>(Resource.Id.btnLocation);
                DroidUtils.SetImageViewEnabled(this.ParentTabActivity, this.ViewModel.Item?.CanChangeLocation ?? false, button, Resource.Color.defaultText);
            }
        }
    }
}
