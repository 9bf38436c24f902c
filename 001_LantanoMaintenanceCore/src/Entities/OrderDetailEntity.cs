using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lantano.Maintenance.Core.Services;

namespace Lantano.Maintenance.Core.Entities
{
    /// <summary>
    /// Detail of one work order built from a server XML reply; it also answers the NFC approval
    /// picker and the variant list picker by value name.
    /// </summary>
    public class OrderDetailEntity:BaseEntity,IValuePickerSource,IListValuePickerSource
    {
        private Person approveBy;
        private string lastVariant;
        private List<Person> approvingPersonList = new List<Person>();
        private List<Item> variantList=new List<Item>();

        public OrderDetailEntity(string xml)
        {
            // Only the first "row" element under the root is read; a reply without one leaves row
            // null and the first attribute read fails.
            var row = XDocument.Parse(xml).Root.Element("row");
            IsOrder = row.AttributeAsBool("IsOrder");
            TaskID = row.AttributeAsString("TaskID");//GetTimtab ID
            DocNo = row.AttributeAsString("DocNo");
            Priority = row.AttributeAsString("Priority");
            // Deadline and downtime share one display string; downtime is appended after ", " only
            // when present, e.g. deadline then ", 2 h".
            DeadlineAndDowntime = row.AttributeAsDateTimeString("Deadline");
            StartTime = row.AttributeAsDateTimeString("StartTime");
            string s = row.AttributeAsString("Downtime");
            if (!string.IsNullOrEmpty(s))
            {
                DeadlineAndDowntime = DeadlineAndDowntime + ", " + s;
            }
            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");
            WorkTypeAndReason = row.AttributeAsString("WorkType");
            s = row.AttributeAsString("WorkReason");
            if (!string.IsNullOrEmpty(s))
            {
                WorkTypeAndReason = WorkTypeAndReason + ", " + s;
            }
            Who = row.AttributeAsString("Who");
            Whom = row.AttributeAsString("Whom");
            Coaction = row.AttributeAsString("Coaction");
            // The ", " separator is always added, so an empty creation time or author still gives
            // a string with a dangling comma.
            Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");
            s = row.AttributeAsDateTimeString("WhenUpdated");
            // Updated stays null when the server sends no update time, so the screen can tell
            // "never updated" from an empty value.
            if (!string.IsNullOrEmpty(s))
            {
                Updated = s + ", " + row.AttributeAsString("WhoUpdated");
            }
            UndefCat = row.AttributeAsString("UndefCat");
            DocGroup = row.AttributeAsString("DocGroup");
            Quantity = row.AttributeAsInt("Quantity");
            s = row.AttributeAsString("Info");
            // An empty or missing Info becomes a fixed Czech placeholder, so Info is never null or
            // empty.
            if (string.IsNullOrEmpty(s))
            {
                Info = "žádná data k zobrazení";
            }
            else
            {
                Info = s;
            }
            s = row.AttributeAsString("CatQty");
            if (!string.IsNullOrEmpty(s))
            {
                // The category quantity is parsed as a double with fallback 0 and truncated toward
                // zero, e.g. "2.7" with unit "ks" shows "2 ks".
                CatQuantityText = string.Format("{0} {1}", Convert.ToInt32(CoreUtils.StringToDouble(s, 0)), row.AttributeAsString("CatQtyUom"));
            }
            ApproveNeeded = row.AttributeAsBool("ApproveStart");
            IsVariant = row.AttributeAsBool("IsVariant");
            // Kept only to preselect the matching variant when variants are added later through
            // AddVariant.
            lastVariant = row.AttributeAsString("LastVariant");
            ParentCirId=row.AttributeAsString("ParentID");
        }

        public string DocNo { get;private set; }

        public string Priority { get;private set; }

        /// <summary>
        /// deadline nebo doba odstavky
        /// </summary>
        public string DeadlineAndDowntime { get;private set; }
        public string StartTime { get;private set; }
        public string CirPath { get;private set; }
        public string CirTask { get;private set; }
        public string WorkTypeAndReason { get;private set; }
        public string Who { get;private set; }
        public string Whom { get;private set; }

        /// <summary>
        /// Pro ne-koacci je hodnota 0, pro, kterou je koacce je hodnota 1 a pro ty, co se koaci je hodnota 2.
        /// </summary>
        public string Coaction { get;private set; }

        public string Created { get;private set; }
        public string Updated { get;private set; }
        public string UndefCat { get;private set; }
        public string DocGroup { get;private set; }
        public int Quantity { get;private set; }
        public string Info { get;private set; }

        /// <summary>
        /// Vrací text omezující množství v kategorie.
        /// </summary>
        public string CatQuantityText { get;private set; }

        /// <summary>
        /// true - toto je obsahem timtab Cir nebo Cor
        /// Cir - Je třeba získat objednávku z timtab, z této objednávky získat CirPath, CirTask a z CirTask pak tento detail.
        /// Cor - Na objeteních je pak k dispozici rovně CirPath i CirTask.
        /// </summary>
        public bool IsOrder { get; internal set; }

        /// <summary>
        /// Id záznamu v timtab
        /// </summary>
        public string TaskID { get; internal set; }

        /// <summary>
        /// Kruhový příkaz z kterého se duplikuje
        /// </summary>
        public string ParentCirId { get; private set; }

        /// <summary>
        /// Je nastavenou schvalování před zahájením.
        /// </summary>
        public bool ApproveNeeded { get;private set; }

        /// <summary>
        /// Jde o olně přiřaditelný úkol.
        /// </summary>
        public bool IsVariant { get;private set; }

        /// <summary>
        /// Je někynujši schválen
        /// </summary>
        public bool Approved
        {
            // Approval exists only after SetValue matched a scanned code; nothing here clears it
            // again.
            get { return approveBy != null; }
        }

        /// <summary>
        /// Jméno osoby
        /// </summary>
        public string ApproveBy
        {
            // Before approval this lists every allowed approver so the UI can show who may
            // approve; afterwards it shows only the approver.
            get { return approveBy==null?string.Join(", ",approvingPersonList.Select(p=>p.Name)):approveBy.Name; }
        }

        /// <summary>
        /// Ide o osob, které je možné ke schválení.Jsou to ti , co pak mají potomka tohoto Cir úkolu.
        /// </summary>
        public List<Person> ApprovingPersonList
        {
            get { return approvingPersonList; }
        }

        /// <summary>
        /// Variants must be added after construction; the first item whose ID equals the last used
        /// variant becomes selected, unless a selection already exists.
        /// </summary>
        public void AddVariant(Item item)
        {
            variantList.Add(item);
            if (SelectedVariant == null && lastVariant == item.ID)
            {
                SelectedVariant = item;
            }
        }

        /// <summary>
        /// Někdo už přiložil štíček.
        /// </summary>
        public string ApproveById { get
        {
            return approveBy == null ? null : approveBy.ID;
        } }

       

        /// <summary>
        /// Jde o Variant, tj. úkol je variatní a je v CIR.
        /// </summary>
        public bool CanShowVariant { get
        {
            return IsVariant && variantList.Count > 0;
        } }

        /// <summary>
        /// Editace je možná jen u objednávek
        /// </summary>
        public bool CanEditVariant { get
        {
            // Variants are shown for any variant task but can be changed only on orders.
            return IsVariant && variantList.Count > 0 && IsOrder;
        } }

        public Item SelectedVariant { get; set; }

        #region IValuePickerSource

        public object GetValue(string valueName)
        {
            if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Prompt shown while waiting for a tag, listing the names of all allowed
                // approvers.
                return "Přiložte NFC tag jedné z těchto osob:\r\n" + string.Join(", ", approvingPersonList.Select(p => p.Name));
            }

            return null;
        }

        public void SetValueByCode(string valueName, string code, System.Action<ValuePickerResult> done) { }

        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
            {
                //value je kod
                var code = (string)value;

                // The scanned value is matched exactly against each person's BarCode; the first
                // match wins if codes repeat.
                Person person = approvingPersonList.Where(p => p.BarCode == code).FirstOrDefault();
                if (person == null)
                {
                    // A failed scan keeps any earlier approver unchanged.
                    return new ValuePickerResult(false, "Přiložený kód není od žádné ze schvalujících osob");
                }
                approveBy = person;
                // These notifications refresh the bindings that depend on approveBy; IsReady is
                // raised but defined elsewhere.
                OnPropertyChanged("Approved");
                OnPropertyChanged("ApproveBy");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A value that is not an Item clears the selection instead of throwing.
                SelectedVariant =value as Item;
                OnPropertyChanged("SelectedVariant");
            }

            // Unknown value names also report success without changing anything.
            return new ValuePickerResult(true, "");
        }

        #endregion

        #region IListValuePickerSource
        System.Collections.IList IListValuePickerSource.GetItemsSource(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The live list is returned, so the picker sees variants added later.
                return variantList;
            }

            return null;
        }

        string IListValuePickerSource.GetDisplayMemberPath(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The picker shows each variant by its Name property.
                return "Name";
            }

            return string.Empty;
        }

        #endregion
    }
}
