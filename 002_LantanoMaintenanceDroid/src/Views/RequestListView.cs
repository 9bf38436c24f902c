/*
 * Request list screen with swipe refresh, an add button, a text search with stored suggestions,
 * barcode scanning and NFC lookup. A text search, a scanned barcode and an NFC read all end by
 * setting the view model's FilterByText. Scans first fill the search box and then call DoSearch.
 * An NFC read looks up the item's path and shows it in an extra text line instead of the search
 * box. visibleState and extraText are static, so they outlive one activity instance, and OnCreate
 * uses them to restore the search box or path line when the activity is re-created with a saved
 * bundle. SetSearchBoxVisible is the single place that switches between the three VisibleState
 * values.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using System;
using System.Collections.Generic;
using ZXing;
using ZXing.Mobile;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
	public class RequestListView : BaseView<RequestListViewModel>
	{
		/// <summary>
		/// Static, so it is shared by every instance of this activity and survives re-creation;
		/// OnCreate resets it to Hidden when there is no saved bundle.
		/// </summary>
		private static VisibleState visibleState = VisibleState.Hidden;
		/// <summary>
		/// Last path text shown after an NFC lookup, kept so it can be put back into the extra text
		/// view when the activity is re-created.
		/// </summary>
		private static string extraText = string.Empty;

		/// <summary>
		/// OnReturning refreshes only while this flag is set, and it clears the flag when it does.
		/// </summary>
		internal static bool refreshNeeded = false;

		private MobileBarcodeScanner scanner;

		protected override void OnCreate(Bundle bundle)
		{
			// The views looked up below must already exist once base.OnCreate returns; the layout
			// itself is set in OnViewModelSet.
			base.OnCreate(bundle);

			scanner = new MobileBarcodeScanner();

			// NFC state changes redraw the NFC icon; OnResume draws it too.
			Nfc.NfcStateChanged += NfcStateChanged;

			var mySwipeRefreshLayout = this.FindViewById<MySwipeRefreshLayout>(Resource.Id.swiperefresh);
			mySwipeRefreshLayout.OnRefresh += (sender, args) => 
                                              {
                                                  this.ViewModel.Refresh(false);
                                              };

			var scanButton = this.FindViewById<Button>(Resource.Id.RequestListScanButton);
			scanButton.SetTextColor(ThemeSelector.TextEnabledColor);
			scanButton.Click += (sender, args) =>
								{
									this.scanner.UseCustomOverlay = false;
									this.scanner.TopText = this.Resources.GetString(Resource.String.Scan_PleaseHoldYourPhoneAboveQRCode);
									this.scanner.BottomText = this.Resources.GetString(Resource.String.Scan_ThenWaitForScanToOccur);

									// The scan result arrives in a continuation, so handling is
									// posted back to the UI thread; a faulted or cancelled scan
									// passes null, which HandleScanResult ignores.
									this.scanner.Scan(this, MobileBarcodeScanningOptions.Default).ContinueWith(t =>
										{
											RunOnUiThread(() => HandleScanResult(t.IsCompletedSuccessfully ? t.Result : null));
										});
								};

			var searchEditText = this.FindViewById<AutoCompleteTextView>(Resource.Id.RequestListSearchEdit);
			searchEditText.Threshold = 0;

			// Remove the MultiLine flag of the EditText, because when we have
			// a TableLayout, the Done button not works on keyboard and also
			// the ImageView of Done button not catcheable from view.
			searchEditText.InputType = searchEditText.InputType & (~Android.Text.InputTypes.TextFlagMultiLine);

			searchEditText.KeyPress += SearchEdit_KeyPress;
			searchEditText.ItemClick += SearchEdit_ItemClick;

            // Set visible state if returned from another view
            if (bundle != null && visibleState != VisibleState.Hidden)
            {
                // Restores whichever line was shown before: the stored path text, or the search
                // text taken from the view model's current filter.
                if (visibleState == VisibleState.ExtraTextVisible)
                {
                    var extraTextView = FindViewById<TextView>(Resource.Id.RequestListExtraTextView);
                    extraTextView.Text = extraText;
                }
                else
                {
                    searchEditText.Text = ViewModel.FilterByText;
                }

                // false keeps the keyboard and dropdown closed during restoration.
                SetSearchBoxVisible(visibleState, false);
            }
            else
                // A new screen starts with the box hidden, whatever an earlier one left here.
                visibleState = VisibleState.Hidden;
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			this.SetContentView(Resource.Layout.RequestList);

			var addButton = this.FindViewById<Button>(Resource.Id.AddRequestButton);
			addButton.SetTextColor(ThemeSelector.TextEnabledColor);
			addButton.Click += (sender, args) =>
								{
									if (!Lantano.Maintenance.Droid.SingleClickHelper.Instance.IsSingleClick())
										return;
									
									this.ViewModel.ShowAddRequestView();
								};

			var searchButton = this.FindViewById<Button>(Resource.Id.RequestListSearchButton);
			searchButton.SetTextColor(ThemeSelector.TextEnabledColor);
			searchButton.Click += (sender, args) =>
								  {
                                         // The search button cycles the states: Hidden opens the
                                         // search box; from the path line it switches to the
                                         // search box; an open search box is hidden. In the last
                                         // two cases the filter is cleared.
                                         if (visibleState == VisibleState.Hidden)
                                         {
                                             SetSearchBoxVisible(VisibleState.SearchVisible);
                                         }
                                         else 
                                         {
                                             if (visibleState == VisibleState.ExtraTextVisible)
                                             {
                                                 SetSearchBoxVisible(VisibleState.SearchVisible);
                                             }
                                             else
                                             {
                                                 SetSearchBoxVisible(VisibleState.Hidden);
                                             }
    
                                             this.ViewModel.FilterByText = string.Empty;
                                         }
								   };
            
			// Suggestions are loaded once here and again after every search.
			this.RefreshSuggestionData();

			var doSearchImageView = this.FindViewById<ImageView>(Resource.Id.RequestListDoSearch);
			doSearchImageView.Click += (sender, args) =>
									   {
                                            if (!Lantano.Maintenance.Droid.SingleClickHelper.Instance.IsSingleClick())
                                                return;
                                            
                                            this.DoSearch();
									   };

			var expandFilterView = this.FindViewById<ImageView>(Resource.Id.expandFilterView);
            expandFilterView.Click += (sender, args) =>
                                         {
                                             var table = this.FindViewById<MvxLinearLayout>(Resource.Id.filterLinearLayout);
                                              // Each tap flips the filter panel between Visible
                                              // and Gone; the arrow points up while it is open.
                                              bool visible = table.Visibility != ViewStates.Visible;
                                              table.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
                                              int iconResId = visible ? Resource.Drawable.arrow_up : Resource.Drawable.arrow_down;
                                              DroidUtils.SetImageViewEnabled(this, true, Resource.Id.expandFilterView, iconResId);
                                         };

            var expandMoreView = this.FindViewById<ImageView>(Resource.Id.expandMoreView);
            expandMoreView.Click += (sender, args) =>
                                            {
                                                var table = this.FindViewById<MvxLinearLayout>(Resource.Id.MoreLinearLayout);
                                                // Same toggle as the filter panel, for the "more"
                                                // panel.
                                                bool visible = table.Visibility != ViewStates.Visible;
                                                table.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
                                                int iconResId = visible ? Resource.Drawable.arrow_up : Resource.Drawable.arrow_down;
                                                DroidUtils.SetImageViewEnabled(this, true, Resource.Id.expandMoreView, iconResId);
                                            };
		}

		protected override void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.ViewModelPropertyChanged(sender, e);

			// The indicator is shown while the view model is loading or busy and set to Invisible,
			// not Gone, otherwise.
			if (e.PropertyName == "IsLoading" || e.PropertyName == "IsBusy")
			{
				var busyIndicator = FindViewById<ProgressBar>(Resource.Id.BusyIndicator);
				if (busyIndicator != null)
				{
					busyIndicator.Visibility = (this.ViewModel.IsLoading || this.ViewModel.IsBusy) ? ViewStates.Visible : ViewStates.Invisible;
				}
			}
		}

		private void SearchEdit_KeyPress(object sender, View.KeyEventArgs e)
		{
			// Enter triggers one search on key down only, so its key up does not search again;
			// other keys are left unhandled so the text field still processes them.
			if (e.KeyCode == Keycode.Enter)
			{
				// Enter searches once, on key down.
				if (e.Event.Action == KeyEventActions.Down)
					this.DoSearch();
			}
			else
				e.Handled = false;
		}

		private void SearchEdit_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			this.DoSearch();
		}

		private void RefreshSuggestionData()
		{
			var searchEditText = this.FindViewById<AutoCompleteTextView>(Resource.Id.RequestListSearchEdit);
			// Suggestions are fetched with an empty prefix and the adapter is rebuilt from an
			// array copy of the returned list.
			List<string> suggestions = this.ViewModel.GetSuggestions(string.Empty);

			ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Resource.Layout.SuggestionItem, suggestions.ToArray());
			searchEditText.Adapter = adapter;
		}

		private void DoSearch()
		{
            // Searches are ignored while the view model is loading.
            if (this.ViewModel.IsLoading)
                return;

			var searchEditText = this.FindViewById<AutoCompleteTextView>(Resource.Id.RequestListSearchEdit);
			string searchText = searchEditText.Text;

            // The filter is set first, then the text is stored as a suggestion and the adapter is
            // rebuilt, so the new entry is offered at once.
            this.ViewModel.FilterByText = searchText;
			this.ViewModel.AddSuggestion(searchText);

			this.RefreshSuggestionData();

			DroidUtils.HideKeyboard(this);

            searchEditText.DismissDropDown();
		}

		private void SetNfcIcon()
		{
			var nfcIcon = this.FindViewById<ImageView>(Resource.Id.NfcIconView);

			// The icon state follows whether NFC is other than Ready, and the icon is removed
			// entirely when the device has no NFC adapter.
			DroidUtils.SetIcon(this, nfcIcon, Resource.Drawable.nfc_logo, Nfc.State != NfcState.Ready);
			nfcIcon.Visibility = Nfc.State == NfcState.NoAdapter ? ViewStates.Gone : ViewStates.Visible;
		}

		private void NfcStateChanged(object sender, System.EventArgs e)
		{
			SetNfcIcon();
		}

		public override void OnBackPressed()
		{
			// Back closes an open search box or path line and clears the filter instead of leaving
			// the screen.
			if (visibleState != VisibleState.Hidden)
			{
				SetSearchBoxVisible(VisibleState.Hidden);

                this.ViewModel.FilterByText = string.Empty;

				return;
			}
			
			base.OnBackPressed();
		}

		protected override void OnResume()
		{
			base.OnResume();

			SetNfcIcon();
		}

		protected override void OnReturning()
		{
			// The flag is cleared before the base call, so one setting of refreshNeeded causes one
			// base return handling.
			if (refreshNeeded)
			{
				refreshNeeded = false;
				
				base.OnReturning();
			}
		}

		/// <summary>
		/// Define search box visibility
		/// </summary>
		/// <param name="visible">Visible state to set</param>
		private void SetSearchBoxVisible(VisibleState visible, bool showKeyboard = true)
		{
            // Stored before any view is touched, so the static state matches what is shown even if
            // re-creation follows.
            visibleState = visible;

            var searchTableRow = this.FindViewById<TableLayout>(Resource.Id.SearchRow);
            var searchEditText = this.FindViewById<AutoCompleteTextView>(Resource.Id.RequestListSearchEdit);
            var extraTextView = this.FindViewById<TextView>(Resource.Id.RequestListExtraTextView);

            // At most one of the search row and the path line is visible; Hidden removes both.
            searchTableRow.Visibility = visible == VisibleState.SearchVisible ? ViewStates.Visible : ViewStates.Gone;
            extraTextView.Visibility = visible == VisibleState.ExtraTextVisible ? ViewStates.Visible : ViewStates.Gone;

            if (visible == VisibleState.SearchVisible)
			{
				searchEditText.RequestFocus();

                // The scan path and state restoration pass false, so only a user-opened search box
                // shows the dropdown and keyboard.
                if (showKeyboard)
                {
					searchEditText.ShowDropDown();

					DroidUtils.ShowKeyboard(this);
                }
			}
            else if (visible == VisibleState.Hidden || visible == VisibleState.ExtraTextVisible)
			{
				// Leaving search mode empties the box, so text typed there is not kept.
				searchEditText.Text = string.Empty;
			}
		}

		private void HandleScanResult(Result result)
		{
			// A missing or empty scan result changes nothing.
			if (result == null || string.IsNullOrEmpty(result.Text))
				return;

			string barcodeText = result.Text;
			var search = this.FindViewById<EditText>(Resource.Id.RequestListSearchEdit);
			// The scanned text goes through CoreUtils.CheckGuid before it becomes the search text.
			search.Text = CoreUtils.CheckGuid(barcodeText);

			// No keyboard is shown because the search runs immediately.
			this.SetSearchBoxVisible(VisibleState.SearchVisible, false);
			this.DoSearch();
		}

		/// <summary>
		/// NFC result handler
		/// </summary>
		protected override void NfcHandleResult(NfcResult result)
		{
			// The not-found text is shared by a failed read and a lookup that finds no path.
			string msg = this.Resources.GetString(Resource.String.RequestList_ItemNotFound);

            // Show message helper
            Action<string> showMsg = (s) =>
            {
                AlertDialog ad = new AlertDialog.Builder(this).Create();

                ad.SetCancelable(false);
                ad.SetMessage(s);

                ad.SetButton("OK", (object sender, DialogClickEventArgs args) =>
                {
                    ad.Dismiss();
                });

                ad.Show();
            };

			// Any result other than ReadSuccess only shows the not-found message.
			if (result != NfcResult.ReadSuccess)
			{
                showMsg(msg);
                return;
			}

			string id = Nfc.ReadedValue;

			var textView = this.FindViewById<TextView>(Resource.Id.RequestListExtraTextView);
			var busyIndicator = this.FindViewById<ProgressBar>(Resource.Id.BusyIndicator);

			busyIndicator.Visibility = ViewStates.Visible;

            // Create local procedure for item path determining
            Action OpenRelevantTask = async () =>
            {
                string path = "";
                id = CoreUtils.CheckGuid(id);

                try
                {
                    await CoreUtils.CheckAccessibility();

                    path = await CoreUtils.GetItemPath(id);

                    // If path not found - show message
                    if (string.IsNullOrEmpty(path))
                    {
                        showMsg(msg);
                        return;
                    }
                }
                catch (Exception e)
                {
                    showMsg(e.Message);
                    return;
                }
                finally
                {					
					// The indicator is hidden whether the lookup succeeds, finds no path or
					// throws.
					busyIndicator.Visibility = ViewStates.Invisible;	
				}

                // Saved in the static field as well, so a re-created activity can show the same
                // path line.
                extraText = this.Resources.GetString(Resource.String.RequestList_Path) + path;
                textView.Text = extraText;
                
                SetSearchBoxVisible(VisibleState.ExtraTextVisible);
				// The list is filtered by the id returned from CheckGuid.
				this.ViewModel.FilterByText = id;

                DroidUtils.HideKeyboard(this);
            };

			OpenRelevantTask();
		}

        /// <summary>
        /// The three mutually exclusive states of the search area: nothing shown, search box shown,
        /// or NFC path line shown.
        /// </summary>
        private enum VisibleState
        {
            Hidden,
            SearchVisible,
            ExtraTextVisible
        }
	}
}
