/*
 * Backs a form for entering a new downtime record: it loads the reason and classification choices,
 * holds the values the user picks, and submits them. Refresh fills the two choice lists and sets
 * both times to now, but only on a first showing. A picker reads and writes fields by name through
 * GetValue and SetValue, and gets list choices from GetItemsSource and GetDisplayMemberPath.
 * Picking a node or subnode starts an asynchronous lookup of its path text. CreateNewDowntime
 * sends the fields to the service, clears them and calls back on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lantano.Maintenance.Core.ViewModels
{
  public class DowntimeNewViewModel : BaseViewModel, IValuePickerSource, IListValuePickerSource
  {
    /// <summary>
    /// Filled by Refresh with one Item per entry from the service, and handed out by reference
    /// through GetItemsSource for Reason.
    /// </summary>
    private readonly List<Entities.Item> reasonList = new List<Entities.Item>();
    private readonly List<Entities.Item> classifyByList = new List<Entities.Item>();

    /// <summary>
    /// When isNew is false nothing is loaded and the current field values stay as they are.
    /// </summary>
    public override void Refresh(bool isNew)
    {
      if (!isNew)
        return;

      // refresh data
      async void action()
      {
        try
        {
          // If the access check throws, neither list is filled and both times keep their previous
          // values.
          await Service.CheckAccessibility();
          var items = await Service.GetDowntimeReasonList();
          foreach (var item in items)
            reasonList.Add(new Entities.Item(item));

          items = await Service.GetClassifyByList();
          foreach (var item in items)
            classifyByList.Add(new Entities.Item(item));

          FromTime = DateTime.Now;
          TillTime = DateTime.Now;

          // Notifies every field, including the ones not assigned here, so bindings re-read the
          // whole form after loading.
          RaisePropertyChanged(nameof(FromTime));
          RaisePropertyChanged(nameof(FromTimeText));
          RaisePropertyChanged(nameof(TillTime));
          RaisePropertyChanged(nameof(TillTimeText));
          RaisePropertyChanged(nameof(NodeId));
          RaisePropertyChanged(nameof(NodeName));
          RaisePropertyChanged(nameof(SubnodeId));
          RaisePropertyChanged(nameof(SubnodeName));
          RaisePropertyChanged(nameof(Reason));
          RaisePropertyChanged(nameof(ClassifyBy));
          RaisePropertyChanged(nameof(Note));
        }
        catch (Exception e)
        {
          HandleException(e, isNew);
        }
        finally
        {
          // Clears the loading state whether the load succeeded or failed.
          IsLoading = false;
        }
      }

      // Set before action() runs, so the loading state is already visible when the first await
      // yields.
      IsLoading = true;

      action();
    }


    public DateTime FromTime { get; private set; }
    public string FromTimeText => FromTime.ToString("dd.MM.yyyy HH:mm");
    public DateTime TillTime { get; private set; }
    public string TillTimeText => TillTime.ToString("dd.MM.yyyy HH:mm");
    public string NodeId { get; private set; }
    public string NodeName { get; private set; }
    public string SubnodeId { get; private set; }
    public string SubnodeName { get; private set; }
    public Entities.Item Reason { get; private set; }
    public Entities.Item ClassifyBy { get; private set; }
    public string Note { get; private set; }

    public bool Changed { get; private set; }

    public bool IsReady => FromTime != null && TillTime != null && NodeId != null;

    /// <summary>
    /// successed is called only after both the service call and the reset succeed; on failure the
    /// fields keep their values.
    /// </summary>
    public void CreateNewDowntime(Action successed)
    {
      async void action()
      {
        try
        {
          await Service.CheckAccessibility();

          // Reason and ClassifyBy are optional, so their IDs are sent as null when nothing was
          // picked.
          await Service.CreateNewDowntime(FromTime, TillTime, NodeId, SubnodeId,
            Reason?.ID, ClassifyBy?.ID, Note, Settings.UserName);

          // Leaves the form in the same state Refresh sets up, so another downtime can be entered
          // at once.
          FromTime = DateTime.Now;
          TillTime = DateTime.Now;
          NodeId = null;
          NodeName = null;
          SubnodeId = null;
          SubnodeName = null;
          Reason = null;
          ClassifyBy = null;
          Note = null;

          RaisePropertyChanged(nameof(FromTime));
          RaisePropertyChanged(nameof(FromTimeText));
          RaisePropertyChanged(nameof(TillTime));
          RaisePropertyChanged(nameof(TillTimeText));
          RaisePropertyChanged(nameof(NodeId));
          RaisePropertyChanged(nameof(NodeName));
          RaisePropertyChanged(nameof(SubnodeId));
          RaisePropertyChanged(nameof(SubnodeName));
          RaisePropertyChanged(nameof(Reason));
          RaisePropertyChanged(nameof(ClassifyBy));
          RaisePropertyChanged(nameof(Note));

          successed();
        }
        catch (Exception e)
        {
          // Passes false here, whereas Refresh passes its own isNew flag.
          HandleException(e, false);
        }
        finally
        {
          IsBusy = false;
        }
      }

      // Submission is marked with IsBusy rather than IsLoading, and cleared in the finally block.
      IsBusy = true;

      action();
    }


    #region IValuePickerSource implementation

    /// <summary>
    /// Names match ignoring case, so "fromtime" returns FromTime; Reason, ClassifyBy and any other
    /// name return null.
    /// </summary>
    public object GetValue(string valueName)
    {
      if (string.Compare(valueName, nameof(FromTime), StringComparison.OrdinalIgnoreCase) == 0)
        return FromTime;

      if (string.Compare(valueName, nameof(TillTime), StringComparison.OrdinalIgnoreCase) == 0)
        return TillTime;

      if (string.Compare(valueName, nameof(Note), StringComparison.OrdinalIgnoreCase) == 0)
        return Note;

      if (string.Compare(valueName, nameof(NodeId), StringComparison.OrdinalIgnoreCase) == 0)
        return NodeId;

      if (string.Compare(valueName, nameof(SubnodeId), StringComparison.OrdinalIgnoreCase) == 0)
        return SubnodeId;

      return null;
    }

    /// <summary>
    /// A null or wrongly typed value makes the cast in the matching branch throw; a name that
    /// matches no branch still sets Changed and reports success.
    /// </summary>
    public ValuePickerResult SetValue(string valueName, object value)
    {
      if (string.Compare(valueName, nameof(FromTime), StringComparison.OrdinalIgnoreCase) == 0)
      {
        FromTime = (DateTime)value;

        RaisePropertyChanged(nameof(FromTime));
        RaisePropertyChanged(nameof(FromTimeText));
      }
      else if (string.Compare(valueName, nameof(TillTime), StringComparison.OrdinalIgnoreCase) == 0)
      {
        TillTime = (DateTime)value;

        RaisePropertyChanged(nameof(TillTime));
        RaisePropertyChanged(nameof(TillTimeText));
      }
      else if (string.Compare(valueName, nameof(NodeId), StringComparison.OrdinalIgnoreCase) == 0)
      {
        // The subnode is cleared only when the node actually differs, so picking the same node
        // again keeps the subnode but still looks up the path again.
        if (NodeId != (string)value)
        {
          SubnodeId = null;
          SubnodeName = null;
        }

        NodeId = (string)value;

        RaisePropertyChanged(nameof(NodeId));
        RaisePropertyChanged(nameof(SubnodeId));
        RaisePropertyChanged(nameof(SubnodeName));

        // The node asked for is kept, so a lookup that a later pick overtook does not set the name.
        string nodeId = NodeId;

        async void action()
        {
          try
          {
            await Service.CheckAccessibility();

            string path = await Service.GetNodePath(nodeId, null);
            if (nodeId != NodeId) return;
            NodeName = path;
            RaisePropertyChanged(nameof(NodeName));
          }
          catch (Exception e)
          {
            // A failed lookup is shown, since NodeName still holds the previous node's path.
            HandleException(e, false);
          }
          finally
          {
            IsLoading = false;
          }
        }

        IsLoading = true;

        action();
      }
      else if (string.Compare(valueName, nameof(SubnodeId), StringComparison.OrdinalIgnoreCase) == 0)
      {
        // Unlike the node branch, nothing else is cleared and nothing stops an earlier lookup from
        // writing SubnodeName after a later pick.
        SubnodeId = (string)value;

        RaisePropertyChanged(nameof(SubnodeId));

        async void action()
        {
          try
          {
            await Service.CheckAccessibility();

            // NodeId and SubnodeId are read after the access check finishes, so the values current
            // at that moment are used.
            string path = await Service.GetNodePath(NodeId, SubnodeId);
            SubnodeName = path;
            RaisePropertyChanged(nameof(SubnodeName));
          }
          catch (Exception e)
          {
            HandleException(e, false);
          }
          finally
          {
            IsLoading = false;
          }
        }

        IsLoading = true;

        action();
      }
      else if (string.Compare(valueName, nameof(Reason), StringComparison.OrdinalIgnoreCase) == 0)
      {
        Reason = (Entities.Item)value;

        RaisePropertyChanged(nameof(Reason));
      }
      else  if (string.Compare(valueName, nameof(ClassifyBy), StringComparison.OrdinalIgnoreCase) == 0)
      {
        ClassifyBy = (Entities.Item)value;

        RaisePropertyChanged(nameof(ClassifyBy));
      }
      else if (string.Compare(valueName, nameof(Note), StringComparison.OrdinalIgnoreCase) == 0)
      {
        Note = (string)value;

        RaisePropertyChanged(nameof(Note));
      }

      // Set on every call, even when the value is unchanged; nothing in this class resets it.
      Changed = true;

      RaisePropertyChanged(nameof(Changed));

      // Always reports success with an empty message, whatever the name or value was.
      return new ValuePickerResult(true, "");
    }

    public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
    {

    }

    #endregion


    #region IListValuePickerSource implementation

    /// <summary>
    /// Only Reason and ClassifyBy have lists, and both are empty until Refresh has loaded them.
    /// </summary>
    public IList GetItemsSource(string valueName)
    {
      if (string.Compare(valueName, nameof(Reason), StringComparison.OrdinalIgnoreCase) == 0)
        return reasonList;

      if (string.Compare(valueName, nameof(ClassifyBy), StringComparison.OrdinalIgnoreCase) == 0)
        return classifyByList;
    
      return null;
    }

    /// <summary>
    /// Both lists show Item.Name; any other name gives an empty string, not null.
    /// </summary>
    public string GetDisplayMemberPath(string valueName)
    {
      if (string.Compare(valueName, nameof(Reason), StringComparison.OrdinalIgnoreCase) == 0)
        return nameof(Entities.Item.Name);

      if (string.Compare(valueName, nameof(ClassifyBy), StringComparison.OrdinalIgnoreCase) == 0)
        return nameof(Entities.Item.Name);

      return string.Empty;
    }

    #endregion
  }
}
