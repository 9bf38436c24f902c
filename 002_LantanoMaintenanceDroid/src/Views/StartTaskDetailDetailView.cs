/*
 * A tab fragment showing one task before it is started. Its start button either opens the NFC
 * approval picker, or starts maintenance through the parent's MainViewModel. When approval was
 * requested, OnResume continues the start after the picker returns with an approval. The fragment
 * listens to the parent activity's view model between OnCreateView and OnDestroyView to keep the
 * start button's enabled state current. Attendance comes from a ZXing QR scan or the NFC picker,
 * depending on Settings.AttendanceByQRCode. A successful start flags StartTaskListView for refresh
 * and closes the hosting activity.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using System.ComponentModel;
using ZXing.Mobile;

namespace Lantano.Maintenance.Droid.Views
{
    [Register("lantano.maintenance.droid.views.StartTaskDetailDetailView")]
    public class StartTaskDetailDetailView : BaseTabFragment
    {
        private View view;
        /// <summary>
        /// This is true only when the start button opened the approval picker, so OnResume knows to
        /// go on starting. It is reset on every resume.
        /// </summary>
        private bool isApproving = false;

        public new StartTaskDetailDetailViewModel ViewModel => (StartTaskDetailDetailViewModel)base.ViewModel;

        /// <summary>
        /// The scanner is created once in OnCreate and reused for each attendance scan.
        /// </summary>
        private MobileBarcodeScanner scanner;

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            scanner = new MobileBarcodeScanner();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A handler is added each time the view is created, matching the removal in
            // OnDestroyView.
            ParentTabActivity.ViewModel.PropertyChanged += ViewModelPropertyChanged;

            base.OnCreateView(inflater , container , savedInstanceState);

            view = this.BindingInflate(Resource.Layout.start_task_detail_detail_view , null);

            //设置开工按钮状态
            Button startMaintenanceButton = view.FindViewById<Button>(Resource.Id.startMaintenanceButton);
            startMaintenanceButton.Click += (sender , args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                //审批
                if (ViewModel.Item.ApproveNeeded && !ViewModel.Item.Approved)
                {
                    isApproving = true;

                    ValuePickers.NfcValuePickerPage.PickValue(ParentTabActivity, new ValuePickerParams(ViewModel.Item, "Approval") { CaptionPart = Resources.GetString(Resource.String.approval) });

                    return;
                }

                //开工
                DoStartMaintenance();
            };

            // This first state ignores Item.IsReady. SetStartButton, called before the view is
            // returned, applies the full rule including IsReady.
            bool isStartEnabled = ViewModel.MainViewModel != null && !ViewModel.MainViewModel.IsBusy && !ViewModel.MainViewModel.IsLoading;
            DroidUtils.SetButtonEnabled(ParentTabActivity , isStartEnabled , startMaintenanceButton , Resource.Drawable.button_back_orange);

            //签核人
            ImageView approvalButton = view.FindViewById<ImageView>(Resource.Id.approvalPickerButton);
            approvalButton.Click += (sender , args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                // Choosing an approver here leaves isApproving false, so OnResume does not start
                // maintenance afterwards.
                ValuePickers.NfcValuePickerPage.PickValue(ParentTabActivity, new ValuePickerParams(ViewModel.Item, "Approval") { CaptionPart = Resources.GetString(Resource.String.approval) });
            };

            //状态
            ImageView statusPickerButton = view.FindViewById<ImageView>(Resource.Id.statusPickerButton);
            statusPickerButton.Click += (sender , args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                ValuePickers.ListValuePickerPage.PickValue(ParentTabActivity, new ListValuePickerParams(ViewModel.Item, "VariantList") { CaptionPart = Resources.GetString(Resource.String.status) });
            };

            //考勤编号
            ImageView attendancePickerButton = view.FindViewById<ImageView>(Resource.Id.attendancePickerButton);
            attendancePickerButton.Click += (sender , args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                if (Settings.AttendanceByQRCode)
                {
                    //不使用自定义的视图
                    scanner.UseCustomOverlay = false;

                    //The default toolbar text is "Scan Barcode".
                    scanner.TopText = Resources.GetString(Resource.String.qrcodeTextForAttendance);

                    //The default text next to the progress bar is "Scanning". 
                    scanner.BottomText = Resources.GetString(Resource.String.qrcodeTextScanningForAttendance);

                    // The continuation may run off the UI thread, so the value is set through
                    // RunOnUiThread.
                    scanner.Scan(ParentTabActivity , MobileBarcodeScanningOptions.Default).ContinueWith(t =>
                    {
                        //Code to handle the result
                        ParentTabActivity.RunOnUiThread(() =>
                        {
                            // A cancelled or failed scan, or an empty result, stores null as
                            // Attendance.
                            ViewModel.Item.SetValue("Attendance" , t.IsCompletedSuccessfully ? t.Result?.Text : null);
                        });
                    });
                }
                else
                    ValuePickers.NfcValuePickerPage.PickValue(ParentTabActivity, new ValuePickerParams(ViewModel.Item, "Attendance") { CaptionPart = Resources.GetString(Resource.String.attendance) });
            };

            SetStartButton();

            return view;
        }

        /// <summary>
        /// The view is made again each time the tab is shown, so the handler added with it goes with it.
        /// </summary>
        public override void OnDestroyView()
        {
            ParentTabActivity.ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            base.OnDestroyView();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Maintenance starts only when this resume follows the start button's picker and the
            // item is now approved. The flag is cleared either way, so later resumes never retry.
            if (isApproving && ViewModel.Item.ApproveNeeded && ViewModel.Item.Approved)
            {
                DoStartMaintenance();
            }
            isApproving = false;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Change events from the parent view model are ignored once the fragment has no parent
            // activity.
            if (ParentTabActivity == null)
                return;
            SetStartButton();
        }

        private void SetStartButton()
        {
            Button startMaintenanceButton = view.FindViewById<Button>(Resource.Id.startMaintenanceButton);
            if (startMaintenanceButton != null)
            {
                if (ViewModel?.MainViewModel != null)
                {
                    bool isStartEnabled = !ViewModel.MainViewModel.IsBusy
                        && !ViewModel.MainViewModel.IsLoading && ViewModel.Item.IsReady;
                    DroidUtils.SetButtonEnabled(ParentTabActivity , isStartEnabled , startMaintenanceButton , Resource.Drawable.button_back_orange);
                }
            }
        }

        /// <summary>
        /// The button is disabled while starting. On success the start list is flagged for refresh,
        /// a toast is shown, and the host activity closes. On error, closing the message dialog
        /// re-enables the button unconditionally, without rechecking IsReady or busy state.
        /// </summary>
        private void DoStartMaintenance()
        {
            Button startButton = view.FindViewById<Button>(Resource.Id.startMaintenanceButton);
            DroidUtils.SetButtonEnabled(ParentTabActivity , false , startButton , Resource.Drawable.button_back_orange);

            ViewModel.MainViewModel.StartMaintenance(() =>
            {
                StartTaskListView.refreshNeeded = true;
                Toast.MakeText(ParentTabActivity , Resources.GetString(Resource.String.messageStartMaintenanceSuccess) , ToastLength.Short).Show();
                ParentTabActivity.Finish();
            },
            s =>
            {
                DroidUtils.OpenDialog(ParentTabActivity , s , () =>
                {
                    DroidUtils.SetButtonEnabled(ParentTabActivity , true , startButton , Resource.Drawable.button_back_orange);
                });
            });
        }
    }
}
