/*
 * Holds one maintenance task row that is being cancelled. The constructor copies the attributes of
 * an XML element into read-only display properties. The only value a picker can change is the
 * approval. GetValue("Approval") supplies the prompt listing approver names, and
 * SetValue("Approval") records the person whose BarCode matches the given code. Unlike the finish
 * entity, it keeps no change flag and has no editable lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using MvvmCross.Core.ViewModels;

namespace Lantano.Maintenance.Core.Entities
{
  public class MaintenanceStornoEntity : BaseEntity, IValuePickerSource
  {
    /// <summary>
    /// Stays null until SetValue("Approval") finds a matching approver. Approved, ApproveBy and
    /// ApproveById derive from it.
    /// </summary>
    private Person approveBy;
    private readonly List<Person> approvingPersonList = new List<Person>();

    public MaintenanceStornoEntity(XElement row, Action<string> showViewModel)
    {
      var id = row.AttributeAsString("ID");
      ID = id;

      DocNo = row.AttributeAsString("DocNo");
      Priority = row.AttributeAsInt("Priority");
      PriorityText = row.AttributeAsString("PriorityText");

      // Without a deadline a fixed placeholder is shown and DeadlineAndDowntime stays null.
      // Otherwise the downtime, when present, follows after a comma.
      var deadline = row.AttributeAsDateTimeString("Deadline");
      if (string.IsNullOrEmpty(deadline))
        Deadline = "neurčeno";
      else
      {
        Deadline = deadline;
        DeadlineAndDowntime = Deadline;
        var downtime = row.AttributeAsString("Downtime");
        if (!string.IsNullOrEmpty(downtime))
          DeadlineAndDowntime += ", " + downtime;
      }

      StartTime = row.AttributeAsDateTimeString("StartTime");
      CirPath = row.AttributeAsString("CirPath");
      CirTask = row.AttributeAsString("CirTask");
      Failure = row.AttributeAsInt("Failure");

      WorkTypeChar = row.AttributeAsString("WorkTypeChar");

      // The reason, when present, is joined to the work type with a comma. For example, type T and
      // reason R give "T, R".
      WorkTypeAndReason = row.AttributeAsString("WorkType");
      var workReason = row.AttributeAsString("WorkReason");
      if (!string.IsNullOrEmpty(workReason))
        WorkTypeAndReason += ", " + workReason;

      Who = row.AttributeAsString("Who");
      Whom = row.AttributeAsString("Whom");
      Coaction = row.AttributeAsString("Coaction");

      // Created always contains the ", " separator. Updated stays null when WhenUpdated is empty.
      Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");

      var updated = row.AttributeAsDateTimeString("WhenUpdated");
      if (!string.IsNullOrEmpty(updated))
        Updated = updated + ", " + row.AttributeAsString("WhoUpdated");

      UndefCat = row.AttributeAsString("UndefCatName");

      DocGroup = row.AttributeAsString("DocGroup");

      Quantity = row.AttributeAsInt("Quantity");

      var info = row.AttributeAsString("Info");
      if (string.IsNullOrEmpty(info))
        Info = "žádná data k zobrazení";
      else
        Info = info;

      // The parsed amount is rounded to int and followed by its unit, so 2.6 with unit "ks" gives
      // "3 ks". Without CatQty the text stays null.
      var catQty = row.AttributeAsString("CatQty");
      if (!string.IsNullOrEmpty(catQty))
        CatQuantityText = string.Format("{0} {1}", Convert.ToInt32(CoreUtils.StringToDouble(catQty, 0)), row.AttributeAsString("CatQtyUom"));

      HasCoaction = row.AttributeAsBool("HasCoaction");

      TaskId = row.AttributeAsString("TaskID");

      ApproveNeeded = row.AttributeAsBool("ApproveStorno");

      // The command captures the local id rather than the property.
      ShowDetailCommand = new MvxCommand(() => showViewModel(id));
    }

    public string ID { get; private set; }

    public string DocNo { get; private set; }

    public int Priority { get; private set; }

    public string PriorityText { get; private set; }

    public string Deadline { get; private set; }

    public string DeadlineAndDowntime { get; private set; }

    public string StartTime { get; private set; }

    public string CirPath { get; private set; }

    public string CirTask { get; private set; }

    public string WorkTypeAndReason { get; private set; }

    public string WorkTypeChar { get; private set; }

    public int Failure { get; private set; }

    public string Who { get; private set; }

    public string Whom { get; private set; }

    public string Created { get; private set; }

    public string Updated { get; private set; }

    public string UndefCat { get; private set; }

    public string DocGroup { get; private set; }

    public string Info { get; private set; }

    public int Quantity { get; private set; }

    public string CatQuantityText { get; private set; }

    public string Coaction { get; private set; }

    public bool HasCoaction { get; private set; }

    public string TaskId { get; private set; }

    public bool ApproveNeeded { get; private set; }

    public bool Approved => approveBy != null;

    /// <summary>
    /// Before approval this lists all possible approvers, comma-separated. Afterwards it is the
    /// approver's name.
    /// </summary>
    public string ApproveBy => approveBy == null ? string.Join(", ", approvingPersonList.Select(p => p.Name)) : approveBy.Name;

    public string ApproveById => approveBy?.ID;

    public List<Person> ApprovingPersonList => approvingPersonList;

    public ICommand ShowDetailCommand { get; private set; }

    /// <summary>
    /// Only the case-insensitive name "Approval" returns a value, the prompt listing approver
    /// names. Every other name returns null.
    /// </summary>
    public object GetValue(string valueName)
    {
      if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
        return "Přiložte NFC tag jedné z těchto osob:\r\n" + string.Join(", ", approvingPersonList.Select(p => p.Name));

      return null;
    }

    public void SetValueByCode(string valueName, string code, System.Action<ValuePickerResult> done) { }

    /// <summary>
    /// An unmatched approval code returns failure and leaves approveBy unchanged. Any name other
    /// than "Approval" returns success without doing anything.
    /// </summary>
    public ValuePickerResult SetValue(string valueName, object value)
    {
      if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
      {
        var code = (string)value;
        // The approver is found by exact BarCode equality, and the first match wins.
        var person = approvingPersonList.Where(p => p.BarCode == code).FirstOrDefault();
        if (person == null)
          return new ValuePickerResult(false, "Přiložený kód není od žádné ze schvalujících osob");

        approveBy = person;
        OnPropertyChanged(nameof(Approved));
        OnPropertyChanged(nameof(ApproveBy));
        // Raised by a literal name rather than nameof.
        OnPropertyChanged("IsReady");
      }

      return new ValuePickerResult(true, "");
    }
  }
}
