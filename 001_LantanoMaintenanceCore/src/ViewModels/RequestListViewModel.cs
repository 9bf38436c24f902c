/*
 * Fills the request list screen with two collections, the user's own requests and those of others,
 * both filtered by FilterByText and fetched by one shared loader that Refresh and the filter
 * setter start. The loader numbers each run so the results of a superseded run are discarded, and
 * the server's total counts are shown as text capped at a localized label from 50 up. It also
 * keeps a most-recent-first list of typed task texts, saved as one tab-separated setting.
 */
namespace Lantano.Maintenance.Core.ViewModels
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.Linq;
    using Lantano.Maintenance.Core.Entities;

    public class RequestListViewModel : BaseViewModel
    {
        private string filterByText;
        /// <summary>
        /// Shared loader; its bool goes to HandleException and is true only when Refresh passes
        /// isNew as true.
        /// </summary>
        private readonly Action<bool> AsyncLoad;
        private int loadCount;
        public ObservableCollection<RequestEntity> MyRequestItems { get; } = new ObservableCollection<RequestEntity>();
        public ObservableCollection<RequestEntity> OtherRequestItems { get; } = new ObservableCollection<RequestEntity>();
        private int otherRequestsCount;
        private int myRequestsCount;
        private readonly List<string> suggestions;

        public RequestListViewModel()
        {
            // Suggestions are saved joined by tabs; empty pieces are dropped, so an empty setting
            // yields an empty list.
            this.suggestions = Settings.RequestTaskSuggestions.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            this.AsyncLoad = async (bool initializing) =>
            {
                // Each load takes a number; a load overtaken by a newer one stops after its await,
                // so only the newest fills the lists.
                int load = ++this.loadCount;
                this.IsLoading = true;
                try
                {
                    await this.Service.CheckAccessibility();
                    if (load != this.loadCount) return;

                    // Lists are cleared only after the accessibility and run-number checks, so a
                    // failing check leaves the previous results on screen.
                    this.MyRequestItems.Clear();
                    this.OtherRequestItems.Clear();

                    // Each entity gets this callback, which opens the detail view model passing
                    // the row's id as the navigation parameter named id.
                    Action<string> showMethod = i => this.ShowViewModelEx<RequestDetailViewModel>(new { id = i });

                    {
                        // The others' list (false) is fetched before the user's own (true); each
                        // run-number check follows its await.
                        XElement xmlRequestList = await this.Service.GetRequestList(false, this.filterByText);
                        if (load != this.loadCount) return;
                        foreach (XElement element in xmlRequestList.Elements("row"))
                        {
                            this.OtherRequestItems.Add(new RequestEntity(element, showMethod));
                        }

                        this.otherRequestsCount = xmlRequestList.AttributeAsInt("TotalCount");
                    }

                    {
                        XElement xmlRequestList = await this.Service.GetRequestList(true, this.filterByText);
                        if (load != this.loadCount) return;
                        foreach (XElement element in xmlRequestList.Elements("row"))
                        {
                            this.MyRequestItems.Add(new RequestEntity(element, showMethod));
                        }

                        this.myRequestsCount = xmlRequestList.AttributeAsInt("TotalCount");
                    }

                    this.RaisePropertyChanged(() => this.MyRequestCountText);
                    this.RaisePropertyChanged(() => this.MyRequestItems);

                    this.RaisePropertyChanged(() => this.OtherRequestCountText);
                    this.RaisePropertyChanged(() => this.OtherRequestItems);
                }
                catch (Exception e)
                {
                    this.HandleException(e, initializing);
                }
                finally
                {
                    // Only the newest run clears IsLoading; an older run that stopped early leaves
                    // it set for the run that replaced it.
                    if (load == this.loadCount) this.IsLoading = false;
                }
            };
        }

        public override void Refresh(bool isNew)
        {
            this.AsyncLoad(isNew);
        }

        public string MyRequestCountText
        {
            get
            {
                // Counts of 50 or more show the localized First50 text instead of the number: 73
                // gives First50, 12 gives "12".
                if (this.myRequestsCount >= 50)
                {
                    return CoreUtils.LocalizedStrings.First50;
                }

                return this.myRequestsCount.ToString();
            }
        }

        public string OtherRequestCountText
        {
            get
            {
                if (this.otherRequestsCount >= 50)
                {
                    return CoreUtils.LocalizedStrings.First50;
                }

                return this.otherRequestsCount.ToString();
            }
        }

        public bool ShowSectionOthers => Settings.ShowSectionOthers;

        public string FilterByText
        {
            get => this.filterByText;
            set
            {
                // Reloads only on an actual change, so assigning the same text again issues no
                // request; null to an empty string still counts as a change.
                bool retrieveNeeded = this.filterByText != value;
                this.filterByText = value;
                if (retrieveNeeded)
                {
                    this.AsyncLoad(false);
                }
            }
        }

        public void ShowAddRequestView()
        {
            this.ShowViewModelEx<RequestNewTaskViewModel>(null);
        }

        public void AddSuggestion(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Removing first keeps each text once and moves a repeated one to the front: [a, b, c]
            // plus b gives [b, a, c]. Only the first 25 are saved; the in-memory list is not
            // trimmed.
            this.suggestions.Remove(text);
            this.suggestions.Insert(0, text);
            Settings.RequestTaskSuggestions = string.Join("\t", this.suggestions.Take(25));
        }

        public List<string> GetSuggestions(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                // An empty filter returns the stored list itself, not a copy; otherwise a new list
                // of entries starting with the filter, compared case-sensitively.
                return this.suggestions;
            }

            return this.suggestions.Where(i => i.StartsWith(filter)).ToList();
        }
    }
}
