/*
 * Lists history items and lets the user filter them by typed text, a scanned barcode or an NFC
 * tag. The filter always ends up in ViewModel.FilterByText. The header area has three states,
 * tracked in a static field: hidden, an editable search box, or a read-only line naming the path
 * an NFC tag was resolved to. The state and that line are static, so OnCreate can restore them
 * when Android recreates the activity. SetSearchBoxVisible is the one place that changes the state
 * and the matching views. Loading progress and the "other" list are driven by view model
 * notifications.
 */
using System;
using System.ComponentModel;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Content;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Binding.BindingContext;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;
using ZXing.Mobile;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
    public class HistoryListView : BaseView<HistoryListViewModel>
    {
        /// <summary>
        /// Only one of the search box and the extra text line is shown at a time; Hidden shows
        /// neither.
        /// </summary>
        enum VisibleState
        {
            Hidden,
            SearchVisible,
            ExtraTextVisible,
        }

        /// <summary>
        /// Static, so the value outlives an activity instance that Android destroys and recreates.
        /// </summary>
        private static VisibleState visibleState = VisibleState.Hidden;
        /// <summary>
        /// Holds the full caption built from an NFC lookup, so a recreated activity can put it
        /// back.
        /// </summary>
        private static string extraText = String.Empty;

        private MobileBarcodeScanner scanner;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // FindViewById is used only after base.OnCreate, because the lookups need the content
            // view that OnViewModelSet sets.
            scanner = new MobileBarcodeScanner();

            // Keeps the NFC icon in step with NFC state changes. OnResume refreshes the icon as
            // well.
            Nfc.NfcStateChanged += NfcStateChanged;

            // Refresh
            var swiper = FindViewById<MySwipeRefreshLayout>(Resource.Id.swiper);
            swiper.OnRefresh += (sender, args) =>
            {
                ViewModel.Refresh(false);
            };

            var historyScanButton = FindViewById<Button>(Resource.Id.historyScanButton);
            historyScanButton.SetTextColor(ThemeSelector.TextEnabledColor);
            // Scan button click
            historyScanButton.Click += (sender, args) =>
            {
                scanner.UseCustomOverlay = false;
                scanner.TopText = Resources.GetString(Resource.String.scanning_page_message);
                scanner.BottomText = Resources.GetString(Resource.String.device_outdated_message);
                // ContinueWith can run off the UI thread, hence RunOnUiThread. A faulted or
                // cancelled scan passes null, which HandleScanResult ignores.
                scanner.Scan(this, MobileBarcodeScanningOptions.Default).ContinueWith(t =>
                {
                    RunOnUiThread(() => HandleScanResult(t.IsCompletedSuccessfully ? t.Result : null));
                });
            };

            // SearchZoneInEdit
            var searchEdit = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
            searchEdit.Threshold = 0;
            // Clears only the multi-line flag and keeps the other input flags, so Enter reaches
            // SearchEdit_KeyPress as a key.
            searchEdit.InputType = searchEdit.InputType & ~InputTypes.TextFlagMultiLine;
            searchEdit.KeyPress += SearchEdit_KeyPress;
            searchEdit.ItemClick += SearchEdit_ItemClick;

            // Recreate search box after Android unexpectedly destroyed this activity
            if (bundle != null && visibleState != VisibleState.Hidden)
            {
                if (visibleState == VisibleState.ExtraTextVisible)
                    FindViewById<TextView>(Resource.Id.extraText).Text = extraText;
                else
                    searchEdit.Text = ViewModel.FilterByText;
                SetSearchBoxVisible(visibleState, false);
            }
            else
                // A new screen starts with the box hidden, whatever an earlier one left here.
                visibleState = VisibleState.Hidden;
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            SetContentView(Resource.Layout.HistoryList);

            var zoneSearch = FindViewById<Button>(Resource.Id.buttonZoneSearch);
            zoneSearch.SetTextColor(ThemeSelector.TextEnabledColor);
            // Zone search button click
            zoneSearch.Click += (sender, args) =>
            {
                // Hidden opens the search box and keeps the current filter. Extra text switches to
                // the search box and clears the NFC filter. An open box closes and also clears the
                // filter.
                if (visibleState == VisibleState.Hidden)
                {
                    SetSearchBoxVisible(VisibleState.SearchVisible, true);
                    return;
                }
                else if (visibleState == VisibleState.ExtraTextVisible)
                {
                    SetSearchBoxVisible(VisibleState.SearchVisible, true);
                } else
                {
                    SetSearchBoxVisible(VisibleState.Hidden);
                }
                ViewModel.FilterByText = string.Empty;
            };

            // Suggestions
            RefreshSuggestionData();

            // SearchEdit click
            FindViewById<ImageView>(Resource.Id.imageViewZoneSearch).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                DoSearch();
            };

            FindViewById<ImageView>(Resource.Id.imageViewShowOther).Click += (sender, args) =>
            {
                ToggleShowOtherList();
            };
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);

            // Show busy indicator
            if (e.PropertyName == "IsLoading" || e.PropertyName == "IsBusy")
            {
                var progress = FindViewById<ProgressBar>(Resource.Id.historyListBusyIndicator);
                if (progress != null)
                {
                    progress.Visibility = ViewModel.IsLoading || ViewModel.IsBusy ? ViewStates.Visible : ViewStates.Invisible;
                }
            }

            // If there is no task for this zone, show List of all tasks
            if (e.PropertyName == "IsLoading" && !ViewModel.IsLoading && ViewModel.MyHistoryItems.Count == 0)
            {
                var layout = FindViewById<MvxLinearLayout>(Resource.Id.layoutOtherList);
                if (layout != null && layout.Visibility != ViewStates.Visible)
                {
                    ToggleShowOtherList();
                }
            }
        }

        // Keyevents for search box
        private void SearchEdit_KeyPress(object sender, View.KeyEventArgs e)
        {
            // Enter runs the search once, on key down; every other key is left unhandled so the
            // text box still receives it.
            if (e.KeyCode == Keycode.Enter)
            {
                if (e.Event.Action == KeyEventActions.Down)
                    DoSearch();
            }
            else
            {
                e.Handled = false;
            }
        }

        private void SearchEdit_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            DoSearch();
        }

        // Refresh item suggestions
        private void RefreshSuggestionData()
        {
            var searchEdit = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);

            // An empty prefix asks for every stored suggestion. The adapter is rebuilt so that a
            // suggestion just added appears.
            var suggestions = ViewModel.GetSuggestions(string.Empty);
            var adapter = new ArrayAdapter<string>(this, Resource.Layout.SearchSuggestionItem, suggestions.ToArray());

            searchEdit.Adapter = adapter;
        }

        private void ToggleShowOtherList()
        {
            var layout = FindViewById<MvxLinearLayout>(Resource.Id.layoutOtherList);

            // If list is visible, we want to hide it, but also change eye icon
            bool toSetVisible = (layout.Visibility != ViewStates.Visible);

            layout.Visibility = toSetVisible ? ViewStates.Visible : ViewStates.Gone;

            // The icon shows the next action: the hide icon while the list is open, the show icon
            // while it is closed.
            int resourceIcon = toSetVisible ? Resource.Drawable.icon_blue_hide : Resource.Drawable.icon_blue_show;
            DroidUtils.SetImageViewEnabled(this, true, Resource.Id.imageViewShowOther, resourceIcon);
        }

        private void DoSearch()
        {
            // A search during loading is ignored, and the typed text stays in the box.
            if (ViewModel.IsLoading)
                return;

            var searchEdit = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
            var txt = searchEdit.Text;

            ViewModel.FilterByText = txt;
            // The text is stored as a suggestion even when it is empty or already present;
            // AddSuggestion decides what to keep.
            ViewModel.AddSuggestion(txt);

            RefreshSuggestionData();
            DroidUtils.HideKeyboard(this);
            searchEdit.DismissDropDown();
        }

        private void SetNfcIcon()
        {
            var image = FindViewById<ImageView>(Resource.Id.imageNfc);

            // The last argument is true whenever NFC is not Ready. A device without NFC support
            // has the icon removed entirely.
            DroidUtils.SetIcon(this, image, Resource.Drawable.nfc, Nfc.State != NfcState.Ready);
            image.Visibility = (Nfc.State == NfcState.NotSupported) ? ViewStates.Gone : ViewStates.Visible;
        }

        private void NfcStateChanged(object sender, EventArgs e)
        {
            SetNfcIcon();
        }

        public override void OnBackPressed()
        {
            if (visibleState != VisibleState.Hidden)
            {
                SetSearchBoxVisible(VisibleState.Hidden);
                ViewModel.FilterByText = string.Empty;
            }
            else
                base.OnBackPressed();
        }

        protected override void OnResume()
        {
            base.OnResume();

            SetNfcIcon();
        }

        protected override void OnReturning()
        {
        }

        private void SetSearchBoxVisible(VisibleState visible, bool showKeyboard = true)
        {
            // The static state is written first, so OnCreate and OnBackPressed see the new state
            // even if a view lookup below fails.
            visibleState = visible;

            var searchTable = FindViewById<TableLayout>(Resource.Id.searchZoneInTable);
            AutoCompleteTextView searchEdit = FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit);
            TextView extraTextView = FindViewById<TextView>(Resource.Id.extraText);

            searchTable.Visibility = visible == VisibleState.SearchVisible ? ViewStates.Visible : ViewStates.Gone;
            extraTextView.Visibility = visible == VisibleState.ExtraTextVisible ? ViewStates.Visible : ViewStates.Gone;

            if (visible == VisibleState.SearchVisible)
            {
                // Focus is requested whether or not the keyboard is shown, which lets a restored
                // or scanned box take focus quietly.
                searchEdit.RequestFocus();

                if (showKeyboard)
                {
                    searchEdit.ShowDropDown();
                    // User want to filter, so automatically show keyboard
                    DroidUtils.ShowKeyboard(this);
                }
            }
            else if ((visible == VisibleState.Hidden) || (visible == VisibleState.ExtraTextVisible))
            {
                // Clear edit
                searchEdit.Text = string.Empty;
            }
        }

        private void HandleScanResult(ZXing.Result result)
        {
            if ((result == null) || (string.IsNullOrEmpty(result.Text)))
            {
                return;
            }

            // This is valid item's id
            FindViewById<AutoCompleteTextView>(Resource.Id.searchEdit).Text = CoreUtils.CheckGuid(result.Text);

            // The box is shown without the keyboard because the text is already filled in, and
            // DoSearch applies it at once.
            SetSearchBoxVisible(VisibleState.SearchVisible, false);
            DoSearch();
        }

 
        /// <summary>
        /// Turns an NFC read into a filter. Any failed read, an ID with no item path, or an error
        /// during lookup shows a dialog and changes nothing. The busy indicator is hidden in
        /// finally, so it clears on each of those returns too.
        /// </summary>
        protected override async void NfcHandleResult(NfcResult result)
        {
            string msg = Resources.GetString(Resource.String.nfc_should_be_item);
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

            if (result != NfcResult.ReadSuccess)
            {
                showMsg(msg);
                return;
            }

            string id = Nfc.ReadedValue;

            TextView textView = FindViewById<TextView>(Resource.Id.extraText);
            ProgressBar busyIndicator = FindViewById<ProgressBar>(Resource.Id.historyListBusyIndicator);
            
            busyIndicator.Visibility = ViewStates.Visible;

            string path = "";
            // Applies the same CheckGuid step as a barcode scan, so both inputs produce IDs in one
            // form.
            id = CoreUtils.CheckGuid(id);

            try
            {
                // Accessibility is checked before the path lookup, and a failure in either is
                // shown by its exception message.
                await CoreUtils.CheckAccessibility();
                path = await CoreUtils.GetItemPath(id);

                if (string.IsNullOrEmpty(path))
                {
                    // NFC id does not belong to tasks/distributed store tasks
                    showMsg(msg);
                    return;
                }
            }
            catch (Exception ex)
            {
                showMsg(ex.Message);
                return;
            }
            finally
            {
                busyIndicator.Visibility = ViewStates.Invisible;
            }

            // Show message that we are filtering result
            extraText = Resources.GetString(Resource.String.results_filtered_by) + path;

            textView.Text = extraText;
            // Switching to the extra text state clears the search box text but leaves the filter
            // alone.
            SetSearchBoxVisible(VisibleState.ExtraTextVisible);

            // We need to call viewmodel filtering after search box is created.
            ViewModel.FilterByText = id;
            DroidUtils.HideKeyboard(this);
        }
    }
}
