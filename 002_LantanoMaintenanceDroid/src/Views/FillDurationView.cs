/*
 * Shows the duration items of a maintenance job and lets the user set each item's duration and,
 * when the view model allows it, its price. Each item row, and each related-task row nested inside
 * it, gets a button that opens a 24-hour time picker and writes the picked hours and minutes back
 * to that row's IDurationHolder. Price editing goes through a context menu on the price text: the
 * row's data context is stored in priceViewContexts under an id kept in the view's Tag.
 * OnCreateContextMenu then copies that context into currentDataContext, which GetValue and
 * SetValue read and write when the value picker asks for "Price". The Finish button either shows a
 * refusal dialog or disables itself and asks the view model to finish, closing the screen on
 * success.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity]
	public class FillDurationView : BaseView<FillDurationViewModel>, IValuePickerSource
	{
		/// <summary>
		/// Maps the id stored in each price text view's Tag to that row's data context, so the
		/// context menu can find the row that was long-pressed.
		/// </summary>
		private Dictionary<int, object> priceViewContexts;

		/// <summary>
		/// Row whose price is being edited; set in OnCreateContextMenu and used by GetValue and
		/// SetValue, so the menu must have been opened before the value picker calls them.
		/// </summary>
		private IDurationHolder currentDataContext;
		
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			this.SetContentView(Resource.Layout.FillDuration);

			// Wires the duration button inside a row view to that row's data context; used both
			// for item rows and for related-task rows.
			Action<View, object> setDurationClick = (view, dataContext) =>
			                                        {
			                                            var pickDurationButton = view.FindViewById<Button>(Resource.Id.setDurationButton);
			                                            pickDurationButton.Click += (sender, args) =>
			                                                     {
                                                                     // A tap that SingleClickHelper rejects returns here
                                                                     // without opening a picker.
                                                                     if (!SingleClickHelper.Instance.IsSingleClick())
                                                                         return;
                                                                     
					                                                 // Duration is read at tap time, not when the button
					                                                 // is wired, so the picker opens on the current
					                                                 // value; for example, 1:30:00 opens it at hour 1,
					                                                 // minute 30.
					                                                 TimeSpan duration = ((IDurationHolder)dataContext).Duration;
			                                                         // The final true selects 24-hour mode, and the
			                                                         // callback stores the choice with seconds set to 0.
			                                                         TimePickerDialog timePicker = new TimePickerDialog(this, 
					                                                     (picker, tsArgs) => 
				                                                         {
                                                                             ((IDurationHolder)dataContext).Duration = new TimeSpan(tsArgs.HourOfDay,tsArgs.Minute,0);
					                                                         // Refreshes the view model so the list reflects the
					                                                         // duration just written into the data context.
					                                                         this.ViewModel.Refresh(false);
                                                                         }, 
					                                                     duration.Hours, duration.Minutes, true);
					                                                 timePicker.SetTitle(Resources.GetString(Resource.String.FillDuration_DurationPickerTitle));
					                                                 timePicker.Show();
			                                                     };
			                                        };

			// Created before the adapters are replaced, because the registerContextMenu closure
			// writes into it when rows are built.
			this.priceViewContexts = new Dictionary<int, object>();
			
                var durationList = FindViewById<MvxListView>(Resource.Id.DurationListView);
                         
     			Action<View, object> registerContextMenu = (view, dataContext) =>
    			                                            {
    			                                                var priceTextView = view.FindViewById<TextView>(Resource.Id.durationItemPriceTextView);
    			                                                
    			                                                // Save key for text view and dataContext
    			                                                int id = this.priceViewContexts.Count;
    			                                                this.priceViewContexts[id] = dataContext;
    			                                                
    			                                                // Save id to tag so we will be able to use a dataContext later in the context menu item's selected handler
    			                                                priceTextView.Tag = new Java.Lang.Integer(id);

    			                                                // Register context menu
    			                                                RegisterForContextMenu(priceTextView);
    			                                            };
     		       
			// The outer callback receives each list row; its inner MvxLinearLayout of duration
			// items is given its own adapter, whose callback receives each item view with its data
			// context.
			AdapterReplacer.ReplaceAdapterOfMvxListView(
				durationList,
				(view, _) => 
				{ 
					AdapterReplacer.ReplaceAdapterOfMvxLinearLayout(
						view.FindViewById<MvxLinearLayout>(Resource.Id.durationItemLayout),
						(v, dataContext) => 
						{
							setDurationClick(v, dataContext);
							
							// Show context menu for price editing
							if (this.ViewModel.AllowEditPrice)
							{
								registerContextMenu(v, dataContext);
							}
							
							// Related tasks of an item sit in a nested layout; child i is paired
							// with adapter item i, so the layout's children are expected to follow
							// adapter order one to one.
							var relatedTask = v.FindViewById<MvxLinearLayout>(Resource.Id.SolvedRelatedTaskLayout);
							int count = relatedTask.Adapter.Count;
							for (int i = 0; i < count; i++)
							{
								var relatedView = relatedTask.GetChildAt(i);
								var relatedContext = relatedTask.Adapter.GetRawItem(i);
								setDurationClick(relatedView, relatedContext);
								
								// Show context menu for price editing
								if (this.ViewModel.AllowEditPrice)
								{
									registerContextMenu(relatedView, relatedContext);
								}
							}
						});
				});

			var finishButton = FindViewById<Button>(Resource.Id.Finish);
			finishButton.Click += (sender, args) =>
				                  {
                                      if (!SingleClickHelper.Instance.IsSingleClick())
                                          return;
                                      
					                  // When finishing is not allowed, a non-cancelable dialog is
					                  // shown and the handler returns, so FinishMaintenance is not
					                  // called.
					                  if (!this.ViewModel.FinishAllowed)
					                  {
						                  {
							                  // Create error message dialog
							                  AlertDialog ad = new AlertDialog.Builder(this).Create();
							                  
							                  ad.SetCancelable(false);
							                  ad.SetMessage(this.Resources.GetString(Resource.String.FillDuration_NotAllowed));
							                  
							                  // Add OK button
							                  ad.SetButton("OK", 
								                           (object s, DialogClickEventArgs a) =>
								                           {
									                           ad.Dismiss();
								                           });
							                  
							                  // Show message
							                  ad.Show();
							                  
							                  return;
						                  }
					                  }
					                  
                                      // The button is disabled before the call so it cannot be
                                      // pressed twice; ViewModelPropertyChanged enables it again
                                      // once the view model is neither busy nor loading.
                                      DroidUtils.SetButtonEnabled(this, false, finishButton, Resource.Color.button_default);
                                      this.ViewModel.FinishMaintenance(SuccessfullyFinished);
				                  };
		}

		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			base.OnCreateContextMenu(menu, v, menuInfo);

			// For now context menu contains only one item - edit price
		   menu.Add(0/*groupId*/, 1/*itemId*/, 0/*order*/, this.Resources.GetString(Resource.String.FillDuration_EditPrice));
			// Only price text views are registered for a context menu in this class, and each one
			// was given an Integer tag in registerContextMenu.
			int id = ((Java.Lang.Integer)v.Tag).IntValue();
			this.currentDataContext = (IDurationHolder)this.priceViewContexts[id];
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			// Item id 1 is the edit-price entry added in OnCreateContextMenu.
			if (item.ItemId == 1)
			{
			   // Edit price - use value picker
				TextValuePickerPage.PickValue(this, new ValuePickerParams(this, "Price")
			   {
				   CaptionPart = this.Resources.GetString(Resource.String.FillDuration_PriceCaption)
			   });
			   
				return true;
			}
			
		   return base.OnContextItemSelected(item);
		}

		protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.ViewModelPropertyChanged(sender, e);

			var finishButton = FindViewById<Button>(Resource.Id.Finish);
			if (finishButton != null)
			{
				bool enable = !this.ViewModel.IsBusy && !this.ViewModel.IsLoading;
				DroidUtils.SetButtonEnabled(this, enable, finishButton, Resource.Color.button_default);
			}
		}

		private void SuccessfullyFinished()
		{
			Toast.MakeText(this, this.Resources.GetString(Resource.String.FillDuration_FinishSuccess), ToastLength.Short).Show();
			this.Finish();
		}

		public object GetValue(string valueName)
		{
         // The name match ignores case, so "price" and "PRICE" also read the current row's Price;
         // any other name gives null.
         if (string.Compare(valueName, "Price", System.StringComparison.OrdinalIgnoreCase) == 0)
         {
            return this.currentDataContext.Price;
         }
			
		   return null;
		}

		public ValuePickerResult SetValue(string valueName, object value)
		{
         if (string.Compare(valueName, "Price", System.StringComparison.OrdinalIgnoreCase) == 0)
         {
            int intValue;
            // The picked value is cast to string and parsed as an int: "12.5" or "abc" gives the
            // number error, "0" or "-3" gives the greater-than-zero error, and "250" is stored as
            // 250.
            if (!int.TryParse((string)value, out intValue))
            {
               return new ValuePickerResult(false, this.Resources.GetString(Resource.String.FillDuration_PriceValueErrorShouldBeInNumber));
            }

            if (intValue <= 0)
            {
               return new ValuePickerResult(false, this.Resources.GetString(Resource.String.FillDuration_PriceValueErrorShouldBeGreaterThanZero));
            }
			   
            this.currentDataContext.Price = intValue;  
         }
			
		   // Names other than "Price" also report success and change nothing.
		   return new ValuePickerResult(true, "");
		}

		public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
		{
		}
	}
}
