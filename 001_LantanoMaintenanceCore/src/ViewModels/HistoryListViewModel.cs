/*
 * Loads two history lists, the user's own and other users', for the current filter text. Each list
 * is filled with row entities that can navigate to HistoryDetailViewModel, and each list gets a
 * count label. Refresh and a change of FilterByText both start the same load. A newer load makes
 * an older, still-running one stop quietly. Typed filter texts are kept as a persisted
 * most-recent-first suggestion list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static Lantano.Maintenance.Core.CoreUtils;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class HistoryListViewModel : BaseViewModel
    {
        /// <summary>
        /// Passed to both service queries, so it must be set before a load starts for that load to
        /// use it.
        /// </summary>
        private string filterByText;
        public ObservableCollection<HistoryEntity> MyHistoryItems { get; } = new ObservableCollection<HistoryEntity>();
        public ObservableCollection<HistoryEntity> OtherHistoryItems { get; } = new ObservableCollection<HistoryEntity>();

        private readonly System.Action<bool> AsyncLoad;
        private int otherHistoryCount;
        private int myHistoryCount;
        /// <summary>
        /// Counts the loads started so far. The current value is the number of the newest load,
        /// which is the only one allowed to change the lists and IsLoading.
        /// </summary>
        private int loadCount;

        public HistoryListViewModel()
        {
            // The persisted setting is one tab-separated string. RemoveEmptyEntries drops blanks,
            // so an empty setting gives an empty list.
            suggestions = Settings.HistoryTaskSuggestions.Split(new[] {'\t'}, System.StringSplitOptions.RemoveEmptyEntries).ToList();

            // Async lambda stored as an Action, so callers cannot await it. Each load takes a
            // number; a load overtaken by a newer one stops after its await, so overlapping loads
            // do not interleave their Clear and Add calls.
            AsyncLoad = async (bool initializing) =>
            {
                int load = ++loadCount;
                IsLoading = true;
                try
                {
                    await Service.CheckAccessibility();
                    if (load != loadCount) return;

                    // Both lists are cleared before any data arrives, so they stay empty while the
                    // two queries run.
                    MyHistoryItems.Clear();
                    OtherHistoryItems.Clear();
                
                    var otherHistories = await Service.GetHistoryList(false, filterByText);
                    if (load != loadCount) return;
                    // Each entity gets a navigation callback that passes my, so the detail
                    // view knows which list the row came from.
                    System.Action<string> showDetail = (id) => ShowViewModelEx<HistoryDetailViewModel>(new { id = id, my = false });
                    foreach (var history in otherHistories.Elements("row"))
                    {
                        OtherHistoryItems.Add(new HistoryEntity(history, showDetail));
                    }
                    // The count label uses the server's TotalCount attribute, not the number of
                    // rows added.
                    otherHistoryCount = otherHistories.AttributeAsInt("TotalCount");
                
                    var myHistories = await Service.GetHistoryList(true, filterByText);
                    if (load != loadCount) return;
                    // Each entity received the delegate value at construction, so replacing the
                    // variable here leaves the rows already added with my = false.
                    showDetail = (id) => ShowViewModelEx<HistoryDetailViewModel>(new { id = id, my = true});
                    foreach (var history in myHistories.Elements("row"))
                    {
                        MyHistoryItems.Add(new HistoryEntity(history, showDetail));
                    }
                    myHistoryCount = myHistories.AttributeAsInt("TotalCount");

                    RaisePropertyChanged("MyHistoryItems");
                    RaisePropertyChanged("OtherHistoryItems");
                    RaisePropertyChanged("MyHistoryCountText");
                    RaisePropertyChanged("OtherHistoryCountText");
                }
                catch (System.Exception ex)
                {
                    // The initializing flag is passed on, so the handler can tell a first load
                    // from a later refresh.
                    HandleException(ex, initializing);
                }
                finally
                {
                    // A load that was overtaken leaves IsLoading alone, so it does not hide the
                    // loading state of the newer load still running.
                    if (load == loadCount) IsLoading = false;
                }
            };
        }

        public override void Refresh(bool isNew)
        {
            AsyncLoad(isNew);
        }

        public string MyHistoryCountText
        {
            get
            {
                // Counts of 50 and above show a localized text instead of a number. For example,
                // 50 shows that text and 49 shows "49".
                if (myHistoryCount >= 50) return LocalizedStrings.First50;
                return myHistoryCount.ToString();
            }
        }

        public string OtherHistoryCountText
        {
            get
            {
                if (otherHistoryCount >= 50) return LocalizedStrings.First50;
                return otherHistoryCount.ToString();
            }
        }

        public bool ShowSectionOthers
        {
            get { return Settings.ShowSectionOthers; }
        }

        public string FilterByText
        {
            get { return filterByText; }
            set
            {
                // The change is checked before assigning, so setting the same text again starts no
                // reload.
                var changed = filterByText != value;
                filterByText = value;
                if (changed)
                {
                    AsyncLoad(false);
                }
            }
        }

        private readonly List<string> suggestions;

        public void AddSuggestion(string text)
        {
            if (string.IsNullOrEmpty(text)) return;

            // Removing first keeps each text once and moves a repeated one to the front. For
            // example, adding "b" to [a, b, c] gives [b, a, c].
            suggestions.Remove(text);

            suggestions.Insert(0, text);

            // Only the first 25 are saved, while the list in memory keeps growing for the rest of
            // this instance's life.
            Settings.HistoryTaskSuggestions = string.Join("\t", suggestions.Take(25));
        }

        public List<string> GetSuggestions(string filter)
        {
            // Returns the live list itself, not a copy, when there is no filter. Otherwise it
            // returns a new list of entries that start with the filter.
            if (string.IsNullOrEmpty(filter)) return suggestions;

            return suggestions.Where(i => i.StartsWith(filter)).ToList();
        }
    }
}
