/*
 * Read-only list row built from one service row, with every field copied once in the constructor.
 * ErrorTimeText is fixed as hours and minutes at that point. ShowDetailCommand hands the row's ID
 * to the showViewModel callback so its detail can be opened.
 */
using System.Windows.Input;
using System.Xml.Linq;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;

namespace Lantano.Maintenance.Core.Entities
{
    public class CriticalEntity : BaseEntity
    {
        public CriticalEntity(XElement row, System.Action<string> showViewModel)
        {
            var id = row.AttributeAsString("ID");
            ID = id;
            Machine = row.AttributeAsString("Machine");
            Shift = row.AttributeAsString("Shift");
            ErrorTime = row.AttributeAsDateTime("ErrorTime");
            ErrorTimeText = ErrorTime.ToString("HH:mm");
            ReportedBy = row.AttributeAsString("ReportedBy");
            ErrorType = row.AttributeAsString("ErrorType");
            Comment = row.AttributeAsString("Comment");
            // The lambda captures the local id rather than the property, so the command always
            // passes the ID read from the row.
            ShowDetailCommand = new MvxCommand(() => showViewModel(id));
        }

        public string ID { get; private set; }

        public string Machine { get; private set; }

        public string Shift { get; private set; }

        public System.DateTime ErrorTime { get; private set; }

        public string ErrorTimeText { get; private set; }

        public string ReportedBy { get; private set; }

        public string ErrorType { get; private set; }

        public string Comment { get; private set; }

        public ICommand ShowDetailCommand { get; private set; }
    }
}
