/*
 * One selectable part of a task being finished, whose readiness depends on its own flags and on
 * the owning FinishTaskEntity.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System.Xml.Linq;

    public class TaskPartEntity : BaseEntity
    {
        private readonly FinishTaskEntity owner;
        private bool isSelected;

        public TaskPartEntity(FinishTaskEntity owner, XElement row)
        {
            this.owner = owner;
            ID = row.AttributeAsString("ID");
            Name = row.AttributeAsString("Name");
            IsMandatory = row.AttributeAsBool("IsMandatory");
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public bool IsMandatory { get; private set; }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            // The owner is notified as well, so its IsReady is re-read by bound views whenever a
            // part's selection changes.
            set
            {
                isSelected = value;
                OnPropertyChanged("IsReady");
                owner.OnPropertyChanged("IsReady");
            }
        }

        /// <summary>
        /// A part is ready when it is optional, selected, or the owner reports a partial quantity.
        /// </summary>
        public bool IsReady => !IsMandatory || IsSelected || owner.IsPartialQuantity;
    }
}
