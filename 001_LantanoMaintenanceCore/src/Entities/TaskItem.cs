/*
 * A task item read from an XML row that adds a path, an approver and an initially empty list of
 * approving persons.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    public class TaskItem : Item
    {
        internal TaskItem(XElement row) : base(row)
        {
            Path = row.AttributeAsString("Path");
        }

        public List<Person> ApprovingPersonList { get; } = new List<Person>();

        public string Path { get; private set; }

        /// <summary>
        /// Name first, then the path in parentheses, for example "Pump (Hall A)".
        /// </summary>
        public string PathAndTask => $"{Name} ({Path})";

        public Person ApprovedBy { get; set; }
    }
}
