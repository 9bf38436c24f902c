/*
 * Shows a list whose filter can come from typed text, a scanned barcode or an NFC location tag,
 * following the same pattern as StartTaskListView. The panel above the list is held in the static
 * visibleState and extraText, so it survives recreation. Each search path writes
 * ViewModel.FilterByText, and the search and scan buttons follow only the loading and busy flags.
 * An NFC read resolves the tag to a location, shows its name and filters by its id.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using ZXing;
using ZXing.Mobile;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
    public class StockListView : BaseView<StockListViewModel>
	{
        /// <summary>
        /// Mutually exclusive states of the panel above the list: nothing, the search box, or the
        /// location line.
        /// </summary>
        enum VisibleState {
			Hidden,
			SearchVisible,
			ExtraTextVisible,
		}

		/// <summary>
		/// Static, so it outlives the instance; OnCreate restores it only on recreation and resets
		/// it otherwise.
		/// </summary>
		static VisibleState visibleState = VisibleState.Hidden;

		static string extraText = string.Empty;
        /// <summary>
        /// When set, the next OnReturning runs the base behaviour once and clears the flag.
        /// </summary>
        internal static bool refreshNeeded = false;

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
			// AND NOT with the no-suggestions bit lets the keyboard show its own suggestions.
			et.InputType = et.InputType & (~Android.Text.InputTypes.TextFlagNoSuggestions);

			et.KeyPress += SearchEdit_KeyPress;
			et.ItemClick += SearchEdit_ItemClick;
			
			// With a saved bundle the open panel comes back with its saved text or the current
			// filter, without keyboard or dropdown.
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

            // Sets the layout; the lookups here and in later handlers need it to exist.
            SetContentView(Resource.Layout.StockListView);
			
			var scanButton = FindViewById<Button>(Resource.Id.scanButton);
			scanButton.SetTextColor(ThemeSelector.TextEnabledColor);
			scanButton.Click += (sender, args) => {
                scanner.UseCustomOverlay = false;
                scanner.TopText = Resources.GetString(Resource.String.scanhint);
                scanner.BottomText = Resources.GetString(Resource.String.scanhintbottom);
                // The result is moved back to the UI thread; a failed or cancelled scan gives null
                // and is ignored.
                scanner.Scan(this, MobileBarcodeScanningOptions.Default).ContinueWith(t => RunOnUiThread(() => HandleScanResult(t.IsCompletedSuccessfully ? t.Result : null)));
            };

			var searchButton = FindViewById<Button>(Resource.Id.searchButton);
			searchButton.SetTextColor(ThemeSelector.TextEnabledColor);
			// Cycles the panel: hidden opens search and keeps the filter; the location line
			// becomes an empty search box, and an open box closes, both clearing the filter.
			searchButton.Click += (sender, args) => {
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
		}

		/// <summary>
		/// Keys other than Enter are marked unhandled so typing reaches the box.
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
		/// Replaces the dropdown adapter with suggestions for an empty prefix, so terms added by
		/// DoSearch appear.
		/// </summary>
		private void RefreshSuggestionData() {
			var et = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
			var data = ViewModel.GetSuggestions(string.Empty);
			var adapter = new ArrayAdapter<string>(this, Resource.Layout.dropdown_layout, data.ToArray());
			et.Adapter = adapter;
		}

		/// <summary>
		/// The bar tracks only IsLoading and IsBusy; search and scan are re-evaluated on any
		/// property change and are enabled once neither flag is set.
		/// </summary>
		protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
			base.ViewModelPropertyChanged(sender, e);

			if (e.PropertyName == "IsLoading" || e.PropertyName == "IsBusy") {
				var bar = FindViewById<ProgressBar>(Resource.Id.activityWaitingBar);
				if (bar != null)
					bar.Visibility = ViewModel.IsLoading || ViewModel.IsBusy ? ViewStates.Visible : ViewStates.Invisible;
			}

			var searchButton = FindViewById<Button>(Resource.Id.searchButton);
			if (searchButton != null) {
				var enabled = !ViewModel.IsLoading && !ViewModel.IsBusy;
				DroidUtils.SetButtonEnabled(this, enabled, searchButton, Resource.Color.action_btn_color);
			}

			var scanButton = FindViewById<Button>(Resource.Id.scanButton);
			if (scanButton != null) {
				var enabled = !ViewModel.IsLoading && !ViewModel.IsBusy;
				DroidUtils.SetButtonEnabled(this, enabled, scanButton, Resource.Color.action_btn_primary_color);
			}
		}

		/// <summary>
		/// Does nothing while loading; otherwise the box text, empty included, becomes the filter
		/// and a suggestion, and keyboard and dropdown close.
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

		/// <summary>
		/// SetIcon is told whether NFC is not Ready; the icon is removed when NFC is unsupported.
		/// </summary>
		void SetNfcIcon() {
			var nfcIv = FindViewById<ImageView>(Resource.Id.nfcview);
			DroidUtils.SetIcon(this, nfcIv, Resource.Color.action_btn_primary_color, Nfc.State != NfcState.Ready);
			nfcIv.Visibility = Nfc.State == NfcState.NotSupported ? ViewStates.Gone : ViewStates.Visible;
		}
		void NfcStateChanged(object sender, EventArgs e) {
			SetNfcIcon();
		}

		/// <summary>
		/// The first back press closes the open panel and clears the filter; the next one leaves.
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
        /// Cleared before the base call, so one request triggers one run.
        /// </summary>
        protected override void OnReturning() {
            if (refreshNeeded) {
                refreshNeeded = false;
                base.OnReturning();
            }
        }

		/// <summary>
		/// Shows at most one of the search box and the location line; Hidden and ExtraTextVisible
		/// empty the box text but not the filter.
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
		/// Non-empty scan text passes through CoreUtils.CheckGuid into an opened search box,
		/// without the keyboard, and is searched at once.
		/// </summary>
		void HandleScanResult(ZXing.Result result) {
			if (result == null || string.IsNullOrEmpty(result.Text))
				return;

			var selectedID = result.Text;
			var et = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
			et.Text = CoreUtils.CheckGuid(selectedID);
			SetSearchBoxVisible(VisibleState.SearchVisible, false);
			DoSearch();
        }

        /// <summary>
        /// A failed read shows the location-not-found message. A successful one looks up the
        /// location by id while the bar shows; a null result or an exception shows a dialog that
        /// closes only with OK.
        /// </summary>
        protected override void NfcHandleResult(NfcResult result) {
            var msg = Resources.GetString(Resource.String.locationnotfound);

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

			// Invoked at once as an Action, so the method returns before the lookup completes.
			new Action(async () => {
				id = CoreUtils.CheckGuid(id);
				LocationItem li;
				try {
					await CoreUtils.CheckAccessibility();
					li = await CoreUtils.GetLocationByID(id);
					if (li == null) {
						showMsg(msg);
						return;
					}
				}
				catch (Exception ex) {
					showMsg(ex.Message);
					return;
				}
				finally {
					// Hides the bar on every exit, including the early returns.
					busyIndicator.Visibility = ViewStates.Invisible;
				}

				// The name is shown while the filter uses the id. The text is kept in the static
				// field for recreation, and the filter is set after SetSearchBoxVisible, which
				// empties the box.
				extraText = Resources.GetString(Resource.String.extratitle_location) + li.Name;
				textView.Text = extraText;
				SetSearchBoxVisible(VisibleState.ExtraTextVisible);
				ViewModel.FilterByText = id;
				DroidUtils.HideKeyboard(this);
			})();
		}
	}
}
