/*
 * Shows a task list that can be filtered by typed text, a scanned barcode or an NFC tag, and
 * starts maintenance after any required approval and attendance checks. The search box and the NFC
 * result line share one panel. Its state lives in the static visibleState and extraText, so it
 * survives the activity being recreated. OnViewModelSet sets the layout and wires the buttons, and
 * OnCreate restores the panel. ViewModelPropertyChanged keeps the buttons in step with loading,
 * busy and selection mode, and calls StartMaintenance again whenever approval or attendance
 * changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Lantano.Maintenance.Droid.ValuePickers;
using ZXing;
using ZXing.Mobile;
using FileData = Plugin.FilePicker.Abstractions.FileData;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
    public class StartTaskListView : BaseView<StartTaskListViewModel>
	{
		/// <summary>
		/// The three mutually exclusive states of the panel above the list: nothing, the search
		/// box, or the text line for an NFC-found item.
		/// </summary>
		enum VisibleState {
			Hidden,
			SearchVisible,
			ExtraTextVisible,
		}

		/// <summary>
		/// Static, so it outlives an instance; OnCreate reads it back only when the activity is
		/// recreated with a saved bundle, and resets it otherwise.
		/// </summary>
		static VisibleState visibleState = VisibleState.Hidden;

		/// <summary>
		/// Text last shown in the extra text line, kept so OnCreate can put it back after
		/// recreation.
		/// </summary>
		static string extraText = string.Empty;

        /// <summary>
        /// When set, the next OnReturning runs the base behaviour once and clears the flag; while
        /// false, returning here does nothing extra.
        /// </summary>
        internal static bool refreshNeeded = false;

        /// <summary>
        /// One scanner instance serves both the scan button and QR attendance.
        /// </summary>
        MobileBarcodeScanner scanner;

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            scanner = new MobileBarcodeScanner();
            Nfc.NfcStateChanged += NfcStateChanged;

            FindViewById<MySwipeRefreshLayout>(Resource.Id.contentRefreshLayout).OnRefresh += (sender, args) => {
                ViewModel.Refresh(false);
            };

			var et = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
			et.Threshold = 0;
			// Clearing the no-suggestions bit with AND NOT lets the keyboard offer its own
			// suggestions alongside the dropdown of saved searches.
			et.InputType = et.InputType & (~Android.Text.InputTypes.TextFlagNoSuggestions);
			
			et.KeyPress += SearchEdit_KeyPress;
			et.ItemClick += SearchEdit_ItemClick;

			// Only on recreation is an open panel restored: the extra line gets its saved text,
			// the search box gets the current filter, and showKeyboard false keeps keyboard and
			// dropdown closed.
			if (bundle != null && visibleState != VisibleState.Hidden) {
				if (visibleState == VisibleState.ExtraTextVisible)
					FindViewById<TextView>(Resource.Id.extraTextView).Text = extraText;
				else
					et.Text = ViewModel.FilterByText;
				SetSearchBoxVisible(visibleState, false);
			}
			else
				// A new screen starts with the box hidden, whatever an earlier one left here.
				visibleState = VisibleState.Hidden;
		}

		protected override void OnViewModelSet() {
            base.OnViewModelSet();

            // The layout is set here, so every view lookup in this method and in later handlers
            // depends on this running first.
            SetContentView(Resource.Layout.StartTaskListView);
            
			// The dialog is opened and not waited on; the one-millisecond delay only gives the
			// async delegate something to await.
			ViewModel.ShowMsg = async s => {
                DroidUtils.OpenDialog(this, s, () => { });

				await Task.Delay(1);
			};

			var scanButton = FindViewById<Button>(Resource.Id.scanButton);
			scanButton.SetTextColor(ThemeSelector.TextEnabledColor);
			scanButton.Click += (sender, args) => {
                scanner.UseCustomOverlay = false;
                scanner.TopText = Resources.GetString(Resource.String.scanhint);
                scanner.BottomText = Resources.GetString(Resource.String.scanhintbottom);
                // The scan completes off the UI thread, so the result is moved back with
                // RunOnUiThread; a faulted or cancelled scan passes null, which HandleScanResult
                // ignores.
                scanner.Scan(this, MobileBarcodeScanningOptions.Default).ContinueWith(t => RunOnUiThread(() => HandleScanResult(t.IsCompletedSuccessfully ? t.Result : null)));
            };

			var startMaintenanceButton = FindViewById<Button>(Resource.Id.startMaintenanceButton);
			startMaintenanceButton.SetTextColor(ThemeSelector.TextEnabledColor);
			startMaintenanceButton.Click += (sender, args) => {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                StartMaintenance();
			};

			var selectionButton = FindViewById<Button>(Resource.Id.selectionButton);
			selectionButton.SetTextColor(ThemeSelector.TextEnabledColor);
			selectionButton.Click += (sender, args) => {
				ViewModel.SwitchShowSelection();
			};

			var searchButton = FindViewById<Button>(Resource.Id.searchButton);
			searchButton.SetTextColor(ThemeSelector.TextEnabledColor);
			searchButton.Click += (sender, args) => {
				// The button cycles the panel: hidden opens the search box and keeps the filter;
				// the extra line is swapped for an empty search box; an open box closes. In the
				// last two cases the filter is cleared.
				if (visibleState == VisibleState.Hidden)
					SetSearchBoxVisible(VisibleState.SearchVisible);
				else {
					if (visibleState == VisibleState.ExtraTextVisible)
						SetSearchBoxVisible(VisibleState.SearchVisible);
					else
						SetSearchBoxVisible(VisibleState.Hidden);
					ViewModel.FilterByText = string.Empty;
				}
			};
			RefreshSuggestionData();

			FindViewById<ImageView>(Resource.Id.searchBoxButton).Click += (sender, args) => {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                DoSearch();
			};

			// Toggles the toolbar group: opened is true when it was not visible, and the icon
			// takes the highlight colour while the group is shown.
			FindViewById<ImageView>(Resource.Id.noneToolbarItemsImageView).Click += (sender, args) => {
				var tb = FindViewById<MvxLinearLayout>(Resource.Id.noneToolbarItemsLinearLayout);
				var opened = tb.Visibility != ViewStates.Visible;
				tb.Visibility = opened ? ViewStates.Visible : ViewStates.Gone;
				var resid = opened ? Resource.Color.action_btn_primary_highlight_color : Resource.Color.action_btn_primary_color;
				DroidUtils.SetImageViewEnabled(this, true, Resource.Id.noneToolbarItemsImageView, resid);
			};

			FindViewById<ImageView>(Resource.Id.noneOperationImageView).Click += (sender, args) => {
				var tb = FindViewById<MvxLinearLayout>(Resource.Id.noneOperationLinearLayout);
				var opened = tb.Visibility != ViewStates.Visible;
				tb.Visibility = opened ? ViewStates.Visible : ViewStates.Gone;
				var resid = opened ? Resource.Color.action_btn_primary_highlight_color : Resource.Color.action_btn_primary_color;
				DroidUtils.SetImageViewEnabled(this, true, Resource.Id.noneOperationImageView, resid);
			};
		}

		/// <summary>
		/// Keys other than Enter are marked unhandled so typing still reaches the box; for Enter,
		/// Handled is left as it was.
		/// </summary>
		private void SearchEdit_KeyPress(object sender, View.KeyEventArgs e) {
			if (e.KeyCode == Keycode.Enter) {
				// Enter searches once, on key down.
				if (e.Event.Action == KeyEventActions.Down)
					DoSearch();
				return;
			}
			e.Handled = false;
		}

		private void SearchEdit_ItemClick(object sender, AdapterView.ItemClickEventArgs e) {
			DoSearch();
		}

		/// <summary>
		/// Asks for suggestions with an empty prefix and replaces the adapter, so a term added by
		/// DoSearch shows up in the dropdown.
		/// </summary>
		private void RefreshSuggestionData() {
			var et = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
			var data = ViewModel.GetSuggestions(string.Empty);
			var adapter = new ArrayAdapter<string>(this, Resource.Layout.dropdown_layout, data.ToArray());
			et.Adapter = adapter;
		}

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.ViewModelPropertyChanged(sender, e);

            // The progress bar reacts only to IsLoading and IsBusy, but the button states below
            // are recomputed on every property change; each lookup is null-checked.
            if (e.PropertyName == "IsLoading" || e.PropertyName == "IsBusy") {
                var bar = FindViewById<ProgressBar>(Resource.Id.activityWaitingBar);
                if (bar != null)
                    bar.Visibility = ViewModel.IsLoading || ViewModel.IsBusy ? ViewStates.Visible : ViewStates.Invisible;
            }

            var searchButton = FindViewById<Button>(Resource.Id.searchButton);
            if (searchButton != null) {
                var enabled = !ViewModel.IsLoading && !ViewModel.IsBusy && !ViewModel.ShowSelection;
                DroidUtils.SetButtonEnabled(this, enabled, searchButton, Resource.Color.action_btn_color);
            }

            var scanButton = FindViewById<Button>(Resource.Id.scanButton);
            if (scanButton != null) {
                var enabled = !ViewModel.IsLoading && !ViewModel.IsBusy && !ViewModel.ShowSelection;
                DroidUtils.SetButtonEnabled(this, enabled, scanButton, Resource.Color.action_btn_primary_color);
            }

			var startMaintenanceButton = FindViewById<Button>(Resource.Id.startMaintenanceButton);
			if (startMaintenanceButton != null) {
				// Start stays usable in selection mode only when IsStartSelectionAllowed. For
				// example, ShowSelection true with IsStartSelectionAllowed false disables it even
				// when idle.
				var enabled = !ViewModel.IsLoading && !ViewModel.IsBusy && (!ViewModel.ShowSelection || ViewModel.IsStartSelectionAllowed);
				DroidUtils.SetButtonEnabled(this, enabled, startMaintenanceButton, Resource.Color.action_btn_primary_highlight_color);
			}

			// Calling StartMaintenance again moves the flow to its next check, or to the start
			// itself once both checks pass.
			if (e.PropertyName == "AttendConfirmed" || e.PropertyName == "ApprovedBy")
				StartMaintenance();
		}

		/// <summary>
		/// Runs one step per call: approval first, then attendance, then the start. Each early
		/// return waits for a picker or a scan; when ApprovedBy or AttendConfirmed then changes,
		/// ViewModelPropertyChanged calls this again.
		/// </summary>
		void StartMaintenance() {
			// Approval is needed only when there is at least one approving person and none is
			// chosen yet; an empty list skips it.
			if (ViewModel.ApprovingPersonList.Count > 0 && ViewModel.ApprovedBy == null) {
				NfcValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel, "Approval") { CaptionPart = Resources.GetString(Resource.String.approval) });
				return;
			}
			
			// Attendance applies only when AttendPlace is set. The setting picks a QR scan or the
			// NFC picker, and a failed scan sends null as the value.
			if (ViewModel.AttendPlace != null && !ViewModel.AttendConfirmed) {
				if (Settings.AttendanceByQRCode) {
                    scanner.UseCustomOverlay = false;
                    scanner.TopText = Resources.GetString(Resource.String.scanhint);
                    scanner.BottomText = Resources.GetString(Resource.String.scanhintbottom);
                    scanner.Scan(this, MobileBarcodeScanningOptions.Default).ContinueWith(t => RunOnUiThread(() => { ViewModel.SetValue("Attendance", t.IsCompletedSuccessfully ? t.Result?.Text : null); }));
				}
				else
					NfcValuePickerPage.PickValue(this, new ValuePickerParams(ViewModel, "Attendance") { CaptionPart = Resources.GetString(Resource.String.attendance) });
				return;
			}

			// On success a short toast is shown and the list reloads; on failure the message
			// appears in a dialog.
			ViewModel.StartMaintenance(
                () => {
					Toast.MakeText(this, Resources.GetString(Resource.String.workbegining), ToastLength.Short).Show();
					ViewModel.Refresh(false);
				},
				s => {
                    DroidUtils.OpenDialog(this, s, () => { });
                }
			);
		}

		/// <summary>
		/// Ignored while loading. Otherwise the box text, even when empty, becomes the filter and
		/// is passed to AddSuggestion, the dropdown is rebuilt, and the keyboard and dropdown
		/// close.
		/// </summary>
		void DoSearch() {
			if (ViewModel.IsLoading)
				return;
			
			var et = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
			var sValue = et.Text;
			ViewModel.FilterByText = sValue;
			ViewModel.AddSuggestion(sValue);
			RefreshSuggestionData();
			DroidUtils.HideKeyboard(this);
			et.DismissDropDown();
		}

		void SetNfcIcon() {
			var nfcIv = FindViewById<ImageView>(Resource.Id.nfcview);
			// SetIcon is told whether NFC is not Ready, and the icon is removed from the layout
			// when NFC is not supported.
			DroidUtils.SetIcon(this, nfcIv, Resource.Color.action_btn_primary_color, Nfc.State != NfcState.Ready);
			nfcIv.Visibility = Nfc.State == NfcState.NotSupported ? ViewStates.Gone : ViewStates.Visible;
		}
		void NfcStateChanged(object sender, EventArgs e) {
			SetNfcIcon();
		}
		
		/// <summary>
		/// Back first closes whichever panel is open and clears the filter; only the next press
		/// leaves the screen.
		/// </summary>
		public override void OnBackPressed() {
			if (visibleState != VisibleState.Hidden) {
				SetSearchBoxVisible(VisibleState.Hidden);
				ViewModel.FilterByText = string.Empty;
				return;
			}

			base.OnBackPressed();
		}

		protected override void OnResume() {
            base.OnResume();
            SetNfcIcon();
        }

        /// <summary>
        /// The flag is cleared before the base call, so one request causes one run.
        /// </summary>
        protected override void OnReturning() {
            if (refreshNeeded) {
                refreshNeeded = false;
                base.OnReturning();
            }
        }

		/// <summary>
		/// Stores the state first, then shows at most one of the search box and the extra line.
		/// Opening search focuses the box and, unless showKeyboard is false, opens the dropdown and
		/// keyboard. The other two states empty the box text but leave the filter to the caller.
		/// </summary>
		void SetSearchBoxVisible(VisibleState visible, bool showKeyboard = true) {
			visibleState = visible;
			var layout = FindViewById<TableLayout>(Resource.Id.searchBoxLayout);
			var et = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
			var tv = FindViewById<TextView>(Resource.Id.extraTextView);
			layout.Visibility = visible == VisibleState.SearchVisible ? ViewStates.Visible : ViewStates.Gone;
			tv.Visibility = visible == VisibleState.ExtraTextVisible ? ViewStates.Visible : ViewStates.Gone;
			if (visible == VisibleState.SearchVisible) {
				et.RequestFocus();
				if (showKeyboard) {
					et.ShowDropDown();
					DroidUtils.ShowKeyboard(this);
				}
			}
			else if (visible == VisibleState.Hidden || visible == VisibleState.ExtraTextVisible)
				et.Text = string.Empty;
		}

        /// <summary>
        /// Missing or empty results do nothing. The text goes through CoreUtils.CheckGuid into the
        /// search box, which opens without the keyboard, and DoSearch applies it as the filter.
        /// </summary>
        void HandleScanResult(ZXing.Result result)
        {
            if (result == null || string.IsNullOrEmpty(result.Text))
                return;

            var selectedID = result.Text;
            var et = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
            et.Text = CoreUtils.CheckGuid(selectedID);
            SetSearchBoxVisible(VisibleState.SearchVisible, false);
            DoSearch();
        }

        /// <summary>
        /// A read other than ReadSuccess only shows the not-found message. On success, the item
        /// path is looked up while the progress bar shows. The extra line then shows the path while
        /// the filter is set to the id. The dialog cannot be cancelled and closes only with OK.
        /// </summary>
        protected override void NfcHandleResult(NfcResult result) {
			var msg = Resources.GetString(Resource.String.taskisnotfound);

			var showMsg = new Action<string>((s) => {
				var dlg = new AlertDialog.Builder(this).Create();
				dlg.SetCancelable(false);
				dlg.SetMessage(s);
				dlg.SetButton(@"OK", delegate {
					dlg.Dismiss();
				});
				dlg.Show();
			});

			if (result != NfcResult.ReadSuccess) {
				showMsg(msg);
				return;
			}

			var id = Nfc.ReadedValue;

			var textView = FindViewById<TextView>(Resource.Id.extraTextView);
			var busyIndicator = FindViewById<ProgressBar>(Resource.Id.activityWaitingBar);
			busyIndicator.Visibility = ViewStates.Visible;

			// The async lambda is wrapped in an Action and invoked at once, so this method returns
			// before the lookup ends.
			new Action(async () => {
				string path = "";
				id = CoreUtils.CheckGuid(id);
				try {
					await CoreUtils.CheckAccessibility();
					path = await CoreUtils.GetItemPath(id);

					if (string.IsNullOrEmpty(path)) {
						showMsg(msg);
						return;
					}
				}
				catch (Exception ex) {
					showMsg(ex.Message);
					return;
				}
				finally {
					// Runs on every exit from the try, including the not-found and error returns,
					// so the bar is hidden again.
					busyIndicator.Visibility = ViewStates.Invisible;
				}

				extraText = Resources.GetString(Resource.String.extratitle_task) + path;
				textView.Text = extraText;
				// Switching to ExtraTextVisible empties the search box, so the filter is set
				// afterwards from the id rather than from the box.
				SetSearchBoxVisible(VisibleState.ExtraTextVisible);
				ViewModel.FilterByText = id;
				DroidUtils.HideKeyboard(this);
			})();
		}
	}
}
