/*
 * Holds one maintenance task row that is being finished. The constructor copies the attributes of
 * an XML element into display properties and the starting edit state. A picker UI then reads and
 * writes values by name through GetValue, SetValue and the list-source methods. BindSelectedReason
 * and BindSelectedVariant match stored IDs against the reason and variant lists, so they only have
 * an effect after those lists are filled. IsReady combines the variant, part, metrics, reason,
 * related-task and approval conditions into one gate. Changed covers edits made through setters
 * and SetValue, and edits in related tasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using MvvmCross.Core.ViewModels;

namespace Lantano.Maintenance.Core.Entities
{
  public class MaintenanceFinishEntity : BaseEntity, IDurationHolder, IValuePickerSource, IListValuePickerSource
  {
    /// <summary>
    /// Together with isCatQuantity, this flag controls IsCatQuantityEditable. It also feeds
    /// IsUndefStockTask.
    /// </summary>
    private bool isStockTask;
    private bool isCatQuantity;

    /// <summary>
    /// Set by the Duration and Price setters and by every successful SetValue. It is cleared at the
    /// end of the constructor.
    /// </summary>
    private bool changed;

    /// <summary>
    /// Stays null until SetValue("Approval") finds a person whose BarCode matches. Approved,
    /// ApproveBy, ApproveById and IsReady all read it.
    /// </summary>
    private Person approveBy;
    private readonly List<Person> approvingPersonList = new List<Person>();

    /// <summary>
    /// The reason ID as read from the row. BindSelectedReason uses it to pick the matching item
    /// from workReasonList.
    /// </summary>
    private string workReasonID;
    private Item workReason;
    private readonly List<Item> workReasonList = new List<Item>();

    private TimeSpan duration;

    /// <summary>
    /// When this is null, DurationName shows no price part.
    /// </summary>
    private int? price;

    private readonly List<int> quantityList = new List<int>();
    /// <summary>
    /// The Quantity read from the row. IsCatQuantityEditable and the QuantityList branch of
    /// SetValue compare the current Quantity against it.
    /// </summary>
    private int topQuantity;

    private readonly List<Item> variantList = new List<Item>();
    /// <summary>
    /// The preferred variant ID for BindSelectedVariant. If it is empty, TaskId is used instead.
    /// </summary>
    private string lastVariant;

    private readonly List<RelatedTaskEntity> relatedTaskList = new List<RelatedTaskEntity>();
    private DefinedPartEntity definedPartItem;

    public MaintenanceFinishEntity(XElement row, Action<string> showViewModel)
    {
      // The ID is copied into a local so the command lambda captures a plain string.
      var id = row.AttributeAsString("ID");
      ID = id;
      ShowDetailCommand = new MvxCommand(() => showViewModel(id));

      DocNo = row.AttributeAsString("DocNo");
      Priority = row.AttributeAsInt("Priority");
      PriorityText = row.AttributeAsString("PriorityText");

      var deadline = row.AttributeAsDateTimeString("Deadline");
      // Without a deadline a fixed placeholder is shown and DeadlineAndDowntime stays null. With
      // one, the downtime is appended after a comma, so deadline D and downtime X give "D, X".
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
      IsCoaction = row.AttributeAsBool("IsCoaction");
      // IsCoaction is assigned first because IsReasonMandatory, IsVariant and IsMetricsReading are
      // all forced to false for a coaction row.
      IsReasonMandatory = row.AttributeAsBool("IsReasonMandatory") && !IsCoaction;

      WorkTypeChar = row.AttributeAsString("WorkTypeChar");
      WorkTypeName = row.AttributeAsString("WorkType");

      workReasonID = row.AttributeAsString("WorkReasonID");

      Who = row.AttributeAsString("Who");
      Whom = row.AttributeAsString("Whom");
      Coaction = row.AttributeAsString("Coaction");

      // Created always contains the ", " separator. Updated stays null when WhenUpdated is empty.
      Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");

      var updated = row.AttributeAsDateTimeString("WhenUpdated");
      if (!string.IsNullOrEmpty(updated))
        Updated = updated + ", " + row.AttributeAsString("WhoUpdated");

      DocGroup = row.AttributeAsString("DocGroup");

      isStockTask = row.AttributeAsBool("IsStockTask");
      isCatQuantity = row.AttributeAsBool("IsCatQuantity");

      IsUndefPart = row.AttributeAsBool("IsUndefPart");

      var catQty = row.AttributeAsString("CatQty");
      // IsUndefStockTask reads IsUndefPart and isStockTask, so both must be assigned above this
      // line. An undefined stock-task part gets a quantity even without CatQty. The parsed value
      // is rounded by Convert.ToInt32, so 2.6 becomes 3, and CatQuantity starts at that maximum.
      // Otherwise CatQuantity stays null, which hides it through IsCatQuantityVisible.
      if (!string.IsNullOrEmpty(catQty) || IsUndefStockTask)
      {
        CatQuantityMax = Convert.ToInt32(CoreUtils.StringToDouble(catQty, 1));
        CatQuantity = CatQuantityMax;
        CatQtyUom = row.AttributeAsString("CatQtyUom");
      }
      TaskId = row.AttributeAsString("TaskID");
      ParentCirId = row.AttributeAsString("ParentID");

      var info = row.AttributeAsString("Info");
      if (string.IsNullOrEmpty(info))
        Info = "žádná data k zobrazení";
      else
        Info = info;

      IsVariant = row.AttributeAsBool("IsVariant") && !IsCoaction;
      lastVariant = row.AttributeAsString("LastVariant");

      Quantity = row.AttributeAsInt("Quantity");
      topQuantity = Quantity;
      // The list holds multiples of 10 up to Quantity. For example, 25 gives 0, 10, 20; 30 gives
      // 0, 10, 20, 30; 0 gives just 0; a negative quantity leaves it empty.
      for (var i = 0; i <= Quantity; i += 10)
      {
        quantityList.Add(i);
      }

      // The part is written straight to the field, so no IsReady notification is raised during
      // construction.
      var definedPartID = row.AttributeAsString("UndefCatID");
      if (!string.IsNullOrEmpty(definedPartID))
        definedPartItem = new DefinedPartEntity(definedPartID, row.AttributeAsString("UndefCatName"));

      // The metrics item is created exactly when IsMetricsReading is true. IsReady relies on this
      // when it dereferences MetricsReadingItem. The last argument is true only for the
      // IsMetricsReading attribute, not for IsMeasurement alone.
      IsMetricsReading = (row.AttributeAsBool("IsMetricsReading") || row.AttributeAsBool("IsMeasurement")) && !IsCoaction;
      if (IsMetricsReading)
        MetricsReadingItem = new MetricsReading(row.AttributeAsString("MetricsUom"), TaskId, row.AttributeAsBool("IsMetricsReading"));

      ApproveNeeded = row.AttributeAsBool("ApproveFinish");

      // Ensures a freshly loaded row reports no changes of its own.
      changed = false;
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

    public string WorkTypeChar { get; private set; }

    public string WorkTypeName { get; private set; }

    public bool IsReasonMandatory { get; private set; }

    public int Failure { get; private set; }

    public string Who { get; private set; }

    public string Whom { get; private set; }

    public string Created { get; private set; }

    public string Updated { get; private set; }

    public string DocGroup { get; private set; }

    public string TaskId { get; private set; }

    public string ParentCirId { get; private set; }

    public string Info { get; private set; }

    public string Note { get; set; }
    
    /// <summary>
    /// True if this entity was edited or if any related task reports a change.
    /// </summary>
    public bool Changed => changed || relatedTaskList.Any(r => r.Changed);

    public bool IsCoaction { get; private set; }

    public string Coaction { get; private set; }

    public bool ApproveNeeded { get; private set; }

    public bool Approved => approveBy != null;

    /// <summary>
    /// Before approval this lists the names of all possible approvers, comma-separated. After
    /// approval it is the approver's name.
    /// </summary>
    public string ApproveBy => approveBy == null ? string.Join(", ", approvingPersonList.Select(p => p.Name)) : approveBy.Name;

    public string ApproveById => approveBy?.ID;

    public List<Person> ApprovingPersonList => approvingPersonList;

    public ICommand ShowDetailCommand { get; private set; }
    
    public List<Item> WorkReasonList => workReasonList;

    /// <summary>
    /// The setter only raises IsReady. The SetValue path is what marks the entity as changed.
    /// </summary>
    public Item WorkReason
    {
      get { return workReason; }
      set
      {
        workReason = value;
        OnPropertyChanged(nameof(IsReady));
      }
    }

    /// <summary>
    /// Compares IDs case-insensitively and takes the first match. If workReasonID is empty or
    /// nothing matches, WorkReason is left unchanged.
    /// </summary>
    internal void BindSelectedReason()
    {
      if (string.IsNullOrEmpty(workReasonID))
        return;
      foreach (var item in workReasonList)
      {
        if (string.Compare(workReasonID, item.ID, StringComparison.OrdinalIgnoreCase) != 0)
          continue;

        WorkReason = item;
        return;
      }
    }

    /// <summary>
    /// Every assignment is passed through GetCheckedDuration and marks the entity changed, even
    /// when the value is the same.
    /// </summary>
    public TimeSpan Duration
    {
      get { return duration; }
      set
      {
        duration = GetCheckedDuration(value);
        changed = true;
        OnPropertyChanged(nameof(Duration));
      }
    }

    /// <summary>
    /// For an undefined stock part, the text from the last '(' of the part name is added on a new
    /// line. For example, "Part (A1)" adds "(A1)". A price of 150 then appends " (150 Kč)".
    /// </summary>
    public string DurationName
    {
      get
      {
        var name = "";

        if (IsUndefStockTask && DefinedPartItem != null)
        {
          var i = DefinedPartItem.Name.LastIndexOf('(');
          if (i >= 0)
            name = "\r\n" + DefinedPartItem.Name.Substring(i).Trim();
        }

        return CirTask + name + (!price.HasValue ? "" : string.Format(" ({0} Kč)", price.Value));
      }
    }

    /// <summary>
    /// Convert.ToInt32 rounds to the nearest whole minute, with ties going to even. So 29 s (0.48
    /// min) and 30 s (0.5 min) both round to 0 and become 1 minute, while 90 s (1.5 min) rounds to
    /// 2 and is kept as is. Small negative spans also become 1 minute.
    /// </summary>
    private TimeSpan GetCheckedDuration(TimeSpan value)
    {
      if (Convert.ToInt32(value.TotalMinutes) == 0)
        return new TimeSpan(0, 1, 0);

      return value;
    }

    /// <summary>
    /// Raises DurationName as well, because that text embeds the price.
    /// </summary>
    public int? Price
    {
      get { return price; }
      set
      {
        price = value;
        changed = true;
        OnPropertyChanged(nameof(Price));
        OnPropertyChanged(nameof(DurationName));
      }
    }

    public int Quantity { get; set; }

    public List<int> QuantityList => quantityList;

    public bool IsVariant { get; private set; }

    /// <summary>
    /// Variant selection is offered only when the row allows variants and at least one variant is
    /// loaded.
    /// </summary>
    public bool CanUseVariant => IsVariant && variantList.Count > 0;

    public object VariantID => SelectedVariant?.ID;

    public List<Item> VariantList => variantList;

    public Item SelectedVariant { get; set; }

    public bool IsQuantityEditable => !IsCoaction;
    
    /// <summary>
    /// Matches IDs with ordinal, case-sensitive equality and takes the first match. If nothing
    /// matches, SelectedVariant keeps its value.
    /// </summary>
    internal void BindSelectedVariant()
    {
      var selVariant = !string.IsNullOrEmpty(lastVariant) ? lastVariant : TaskId;
      foreach (var option in VariantList)
      {
        if (option.ID != selVariant)
          continue;

        SelectedVariant = option;
        return;
      }
    }

    public bool IsMetricsReading { get; private set; }

    public MetricsReading MetricsReadingItem { get; private set; }

    public object MetricsReadingValue => MetricsReadingItem?.Value;

    /// <summary>
    /// False when there is no metrics item.
    /// </summary>
    public bool MetricsReadingReset => MetricsReadingItem != null && MetricsReadingItem.Reset;

    public object CatQuantity { get; set; }

    public int CatQuantityMax { get; private set; }

    public string CatQtyUom { get; private set; }

    /// <summary>
    /// For example, a CatQuantity of 3 with unit "ks" gives "3 ks". A null CatQuantity gives an
    /// empty string.
    /// </summary>
    public string CatQuantityText => CatQuantity == null ? "" : CatQuantity + " " + CatQtyUom;

    public bool IsCatQuantityVisible => CatQuantity != null;

    /// <summary>
    /// For a stock task this is editable for an undefined part, or when quantities are enabled,
    /// CatQuantityMax is positive and Quantity was lowered below its loaded value. For example,
    /// loaded at 30 and set to 20.
    /// </summary>
    public bool IsCatQuantityEditable => isStockTask && (IsUndefPart || (isCatQuantity && topQuantity > Quantity && CatQuantityMax > 0));

    public List<RelatedTaskEntity> RelatedTaskList => relatedTaskList;

    /// <summary>
    /// Rebuilt on every access from the IsRelated flags, so it reflects the current checkboxes.
    /// </summary>
    public List<RelatedTaskEntity> SelectedRelatedTaskList => RelatedTaskList.Where(o => o.IsRelated).ToList();

    public string SelectedRelatedTaskText => string.Join(", ", SelectedRelatedTaskList.Select(o => o.Name));

    /// <summary>
    /// Flattens the duration entries of every selected related task into one list.
    /// </summary>
    public List<IDurationHolder> DurationSelectedRelatedTaskList => SelectedRelatedTaskList.SelectMany(e => e.DurationList).ToList();

    public bool IsUndefPart { get; private set; }

    public bool IsUndefStockTask => IsUndefPart && isStockTask;

    public object DefinedPartID => DefinedPartItem?.ID;

    public DefinedPartEntity DefinedPartItem
    {
      get { return definedPartItem; }
      set
      {
        definedPartItem = value;
        OnPropertyChanged(nameof(IsReady));
      }
    }

    /// <summary>
    /// The checks run in order and the first unmet condition returns false. Approval is checked
    /// last and counts only when ApproveNeeded is set.
    /// </summary>
    public bool IsReady
    {
      get
      {
        if (CanUseVariant && SelectedVariant == null)
          return false;

        if (IsUndefStockTask && DefinedPartItem == null)
          return false;

        if (IsMetricsReading && MetricsReadingItem.IsValueEmpty)
          return false;

        if (IsReasonMandatory && WorkReason == null)
          return false;

        // Any selected related task that is not ready blocks this task.
        if (SelectedRelatedTaskList.Count != 0 && SelectedRelatedTaskList.Count(e => !e.IsReady) != 0)
          return false;
        
        return !ApproveNeeded || approveBy != null;
      }
    }

    /// <summary>
    /// Names are compared case-insensitively. A null CatQuantity returns an empty string,
    /// "Approval" returns the prompt text listing approver names, and an unknown name returns null.
    /// </summary>
    public object GetValue(string valueName)
    {
      if (string.Compare(valueName, nameof(CatQuantity), StringComparison.OrdinalIgnoreCase) == 0)
      {
        if (CatQuantity == null)
          return "";

        return CatQuantity.ToString();
      }

      if (string.Compare(valueName, nameof(Note), StringComparison.OrdinalIgnoreCase) == 0)
        return Note;

      if (string.Compare(valueName, nameof(MetricsReading), StringComparison.OrdinalIgnoreCase) == 0)
        return MetricsReadingItem;

      if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
        return "Přiložte NFC tag jedné z těchto osob:\r\n" + string.Join(", ", approvingPersonList.Select(p => p.Name));

      return null;
    }

    public void SetValueByCode(string valueName, string code, System.Action<ValuePickerResult> done) { }

    /// <summary>
    /// Names are matched case-insensitively. A validation failure returns early and does not set
    /// changed. A successful branch, and also an unknown name, falls through to mark the entity
    /// changed and report success. The MetricsReading branch stores nothing; it only re-raises
    /// IsReady.
    /// </summary>
    public ValuePickerResult SetValue(string valueName, object value)
    {
      if (string.Compare(valueName, nameof(CatQuantity), StringComparison.OrdinalIgnoreCase) == 0)
      {
        int newValue;
        // A non-string value throws InvalidCastException here. A null value just fails TryParse.
        if (!int.TryParse((string)value, out newValue))
          return new ValuePickerResult(false, "neplatná číselná hodnota");

        // For an undefined part only a positive value is accepted, with no upper limit. Otherwise
        // only the maximum is enforced. For example, with a maximum of 5, "7" is rejected.
        if (IsUndefPart && newValue <= 0)
          return new ValuePickerResult(false, "číselná hodnota musí být větší než 0");

        if (!IsUndefPart && newValue > CatQuantityMax)
          return new ValuePickerResult(false, $"maximální číselná hodnota je {CatQuantityMax}");

        CatQuantity = newValue;
      }
      else if (string.Compare(valueName, nameof(Note), StringComparison.OrdinalIgnoreCase) == 0)
        Note = (string)value;

      else if (string.Compare(valueName, nameof(VariantList), StringComparison.OrdinalIgnoreCase) == 0)
        SelectedVariant = value as Item;

      else if (string.Compare(valueName, nameof(QuantityList), StringComparison.OrdinalIgnoreCase) == 0)
      {
        // Unboxing requires a boxed int. Choosing the loaded top quantity again resets CatQuantity
        // to its maximum, except for undefined parts.
        Quantity = (int)value;
        if (Quantity == topQuantity && !IsUndefPart)
          CatQuantity = CatQuantityMax;
      }

      else if (string.Compare(valueName, "DefinedPart", StringComparison.OrdinalIgnoreCase) == 0)
        DefinedPartItem = value as DefinedPartEntity;

      else if (string.Compare(valueName, nameof(MetricsReading), StringComparison.OrdinalIgnoreCase) == 0)
        OnPropertyChanged(nameof(IsReady));

      else if (string.Compare(valueName, nameof(WorkReason), StringComparison.OrdinalIgnoreCase) == 0)
        WorkReason = value as Item;

      else if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
      {
        var code = (string)value;
        // The approver is found by exact BarCode equality, and the first match wins.
        var person = approvingPersonList.Where(p => p.BarCode == code).FirstOrDefault();
        if (person == null)
          return new ValuePickerResult(false, "Přiložený kód není od žádné ze schvalujících osob");

        approveBy = person;
        OnPropertyChanged(nameof(Approved));
        OnPropertyChanged(nameof(ApproveBy));
        OnPropertyChanged(nameof(IsReady));
      }

      // Reached by every successful branch and by unknown names alike.
      changed = true;
      return new ValuePickerResult(true, "");
    }

    /// <summary>
    /// These keys select the lists shown by a list picker. An unknown key returns null.
    /// </summary>
    IList IListValuePickerSource.GetItemsSource(string valueName)
    {
      if (string.Compare(valueName, nameof(VariantList), StringComparison.OrdinalIgnoreCase) == 0)
        return VariantList;

      if (string.Compare(valueName, nameof(QuantityList), StringComparison.OrdinalIgnoreCase) == 0)
        return QuantityList;

      if (string.Compare(valueName, nameof(WorkReason), StringComparison.OrdinalIgnoreCase) == 0)
        return workReasonList;

      return null;
    }

    /// <summary>
    /// The quantity list holds plain ints, so an empty path displays the values themselves. An
    /// unknown key returns an empty string.
    /// </summary>
    string IListValuePickerSource.GetDisplayMemberPath(string valueName)
    {
      if (string.Compare(valueName, nameof(VariantList), StringComparison.OrdinalIgnoreCase) == 0)
        return nameof(Item.Name);

      if (string.Compare(valueName, nameof(QuantityList), StringComparison.OrdinalIgnoreCase) == 0)
        return "";

      if (string.Compare(valueName, nameof(WorkReason), StringComparison.OrdinalIgnoreCase) == 0)
        return nameof(Item.Name);

      return string.Empty;
    }
  }
}
