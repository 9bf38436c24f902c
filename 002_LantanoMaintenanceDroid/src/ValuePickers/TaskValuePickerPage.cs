using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using ZXing.Mobile;

namespace Lantano.Maintenance.Droid.ValuePickers
{
    /// <summary>
    /// Walks the item/task tree from InitLevel (or the root): a node opens its child nodes and
    /// tasks, a task is the value. With SelectionFlags.DefinedPart only nodes are shown and
    /// Select picks the open node's ID. A scanned or NFC item code opens that node (or picks
    /// that task).
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class TaskValuePickerPage : BaseActivity
    {
        /// <summary>
        /// Handed over through a static field, as an activity is started with its type only.
        /// </summary>
        static TaskValuePickerParams tempParam;
        TaskValuePickerParams param;
        MobileBarcodeScanner scanner;
        /// <summary>
        /// IDs of the open nodes from the root down; the last is the one shown.
        /// </summary>
        List<string> levels = new List<string>();
        IList list;
        bool busy;

        bool PartOnly => param.SelectionFlag == TaskValuePickerParams.SelectionFlags.DefinedPart;

        public static void PickValue(Context context, TaskValuePickerParams param)
        {
            tempParam = param;
            context.StartActivity(typeof(TaskValuePickerPage));
        }

        public static void PickValue(Context context, IValuePickerSource source, string valueName)
        {
            PickValue(context, new TaskValuePickerParams(source, valueName));
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            param = tempParam;
            if (param == null) { Finish(); return; }
            scanner = new MobileBarcodeScanner();
            SetContentView(Resource.Layout.PickTaskValue);
            Title = Resources.GetString(PartOnly ? Resource.String.select_defined_part : Resource.String.picker_task);

            FindViewById<Button>(Resource.Id.upButton).Click += (sender, args) =>
            {
                if (busy || levels.Count < 2)
                    return;
                levels.RemoveAt(levels.Count - 1);
                LoadLevel();
            };

            var selectButton = FindViewById<Button>(Resource.Id.selectButton);
            selectButton.Visibility = PartOnly ? ViewStates.Visible : ViewStates.Gone;
            selectButton.Click += (sender, args) =>
            {
                // The root is no part.
                if (!busy && levels.Count > 1)
                    Done(param.ValueSource.SetValue(param.ValueName, levels[levels.Count - 1]));
            };

            FindViewById<Button>(Resource.Id.scanButton).Click += (sender, args) =>
            {
                if (busy)
                    return;

                scanner.UseCustomOverlay = false;
                scanner.TopText = Resources.GetString(Resource.String.show_barcode);
                scanner.BottomText = Resources.GetString(Resource.String.hold_on);
                // The scan completes off the UI thread, so the result is handed back to it.
                scanner.Scan(this, MobileBarcodeScanningOptions.Default).ContinueWith(t =>
                {
                    RunOnUiThread(() =>
                    {
                        if (t.IsCompletedSuccessfully && !string.IsNullOrEmpty(t.Result?.Text))
                            OpenCode(t.Result.Text);
                    });
                });
            };

            FindViewById<ListView>(Resource.Id.listView).ItemClick += (sender, args) =>
            {
                if (busy)
                    return;
                var item = (Item)list[args.Position];
                if (item is TaskItem task)
                    PickTask(task);
                else
                {
                    levels.Add(item.ID);
                    LoadLevel();
                }
            };

            Run(async () =>
            {
                var root = await CoreUtils.GetTreeRoot();
                if (string.IsNullOrEmpty(param.InitLevel))
                    levels = new List<string> { root };
                else
                    await SetLevels(root, param.InitLevel);
            }, LoadLevel);
        }

        /// <summary>
        /// Opens the node id, with the nodes above it down from the root.
        /// </summary>
        async Task SetLevels(string root, string id)
        {
            levels = (await CoreUtils.GetCirParentListWithTop(id, root)).ToList();
            levels.Add(id);
        }

        void LoadLevel()
        {
            var listView = FindViewById<ListView>(Resource.Id.listView);
            listView.Adapter = null;

            Run(async () =>
            {
                string id = levels[levels.Count - 1];
                var items = new List<Item>(await CoreUtils.GetChildItemList(id));
                if (!PartOnly)
                    items.AddRange(await CoreUtils.GetChildTaskList(id));
                FindViewById<TextView>(Resource.Id.pathText).Text = levels.Count > 1 ? await CoreUtils.GetItemPath(id) : string.Empty;
                list = items;
                listView.Adapter = new SimpleListAdapter(this, list, "Name");
            }, null);
        }

        /// <summary>
        /// The task's approvers are loaded first, since the callers check them after the pick.
        /// </summary>
        void PickTask(TaskItem task)
        {
            Run(async () =>
            {
                task.ApprovingPersonList.AddRange(await CoreUtils.GetApprovingPersonList(task.ID, true));
            }, () => Done(param.ValueSource.SetValue(param.ValueName, task)));
        }

        void OpenCode(string code)
        {
            Item item = null;
            Run(async () =>
            {
                item = await CoreUtils.VerifyCir(CoreUtils.CheckGuid(code));
                if (item != null && !(item is TaskItem))
                    await SetLevels(levels[0], item.ID);
            }, () =>
            {
                if (item == null)
                    DroidUtils.OpenDialog(this, Resources.GetString(Resource.String.RequestList_ItemNotFound), () => { });
                else if (item is TaskItem task)
                {
                    if (PartOnly)
                        DroidUtils.OpenDialog(this, Resources.GetString(Resource.String.nfc_should_be_item), () => { });
                    else
                        PickTask(task);
                }
                else
                    LoadLevel();
            });
        }

        /// <summary>
        /// Runs a server call with the busy indicator shown; a failure is shown in a dialog and
        /// then skips done.
        /// </summary>
        async void Run(Func<Task> work, Action done)
        {
            var busyIndicator = FindViewById<ProgressBar>(Resource.Id.loadingIndicator);
            busy = true;
            busyIndicator.Visibility = ViewStates.Visible;
            try
            {
                await work();
            }
            catch (Exception x)
            {
                busy = false;
                busyIndicator.Visibility = ViewStates.Gone;
                DroidUtils.OpenDialog(this, x.InnerException?.Message ?? x.Message, () => { });
                return;
            }
            busy = false;
            busyIndicator.Visibility = ViewStates.Gone;
            done?.Invoke();
        }

        void Done(ValuePickerResult result)
        {
            if (result.Success)
                Finish();
            else
                DroidUtils.OpenDialog(this, result.ErrorText, () => { });
        }

        protected override void NfcHandleResult(NfcResult result)
        {
            if (busy)
                return;

            if (result != NfcResult.ReadSuccess)
                DroidUtils.OpenDialog(this, Resources.GetString(Resource.String.tag_not_found), () => { });
            else
                OpenCode(Nfc.ReadedValue);
        }
    }
}
