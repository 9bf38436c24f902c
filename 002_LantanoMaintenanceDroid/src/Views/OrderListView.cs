/*
 * Shows the order list and filters it by text that is typed, read from a barcode, or looked up
 * from an NFC tag's ID as an item path; each of these routes ends in DoSearch, which writes the
 * text to ViewModel.FilterByText. Hiding the search box clears that filter again. Static fields
 * keep the box's visibility and text across activity recreation. Starting a task runs through the
 * value pickers: the start button opens a task picker, which calls back SetValue("Task"); after
 * confirmation, tasks with approvers open an NFC picker that reads its prompt from GetValue and
 * returns the code through SetValue("Approval"); DoStart then asks the view model to start the
 * task.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using MvvmCross.Binding.Droid.Views;
using Lantano.Maintenance.Core.ViewModels;
using Android.Views;
using Android.Widget;
using ZXing;
using ZXing.Mobile;
using Lantano.Maintenance.Core;
using System.Threading.Tasks;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
	public class OrderListView : BaseView<OrderListViewModel>, IValuePickerSource
	{
		/// <summary>
		/// Created once in OnCreate and reused for every scan-button click.
		/// </summary>
		MobileBarcodeScanner scanner; //barcode scanner engine
		/// <summary>
		/// Static, so the value outlives the activity instance; OnCreate reads it only when a saved
		/// bundle shows the activity is being recreated.
		/// </summary>
		static bool searchBoxVisible;
		static string searchedText;
		/// <summary>
		/// Set by SetValue("Task") and read by GetValue, the approval check and DoStart; it stays
		/// null until a task is picked.
		/// </summary>
		TaskItem selectedTask;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			scanner = new MobileBarcodeScanner();
			Nfc.NfcStateChanged += NfcStateChanged;

			EditText searchEdit = FindViewById<EditText>(Resource.Id.searchEdit);
			Button scanButton = FindViewById<Button>(Resource.Id.scanOrdersBtn);

			searchEdit.KeyPress += searchEdit_KeyPress;

			scanButton.Click += (sender, args) => {
				scanner.UseCustomOverlay = false;
				scanner.TopText = "nasměrujte kameru na čárový kód";
					scanner.BottomText = "čárový kód se načte automaticky\r\n\r\nstiskněte návratové tlačítko pro ukončení";

				// The continuation of Scan may run off the UI thread, so handling is marshalled
				// back with RunOnUiThread before views are touched.
				scanner.Scan().ContinueWith((t) =>
				{
					this.RunOnUiThread(() =>
					{
						// A scan that faulted or was cancelled has no result.
						HandleScanResult(t.IsCompletedSuccessfully ? t.Result : null);
					});
				});
			};

			//Resolve searchbox state after configuration change
			if (bundle != null && searchBoxVisible)
			{
				// SetSearchBoxVisible(true) keeps the edit's text, so the restored text survives;
				// only hiding the box clears it.
				searchEdit.Text = searchedText;
				SetSearchBoxVisible(true);
			}
			else
				// A new screen starts with the box hidden, whatever an earlier one left here.
				searchBoxVisible = false;
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			this.SetContentView(Resource.Layout.OrderList_View);

			Button startButton = FindViewById<Button>(Resource.Id.startOrderBtn);
			startButton.Click += (sender, args) =>
				{
					TaskValuePickerPage.PickValue(this, this, "Task");
				};

			Button refreshButton = FindViewById<Button>(Resource.Id.refreshAllBtn);
			refreshButton.Click += (sender, args) =>
				{
					// Hiding the box empties FilterByText before the refresh, so the list reloads
					// without a filter.
					SetSearchBoxVisible(false);
					ViewModel.Refresh(false);
				};

			Button searchButton = FindViewById<Button>(Resource.Id.searchBtn);
			searchButton.Click += (sender, args) =>
				{
					SetSearchBoxVisible(true);
				};

			ImageView listFilterAutorBtn = FindViewById<ImageView>(Resource.Id.listFilterAutorBtn);
			listFilterAutorBtn.Click += (sender, args) =>
				{
					DoSearch();
				};

			ImageView listFilterAutorShowBtn = FindViewById<ImageView>(Resource.Id.listFilterAutorShowBtn);
			listFilterAutorShowBtn.Click += (sender, args) =>
				{
					MvxLinearLayout box = FindViewById<MvxLinearLayout>(Resource.Id.listFilterAutorBox);
					// isvisible is the new state: a box that was Gone becomes Visible and gets the
					// minus icon, and a visible box becomes Gone with the plus icon.
					bool isvisible = (box.Visibility != ViewStates.Visible);
					box.Visibility = isvisible ? ViewStates.Visible : ViewStates.Gone;
					int icon = isvisible ? Resource.Drawable.minus : Resource.Drawable.plus;
					DroidUtils.SetImageViewEnabled(this, true, Resource.Id.listFilterAutorShowBtn, icon);
				};

			ImageView listFilterWorkplaceShowBtn = FindViewById<ImageView>(Resource.Id.listFilterWorkplaceShowBtn);
			listFilterWorkplaceShowBtn.Click += (sender, args) =>
				{
					MvxLinearLayout box = FindViewById<MvxLinearLayout>(Resource.Id.listFilterWorkplaceBox);
					bool isvisible = (box.Visibility != ViewStates.Visible);
					box.Visibility = isvisible ? ViewStates.Visible : ViewStates.Gone;
					int icon = isvisible ? Resource.Drawable.minus : Resource.Drawable.plus;
					DroidUtils.SetImageViewEnabled(this, true, Resource.Id.listFilterWorkplaceShowBtn, icon);
				};


		}

		protected override void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.ViewModelPropertyChanged(sender, e);
			if (e.PropertyName == "IsLoading")
			{
				// The indicator is looked up on each change and skipped if the layout has none.
				var loadingIndicator = FindViewById<ProgressBar>(Resource.Id.orderList_LoadingIndicator);
				if (loadingIndicator != null)
				{
					loadingIndicator.Visibility = ViewModel.IsLoading ? ViewStates.Visible : ViewStates.Invisible;
				}
			}
		}

		void searchEdit_KeyPress(object sender, View.KeyEventArgs e)
		{
			// Enter returns early, so both its down and up events stay out of the EditText, but
			// only the down event searches; every other key is marked unhandled so the EditText
			// still processes it.
			if (e.KeyCode == Keycode.Enter)
			{
				// Enter searches once, on key down.
				if (e.Event.Action == KeyEventActions.Down)
					DoSearch();
				return;
			}
			e.Handled = false;
		}

		void DoSearch()
		{
			EditText searchEdit = FindViewById<EditText>(Resource.Id.searchEdit);
			MvxLinearLayout box = FindViewById<MvxLinearLayout>(Resource.Id.listFilterWorkplaceBox);

			// Stored in the static field so OnCreate can put the text back after recreation.
			searchedText = searchEdit.Text;
			ViewModel.FilterByText = searchedText;
			DroidUtils.HideKeyboard(this);
			searchEdit.ClearFocus();
			// Moving focus to the workplace box takes the cursor out of the search edit.
			box.RequestFocus();
		}

		private void SetTitle()
		{
			// With no NFC hardware there is no suffix, with NFC ready the suffix is " [NFC]", and
			// any other state gets the disabled suffix.
			string nfcSuffix = (Nfc.State == NfcState.DoesNotExist) ? "" : ((Nfc.State == NfcState.Ready) ? " [NFC]" : " [NFC vypnuto]");
			Title = "Zahájení" + nfcSuffix;
		}

		private void NfcStateChanged(object sender, EventArgs e)
		{
			SetTitle();
		}

		/// <summary>
		/// While the search box is open, Back only closes it and clears the filter; a second press
		/// leaves the screen.
		/// </summary>
		public override void OnBackPressed()
		{
			TableLayout searchBox = FindViewById<TableLayout>(Resource.Id.searchBox);
			if (searchBox.Visibility == ViewStates.Visible)
			{
				SetSearchBoxVisible(false);
				return;
			}
			else
			{
				base.OnBackPressed();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Recomputed on every resume so the title shows the current NFC state.
			SetTitle();
		}

		protected override void OnReturning()
		{
			base.OnReturning();
		}

		/// <summary>
		/// The scan and NFC paths pass showKeyboard false because they fill the text themselves.
		/// </summary>
		void SetSearchBoxVisible(bool visible, bool showKeyboard = true)
		{
			TableLayout searchBox = FindViewById<TableLayout>(Resource.Id.searchBox);
			EditText searchEdit = FindViewById<EditText>(Resource.Id.searchEdit);

			searchBox.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
			if (visible)
			{
				searchEdit.RequestFocus();
				if (showKeyboard)
				{
					DroidUtils.ShowKeyboard(this);
				}
			}
			else
			{
				// Hiding resets the filter, the edit and the stored text together, so a recreated
				// screen does not bring back stale text.
				ViewModel.FilterByText = "";
				searchEdit.Text = "";
				searchedText = "";
			}
			searchBoxVisible = visible;
		}

		void HandleScanResult(Result result)
		{
			// An empty or missing scan leaves the search box and the filter unchanged.
			if (result == null || string.IsNullOrEmpty(result.Text))
				return;

			EditText searchEdit = FindViewById<EditText>(Resource.Id.searchEdit);
			searchEdit.Text = result.Text;
			SetSearchBoxVisible(true, false);
			DoSearch();
		}

		protected override void NfcHandleResult(NfcResult result)
		{
			string msg = "Přiložený NFC tag neobsahuje platné ID položky struktury zařízení.";

            // Any outcome other than ReadSuccess shows the same message as a tag whose ID resolves
            // to no path.
            if (result != NfcResult.ReadSuccess)
            {
				AlertDialog ad = new AlertDialog.Builder(this).Create();
				ad.SetCancelable(false);
				ad.SetMessage(msg);
				ad.SetButton("OK", (sender, args) =>
				{
					ad.Dismiss();
				});
				ad.Show();

				return;
            }

			string id = Nfc.ReadedValue;
			var searchEdit = FindViewById<EditText>(Resource.Id.searchEdit);
			var busyIndicator = FindViewById<ProgressBar>(Resource.Id.orderList_LoadingIndicator);

			busyIndicator.Visibility = ViewStates.Visible;
			// The async lambda is invoked without being awaited, so NfcHandleResult returns at the
			// first await while the lookup continues.
			new Action(async () =>
			{
				Action<string> showMsg = (s) =>
				{
					AlertDialog ad = new AlertDialog.Builder(this).Create();
					ad.SetCancelable(false);
					ad.SetMessage(s);
					ad.SetButton("OK", (sender, args) =>
					{
						ad.Dismiss();
					});
					ad.Show();
				};

				string path = "";
				try
				{
					// Both the accessibility check and the path lookup report an exception through
					// its Message in a dialog.
					await CoreUtils.CheckAccessibility();
					path = await CoreUtils.GetItemPath(id);
					if (String.IsNullOrEmpty(path))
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
					// Runs on all three exits (found path, empty path, exception), so the
					// indicator is always hidden again.
					busyIndicator.Visibility = ViewStates.Invisible;
				}

				// The resolved path becomes the search text, not the raw tag ID.
				searchEdit.Text = path;
				SetSearchBoxVisible(true, false);
				DoSearch();
			}).Invoke();
		}

		void DoStart()
		{
			// Spusť činnost
			ViewModel.StartMaintenanceByTask(selectedTask,
				() =>
				{
					Toast.MakeText(this, "úspěšně zahájeno...", ToastLength.Short).Show();
				},
				(message) =>
				{
					DroidUtils.OpenDialog(this, message, () =>
					{
					});
				});
		}

		public object GetValue(string valueName)
		{
			// Only "Approval" is answered, case-insensitively; with approvers A and B the prompt
			// ends in "A, B". Any other name gets null.
			if (String.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return "Přiložte NFC tag jedné z těchto osob:\r\n" 
				+ String.Join(", ", selectedTask.ApprovingPersonList.Select(p => p.Name));
			}

			return null;
		}

		public ValuePickerResult SetValue(string valueName, object value)
		{
			if (String.Compare(valueName, "Task", StringComparison.OrdinalIgnoreCase) == 0)
			{
				// The task is stored before the confirmation dialog, so Storno leaves it selected
				// without starting it.
				selectedTask = (TaskItem)value;
				AlertDialog ad = new AlertDialog.Builder(this).Create();
             	ad.SetCancelable(false);
             	ad.SetMessage("Přejete si zahájit zvolenou činnost?");
             	ad.SetButton("OK", (sender, args) =>
             		{
						// The approval picker opens only when the task has at least one approver;
						// otherwise the task starts at once.
						if (selectedTask.ApprovingPersonList.Count > 0)
						{
							NfcValuePickerPage.PickValue(this, this, "Approval", "Schválení");
						}
						else
						{
							DoStart();
						}
             			ad.Dismiss();
             		});
             	ad.SetButton2("Storno", (sender, args) =>
             	{
             		ad.Dismiss();
             	});
             	ad.Show();
			}
			else if (String.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
			{
				string code = (string)value;
				// The code must equal an approver's BarCode and the first match wins; with no
				// match a failure result is returned and the task is neither approved nor started.
				Person approvingPerson = selectedTask.ApprovingPersonList.Where(p => p.BarCode == code).FirstOrDefault();
				if (approvingPerson == null)
				{
					return new ValuePickerResult(false, "Přiložený kód není od žádné ze schvalujících osob");
				}
				
				selectedTask.ApprovedBy = approvingPerson;

				DoStart();
			}

			// "Task" returns success as soon as the dialog is shown, before the user answers, and
			// unknown names also fall through to success.
			return new ValuePickerResult(true, "");
		}

		/// <summary>
		/// Does nothing and never calls done.
		/// </summary>
		public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done) { }
	}
}
