/*
 * Loads coaction rows and order rows from the web service into observable collections, lets the
 * view filter both by one text, and starts maintenance for a task. Refresh clears everything, then
 * an async load fills coactionList and orderList and applies the current filter. OrderItems and
 * CoactionItems hand out the filtered copy when a filter is active and the full list otherwise.
 * Change notifications for both are raised after each load and after each filter change.
 */
using System;
using System.Collections.ObjectModel;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Linq;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class OrderListViewModel : BaseViewModel
    {
        IMmsWebService service;
		ObservableCollection<OrderEntity> orderList = new ObservableCollection<OrderEntity>();
		ObservableCollection<OrderEntity> coactionList = new ObservableCollection<OrderEntity>();
        /// <summary>
        /// Null means no filter is applied; otherwise these hold snapshots built by DoFilter.
        /// </summary>
        ObservableCollection<OrderEntity> filteredCoactionList;
        ObservableCollection<OrderEntity> filteredOrderList;
		string filterByText;
		int loadCount;
        public OrderListViewModel()
        {
            service = Mvx.Resolve<IMmsWebService>();
        }

        public override void Refresh(bool isNew)
		{
			// Async void delegate: Refresh returns before loading ends, and callers learn the
			// outcome only through IsLoading and Error.
			// Each load takes a number; a load overtaken by a newer one stops after its await, so
			// only the newest fills the lists.
			int load = ++loadCount;
			Action DoTheWork = async delegate ()
			{
				try
				{
                    await service.CheckAccessibility();
                    Action<string> viewDetail = delegate (string id)
                    {
                        ShowViewModelEx<OrderDetailViewModel>(new { id = id });
                    };
                    // Rows are added one by one to the live collections, so a bound view can show
                    // them before the filter is applied at the end.
                    foreach (var order in (await service.GetCoactionList(null)).Elements("row"))
					{
                        if (load != loadCount) return;
                        coactionList.Add(new OrderEntity(order, false, viewDetail));
					}
                    foreach (var order in (await service.GetOrderList(null)).Elements("row"))
                    {
                        if (load != loadCount) return;
                        this.orderList.Add(new OrderEntity(order, true, viewDetail));
                    }
                    DoFilter();
                    this.RaisePropertyChanged(() => OrderItems);
                    this.RaisePropertyChanged(() => CoactionItems);
                }
    			catch (Exception ex)
				{
					// ErrorWhileCreating records the isNew flag of the load that failed.
					ErrorWhileCreating = isNew;
					this.Error = ex.Message;
				}
				finally
				{
					if (load == loadCount) this.IsLoading = false;
				}
			};
            // These steps run before the delegate starts, so the lists and filters are empty when
            // the new load begins, and views bound to the unfiltered lists see the clearing at
            // once.
            IsLoading = true;
            orderList.Clear();
            coactionList.Clear();
            filteredCoactionList = null;
            filteredOrderList = null;
			DoTheWork.Invoke();
		}

        public ObservableCollection<OrderEntity> OrderItems
        {
            get
            {
                if (filteredOrderList != null)
                    return filteredOrderList;
                return this.orderList;
            }
        }

        public ObservableCollection<OrderEntity> CoactionItems
        {
            get
            {
                if (filteredCoactionList != null)
                    return filteredCoactionList;
                return coactionList;
            }
        }

        public string FilterByText
        {
            get
            {
                return this.filterByText;
            }
            set
            {
                // Clearing the filtered lists first means an empty or null text leaves them null,
                // so the full lists are shown again.
                this.filterByText = value;
                filteredOrderList = null;
                filteredCoactionList = null;
                DoFilter();
                this.RaisePropertyChanged(() => OrderItems);
                this.RaisePropertyChanged(() => CoactionItems);
            }
        }

		void DoFilter()
        {
            if (!string.IsNullOrEmpty(this.filterByText))
            {
                // Matches are case-insensitive substrings of CirPath, CirTask or DocNo; for
                // example, filter "ab" keeps an order whose DocNo is "XAB1".
                var filtered = orderList.Where((e) => e.CirPath.IndexOf(this.filterByText, StringComparison.OrdinalIgnoreCase) != -1
                    || e.CirTask.IndexOf(this.filterByText, StringComparison.OrdinalIgnoreCase) != -1
                    || e.DocNo.IndexOf(this.filterByText, StringComparison.OrdinalIgnoreCase) != -1).ToList();
                // The filtered collections are new copies, so rows added to the full lists later
                // appear in them only after DoFilter runs again.
                this.filteredOrderList = new ObservableCollection<OrderEntity>(filtered);
                filtered = coactionList.Where((e) => e.CirPath.IndexOf(this.filterByText, StringComparison.OrdinalIgnoreCase) != -1
                    || e.CirTask.IndexOf(this.filterByText, StringComparison.OrdinalIgnoreCase) != -1
                    || e.DocNo.IndexOf(this.filterByText, StringComparison.OrdinalIgnoreCase) != -1).ToList();
                this.filteredCoactionList = new ObservableCollection<OrderEntity>(filtered);
            }
        }

        /// <summary>
        /// Asks CanStartMaintenanceByCir first and calls StartMaintenanceByCir only on success; a
        /// refusal reports result.Message through failed, and any exception reports its message the
        /// same way.
        /// </summary>
        public void StartMaintenanceByTask(TaskItem task, Action successed, Action<string> failed)
        {
            Action doTheWork = async delegate ()
            {
                try
                {
                    await service.CheckAccessibility();
                    var result = await service.CanStartMaintenanceByCir(task.ID);
                    if (result.Success)
					{
						// A task without ApprovedBy passes null as the approver ID.
						await service.StartMaintenanceByCir(task.ID, task.ApprovedBy?.ID, null, null, null, null, null, null, null, false);
                        successed.Invoke();
					}
					else
					{
						failed.Invoke(result.Message);
					}
                }
                catch (Exception ex)
                {
                    failed.Invoke(ex.Message);
                }
                finally
                {
                    // IsBusy is set before the delegate runs and is cleared here whatever the
                    // outcome.
                    IsBusy = false;
                }
            };
            IsBusy = true;
            doTheWork.Invoke();
        }
    }
}
