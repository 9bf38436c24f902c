/*
 * Read-only list row for one downtime record, copied from a service row once in the constructor.
 * FromTillText joins both times as day.month.year hours:minutes with " - " between them.
 * ShowDetailCommand passes the row's ID to the showViewModel callback.
 */
using System.Windows.Input;
using System.Xml.Linq;
using MvvmCross.Core.ViewModels;

namespace Lantano.Maintenance.Core.Entities
{
    public class DowntimeEntity : BaseEntity
    {
        public DowntimeEntity(XElement row, System.Action<string> showViewModel)
        {
            var id = row.AttributeAsString("ID");
            ID = id;
            Node = row.AttributeAsString("Node");
            Subnode = row.AttributeAsString("Subnode");

            FromTime = row.AttributeAsDateTime("FromTime");
            TillTime = row.AttributeAsDateTime("TillTime");
            // Built once here and not recomputed afterwards. FromTime and TillTime are private-set
            // and not changed elsewhere in this class.
            FromTillText = FromTime.ToString("dd.MM.yyyy HH:mm") + " - " + TillTime.ToString("dd.MM.yyyy HH:mm");

            Duration = row.AttributeAsInt("Duration");
            Reason = row.AttributeAsString("Reason");
            ClassifyBy = row.AttributeAsString("ClassifyBy");
            Note = row.AttributeAsString("Note");
            Desc = row.AttributeAsString("Desc");

            // Captures the local id read from the row, which is passed to the callback on each
            // execution.
            ShowDetailCommand = new MvxCommand(() => showViewModel(id));
        }

        public string ID { get; private set; }

        public System.DateTime FromTime { get; private set; }

        public System.DateTime TillTime { get; private set; }

        public string FromTillText { get; private set; }

        public string Node { get; private set; }

        public string Subnode { get; private set; }

        public int Duration { get; private set; }

        public string Reason { get; private set; }

        public string ClassifyBy { get; private set; }

        public string Note { get; private set; }

        public string Desc { get; private set; }

        public ICommand ShowDetailCommand { get; private set; }
    }
}
