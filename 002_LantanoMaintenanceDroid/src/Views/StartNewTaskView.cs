/*
 * Collects the inputs for starting a maintenance task and sends them with the start button. Each
 * editor icon opens a value picker on a view model property named by string. Some pickers first
 * load their choices through the view model, and the picker opens in that load's callback. After
 * every view model notification, the start button is enabled only when the model is ready and
 * neither busy nor loading, and the count editor only once a defined part is chosen. A successful
 * start sets StartTaskListView.refreshNeeded and shows a toast.
 */
using System;
using System.ComponentModel;
using System.Text;
using Android.Widget;
using Android.OS;
using Android.App;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Binding.BindingContext;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;
using ZXing.Mobile;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity()]
    public class StartNewTaskView : BaseView<StartNewTaskViewModel>
    {
        private MobileBarcodeScanner scanner;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // One scanner per activity, used only for attendance by QR code.
            scanner = new MobileBarcodeScanner();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            SetContentView(Resource.Layout.StartNewTask);
            DroidUtils.SetButtonEnabled(this, ViewModel.IsReady, Resource.Id.startTaskButton, Resource.Drawable.button_history_rounded_border); // Because initial value of property (in VM) wont't change.

            FindViewById<ImageView>(Resource.Id.selectTask).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                TaskValuePickerPage.PickValue(this,  new TaskValuePickerParams(ViewModel, "Task"));
            };

            FindViewById<ImageView>(Resource.Id.selectHolderNo).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                NfcValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel, "Approval")
                {
                    CaptionPart = Resources.GetString(Resource.String.deviceID)
                });
            };

            FindViewById<ImageView>(Resource.Id.imageView6).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // The list picker edits the "VariantList" property of the view model.
                ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel, "VariantList")
                {
                    CaptionPart = Resources.GetString(Resource.String.task_alt_part)
                });
            };

            var itemPartButton = FindViewById<ImageView>(Resource.Id.selectItemPartCategory);
            itemPartButton.Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // The category picker gets no caption, unlike the other pickers here.
                CatValuePickerPage.PickValue(this, new CatValuePickerParams(ViewModel, "DefinedPart")
                );
            };

            FindViewById<ImageView>(Resource.Id.editSerialNo).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // A stock-in task takes a free-text serial number. Otherwise the serial number is
                // chosen from a list loaded for the current part.
                if (ViewModel.IsStockIn)
                {
                    TextValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel, "SerialNo")
                    {
                        CaptionPart = Resources.GetString(Resource.String.serial_number)
                    });
                }
                else
                {
                    // A tap while the view model is busy is ignored, so a load already running is
                    // not started twice.
                    if (!ViewModel.IsBusy)
                        ViewModel.LoadSerialNoList(() =>
                        {
                            ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel, "SerialNoList")
                            {
                                CaptionPart = Resources.GetString(Resource.String.serial_number),
                                ExtraInfo = Resources.GetString(Resource.String.component) + ViewModel.DefinedPart?.Name
                            });
                        });
                }
            };

            FindViewById<ImageView>(Resource.Id.selectZone).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                if (!ViewModel.IsBusy)
                    ViewModel.LoadLocationList(false, () =>
                    {
                        ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel, "Location")
                        {
                            CaptionPart = Resources.GetString(Resource.String.zone),
                            ExtraInfo = ViewModel.LocationFilterText,
                            UseNfc = true,
                        });
                    });
            };
            FindViewById<ImageView>(Resource.Id.selectTargetZone).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                if (!ViewModel.IsBusy)
                    ViewModel.LoadLocationList(true, () =>
                    {
                        ListValuePickerPage.PickValue(this, new ListValuePickerParams(ViewModel, "NewLocation")
                        {
                            CaptionPart = Resources.GetString(Resource.String.new_zone),
                            UseNfc = true,
                        });
                    });
            };

            FindViewById<ImageView>(Resource.Id.editCount).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // Without a defined part the tap does nothing; the icon is also shown disabled by
                // ViewModelPropertyChanged.
                if (ViewModel.DefinedPartFilled)
                {
                    TextValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel, "CatQty")
                    {
                        CaptionPart = Resources.GetString(Resource.String.count)
                    });
                }
            };

            var noteImageView = FindViewById<ImageView>(Resource.Id.editNote);

            noteImageView.Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                TextValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel, "Note")
                {
                    CaptionPart = Resources.GetString(Resource.String.note)
                });
            };

            FindViewById<Button>(Resource.Id.startTaskButton).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // The first callback runs on success and flags the start list for refresh. The
                // second receives a message that is shown in a dialog.
                ViewModel.StartMaintenanceByTask(() =>
                {
                    StartTaskListView.refreshNeeded = true;
                    Toast.MakeText(this, Resources.GetString(Resource.String.task_started), ToastLength.Short).Show();
                }, (message) =>
                {
                    DroidUtils.OpenDialog(this, message, () => {});
                });
            };

            FindViewById<ImageView>(Resource.Id.editAttendance).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // The setting picks the input method: a QR scan writes the scanned text straight
                // into "Attendance", otherwise an NFC picker is opened.
                if (Settings.AttendanceByQRCode)
                {
                    scanner.UseCustomOverlay = false;
                    scanner.TopText = Resources.GetString(Resource.String.scanning_page_message);
                    scanner.BottomText = Resources.GetString(Resource.String.device_outdated_message);
                    scanner.Scan(this, MobileBarcodeScanningOptions.Default).ContinueWith(t =>
                    {
                        // A failed or cancelled scan, or a missing result, passes null to SetValue
                        // for "Attendance".
                        RunOnUiThread(() => ViewModel.SetValue("Attendance", t.IsCompletedSuccessfully ? t.Result?.Text : null));
                    });
                }
                else
                {
                    NfcValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel, "Attendance")
                    {
                        CaptionPart = Resources.GetString(Resource.String.employee)
                    });
                }
            };
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);

            // The null checks cover notifications that arrive before the layout is set. Both
            // states are recomputed on every property, whichever one changed.
            var startTaskButton = FindViewById<Button>(Resource.Id.startTaskButton);
            if (startTaskButton != null)
            {
                // For example, IsReady true while IsLoading is true keeps the button disabled
                // until loading ends and a later notification arrives.
                var toTurnOn = !ViewModel.IsBusy && !ViewModel.IsLoading && ViewModel.IsReady;
                DroidUtils.SetButtonEnabled(this, toTurnOn, startTaskButton, Resource.Drawable.button_history_rounded_border);
            }

            var countImageView = FindViewById<ImageView>(Resource.Id.editCount);
            if (countImageView != null)
            {
                var toTurnOn = ViewModel.DefinedPartFilled;
                DroidUtils.SetImageViewEnabled(this, toTurnOn, countImageView, Resource.Drawable.button);
            }
        }
    }
}
