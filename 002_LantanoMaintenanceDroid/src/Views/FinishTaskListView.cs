/*
 * An Android screen for finishing or reversing ("storno") the maintenance tasks selected in a
 * list. The finish button calls the view model's FinishMaintenance directly. The storno button
 * first asks for confirmation and then runs StornoMaintenance, which walks the selected items. A
 * selected item with a coaction shows a warning and stops the run. A selected item still needing
 * approval opens an NFC approver picker and stops the run. Once the picker returns, OnResume
 * copies the approver and calls StornoMaintenance again. Both buttons are disabled while an action
 * runs, and they are recomputed from IsLoading and the Allowed flags on each view model property
 * change.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using System;
using System.Linq;
using System.Text;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity]
    public class FinishTaskListView : BaseView<FinishTaskListViewModel>
    {
        /// <summary>
        /// Holds the item waiting for an approver across the NFC picker round trip.
        /// StornoMaintenance sets it when it opens the picker, and OnResume reads it and clears it.
        /// </summary>
        private Core.Entities.FinishTaskEntity approvingEntity;

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.finish_task_list_view);

            //设置完成按钮状态
            Button finishButton = FindViewById<Button>(Resource.Id.finishButton);
            // The initial state looks only at FinishAllowed. Later updates in
            // ViewModelPropertyChanged also require that IsLoading is false.
            DroidUtils.SetButtonEnabled(this, ViewModel.FinishAllowed, finishButton, Resource.Drawable.button_back_blue);
            //完成按钮
            finishButton.Click += (sender, args) =>
            {
                // The tap is ignored unless SingleClickHelper reports it as a single click.
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                // The button is disabled before FinishMaintenance so that more taps cannot start
                // it again. ViewModelPropertyChanged re-enables it from IsLoading and
                // FinishAllowed.
                DroidUtils.SetButtonEnabled(this, false, finishButton, Resource.Drawable.button_back_blue);
                ViewModel.FinishMaintenance();
            };

            //切换选择按钮
            Button selectSwitchButton = FindViewById<Button>(Resource.Id.selectSwitchButton);
            selectSwitchButton.SetTextColor(ThemeSelector.TextEnabledColor);

            selectSwitchButton.Click += (sender, args) =>
            {
                ViewModel.SwitchShowSelection();
            };

            //设置冲销按钮状态
            Button stornoButton = FindViewById<Button>(Resource.Id.TopRightButton);
            DroidUtils.SetButtonEnabled(this, ViewModel.StornoAllowed, stornoButton, Resource.Drawable.button_back_red);
            //冲销按钮
            stornoButton.Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // The dialog cannot be cancelled, so one of the two buttons must be pressed. Only
                // "OK" goes on to StornoMaintenance; the second button just closes the dialog.
                var ad = new AlertDialog.Builder(this).Create();
                ad.SetCancelable(false); // This makes it so the user has to click one of the buttons
                ad.SetMessage(Resources.GetString(Resource.String.confirmToStornoMainenance));

                ad.SetButton("OK", (object s, DialogClickEventArgs a) =>
                {
                    ad.Dismiss(); // Close dialog
                    StornoMaintenance();
                });

                ad.SetButton2("Storno", (object s, DialogClickEventArgs a) =>
                {
                    ad.Dismiss();
                });

                ad.Show();
            };
        }

        /// <summary>
        /// Both buttons are recomputed for every property change, whatever property changed.
        /// FindViewById returns null when the current layout lacks the view, which is why each
        /// button is null-checked.
        /// </summary>
        protected override void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);

            //设置完成按钮状态
            Button finishButton = FindViewById<Button>(Resource.Id.finishButton);
            if (finishButton != null)
            {
                bool enabled = !ViewModel.IsLoading && ViewModel.FinishAllowed;
                DroidUtils.SetButtonEnabled(this, enabled, finishButton, Resource.Drawable.button_back_blue);
            }

            //设置冲销按钮状态
            Button stornoButton = FindViewById<Button>(Resource.Id.TopRightButton);
            if (stornoButton != null)
            {
                bool enabled = !ViewModel.IsLoading && ViewModel.StornoAllowed;
                DroidUtils.SetButtonEnabled(this, enabled, stornoButton, Resource.Drawable.button_back_red);
            }
        }

        public override void OnBackPressed()
        {
            // The prompt appears only for unsaved changes when the app is not returning to root.
            // "OK" calls Finish directly instead of base.OnBackPressed.
            if (ViewModel.Changed && !CoreUtils.IsReturningToRoot)
            {
                var ad = new AlertDialog.Builder(this).Create();
                ad.SetCancelable(false); // This makes it so the user has to click one of the buttons
                ad.SetMessage(Resources.GetString(Resource.String.confirmToExit));

                ad.SetButton("OK", (object sender, DialogClickEventArgs args) =>
                {
                    ad.Dismiss(); // Close dialog
                    Finish();
                });

                ad.SetButton2("Storno", (object sender, DialogClickEventArgs args) =>
                {
                    ad.Dismiss();
                });

                ad.Show();
            }
            else
                base.OnBackPressed();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The field is copied and cleared before StornoMaintenance runs. That call may set
            // approvingEntity again for another selected item, and clearing it afterwards would
            // lose that item. If the item is still not approved, nothing more happens.
            if (approvingEntity != null)
            {
                var entity = approvingEntity;
                approvingEntity = null;
                if (entity.Approved)
                {
                    //确认审批人
                    ViewModel.CopyApprovingPerson(entity);

                    StornoMaintenance();
                }
            }
        }

        /// <summary>
        /// The buttons are disabled first, then checks run in a fixed order: a selected coaction
        /// item, then a selected item that needs approval and has none, then the real storno.
        /// Example: with two selected items where the second needs approval, the first call opens
        /// the picker. After approval, OnResume calls this again, and because that item's Approved
        /// is now true, the search skips it and the storno proceeds.
        /// </summary>
        private void StornoMaintenance()
        {
            Button stornoButton = FindViewById<Button>(Resource.Id.TopRightButton);
            DroidUtils.SetButtonEnabled(this, false, stornoButton, Resource.Drawable.button_back_red);

            Button finishButton = FindViewById<Button>(Resource.Id.finishButton);
            DroidUtils.SetButtonEnabled(this, false, finishButton, Resource.Drawable.button_back_blue);

            //填写配件领用单号
            Core.Entities.FinishTaskEntity item = ViewModel.ListItems.FirstOrDefault(e => e.IsSelected && e.HasCoaction);
            if (item != null)
            {
                DroidUtils.OpenDialog(this,
                    string.Format(Resources.GetString(Resource.String.warnningCoativityApplyNoteNeeded), item.CirTask, item.DocNo, item.Coaction),
                    () =>
                    {
                        // The warning stops the storno, so closing it restores both buttons from
                        // the current Allowed flags.
                        DroidUtils.SetButtonEnabled(this, ViewModel.StornoAllowed, stornoButton, Resource.Drawable.button_back_red);
                        DroidUtils.SetButtonEnabled(this, ViewModel.FinishAllowed, finishButton, Resource.Drawable.button_back_blue);
                    });

                return;
            }

            //审批人
            item = ViewModel.ListItems.FirstOrDefault(e => e.IsSelected && e.ApproveNeeded && !e.Approved);
            if (item != null)
            {
                approvingEntity = item;

                ValuePickers.NfcValuePickerPage.PickValue(this, new ValuePickerParams(item, "Approval") { CaptionPart = Resources.GetString(Resource.String.approval) });

                return;
            }

            ViewModel.StornoMaintenance(() =>
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.messageStornoMainenanceSuccess), ToastLength.Short).Show();

                // When no items are left after a successful storno, the screen closes.
                if (ViewModel.ListItems.Count == 0)
                    this.Finish();
            },
            s =>
            {
                // The error text from the view model is shown, and the buttons are restored only
                // after the dialog is closed.
                DroidUtils.OpenDialog(this, s, () =>
                {
                    DroidUtils.SetButtonEnabled(this, ViewModel.StornoAllowed, stornoButton, Resource.Drawable.button_back_red);
                    DroidUtils.SetButtonEnabled(this, ViewModel.FinishAllowed, finishButton, Resource.Drawable.button_back_blue);
                });
            });
        }
    }
}
