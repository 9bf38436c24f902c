/*
 * Reads the counters and the production flag from the attributes of one XML row into read-only
 * properties. Values are set once in the constructor and raise no change notifications, so a fresh
 * instance is needed to show new figures.
 */
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    class StartInfoEntity : BaseEntity
    {
        public StartInfoEntity(XElement row)
        {

            this.OrderCount = row.AttributeAsInt("OrderCount");
            this.ReportCount = row.AttributeAsInt("ReportCount");
            this.StartedCount = row.AttributeAsInt("StartedCount");
            this.RequestCount = row.AttributeAsInt("RequestCount");
            this.CriticalCount = row.AttributeAsInt("CriticalCount");
            this.DowntimeCount = row.AttributeAsInt("DowntimeCount");
            this.IsProduction = row.AttributeAsBool("IsProduction");
        }

        public int RequestCount { get; private set; }
        public int OrderCount { get; private set; }
        public int ReportCount { get; private set; }
        public int StartedCount { get; private set; }
        public int CriticalCount { get; private set; }
        public int DowntimeCount { get; private set; }
        public bool IsProduction { get; private set; }
    }
}
