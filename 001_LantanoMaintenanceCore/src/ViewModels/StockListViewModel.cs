/*
 * Loads the stock list for the current filter text and fills ListItems with entities that open
 * StockDetailViewModel by id. Refresh and a change of FilterByText both start the same load. A
 * newer load makes an older, still-running one stop, and only the newest clears IsLoading. Filter
 * texts are kept as a persisted most-recent-first suggestion list, capped at 25 when saved.
 */
using System.Collections.ObjectModel;
using static Lantano.Maintenance.Core.CoreUtils;
using Lantano.Maintenance.Core.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class StockListViewModel : BaseViewModel
    {
        private string filterByText;
        public ObservableCollection<StockEntity> ListItems { get; } = new ObservableCollection<StockEntity>();

        private readonly System.Action<bool> AsyncLoad;
        private int loadCount;

        public StockListViewModel()
        {
            // Tab-separated persisted suggestions. Empty entries are dropped, so an empty setting
            // gives an empty list.
            suggestions = Settings.StackSuggestions.Split(new[] {'\t'}, System.StringSplitOptions.RemoveEmptyEntries).ToList();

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

                    // The list is cleared before the query, so it stays empty until results
                    // arrive.
                    ListItems.Clear();
                    await Service.CheckAccessibility();
                
                    var dataResults = await Service.GetStockList(filterByText);
                    // A load overtaken during the query returns here, so only the newest load's
                    // results are added.
                    if (load != loadCount) return;
                    System.Action<string> action = (id) => ShowViewModelEx<StockDetailViewModel>(new { id = id });
                    foreach (var data in dataResults)
                    {
                        ListItems.Add(new StockEntity(data, action));
                    }
                
                }
                catch (System.Exception ex)
                {
                    HandleException(ex, initializing);
                }
                finally
                {
                    // Only the newest load resets IsLoading, so a superseded load does not hide
                    // the loading state of one still running.
                    if (load == loadCount) IsLoading = false;
                }
            };
        }

        public override void Refresh(bool isNew)
        {
            AsyncLoad(isNew);
        }
    
        public string FilterByText
        {
            get { return filterByText; }
            set
            {
                // The reload runs only when the text really changes.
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

            // Removing then inserting at index 0 keeps each text once and moves it to the front.
            // Saving is capped at 25 entries, but the list in memory is not.
            suggestions.Remove(text);

            suggestions.Insert(0, text);

            Settings.StackSuggestions = string.Join("\t", suggestions.Take(25));
        }

        public List<string> GetSuggestions(string filter)
        {
            // With no filter, the live list is returned. Otherwise a new list of entries starting
            // with the filter is returned.
            if (string.IsNullOrEmpty(filter)) return suggestions;

            return suggestions.Where(i => i.StartsWith(filter)).ToList();
        }
    }
}
