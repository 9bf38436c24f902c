/*
 * Loads a history record's detail, task parts and document list from Service into a
 * HistoryDetailEntity, and saves note and duration edits back. The document in progress from
 * WorkInfo is merged into that list. Init must run before Refresh, which reads the stored id and
 * flag. Item's "Changed" notifications are re-raised here so bindings to Changed update.
 */
namespace Lantano.Maintenance.Core.ViewModels
{
  using System;
  using System.Linq;
  using Entities;

  public class HistoryDetailViewModel : BaseViewModel
  {
    private string id;
    private bool my;

    public HistoryDetailViewModel()
    {
      DetailViewModel = new HistoryDetailDetailViewModel();
      DmsViewModel = new HistoryDetailDmsViewModel();
    }

    public void Init(string id, bool my)
    {
      this.id = id;
      this.my = my;
    }

    public override void Refresh(bool isNew)
    {
      // Loads only on first show; later refreshes keep the existing Item and lists.
      if (!isNew)
        return;

      #pragma warning disable 4014
      // The async lambda lets Refresh return at once; failures go to HandleException, and
      // IsLoading is cleared in finally either way.
      Action run = async () =>
      {
        try
        {
          await Service.CheckAccessibility();

          var doc = await Service.GetHistoryDetail(id);

          Item = new HistoryDetailEntity(id, my, doc);

          Item.PropertyChanged += (s, a) =>
            {
              if (a.PropertyName == "Changed")
                RaisePropertyChanged("Changed");
            };

          foreach (var x in await Service.GetTaskPartList(Item.TaskId, Item.ID, true))
            Item.TaskPartList.Add(new Item(x));

          var list = await Service.GetDMSList(id);
          
          // The WorkInfo document counts only when its parent is this record.
          var dms = WorkInfo.Instance.ParentId == id ? WorkInfo.Instance.Item : null;
          
          foreach (var x in list)
          {
            var entity = new DmsEntity(x);
            // Swap in the live entity of the document in progress for this record, so its
            // unsaved state is shown instead of the server copy.
            if (entity.Id == dms?.Id)
              entity = dms;
            Item.DmsList.Add(entity);
          }
          // The document in progress may not be on the server list yet; append it so it still appears.
          if (dms != null && !Item.DmsList.Any(e => e.Id == dms.Id))
            Item.DmsList.Add(dms);

          // Set only after a successful load, so the child view models see a populated Item.
          DetailViewModel.MainViewModel = this;
          DmsViewModel.MainViewModel = this;

          RaisePropertyChanged("Item");
        }
        catch (Exception e)
        {
          HandleException(e, isNew);
        }
        finally
        {
          IsLoading = false;
        }
      };

      IsLoading = true;

      run();
    }

    public HistoryDetailEntity Item { get; private set; }

    public bool Changed
    {
      // Reads Item, so it is only usable once Refresh has loaded it.
      get { return Item.Changed; }
    }

    public HistoryDetailDetailViewModel DetailViewModel { get; private set; }
    public HistoryDetailDmsViewModel DmsViewModel { get; private set; }

    public void SaveTaskChange(Action done)
    {
      #pragma warning disable 4014
      Action run = async () =>
      {
        try
        {
          await Service.CheckAccessibility();

          // Only Note and Duration are sent; on failure done is skipped and Changed stays set.
          await Service.SaveHistoryDetail(id, Item.Note, Item.Duration);

          Item.Changed = false;
          RaisePropertyChanged("Item");
          done();
        }
        catch (Exception e)
        {
          HandleException(e, false);
        }
        finally
        {
          IsBusy = false;
        }
      };

      IsBusy = true;
      run();
    }

    public void ShowNewTaskRequest()
    {
      // Needs Item loaded, as DocNo and ParentId are read from it.
      ShowViewModelEx<RequestNewTaskViewModel>(new { trId = id, docNo = Item.DocNo, taskParentPartId = Item.ParentId });
    }
  }
}
