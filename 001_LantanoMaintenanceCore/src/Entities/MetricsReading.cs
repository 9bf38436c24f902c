namespace Lantano.Maintenance.Core.Entities
{
    /// <summary>
    /// A meter reading or measurement taken when a task is finished. The picker sets Value and
    /// Reset directly; Value stays empty until entered.
    /// </summary>
    public class MetricsReading
    {
        public MetricsReading(string uom, string taskId, bool isReading, bool isRankReading = false)
        {
            Uom = uom;
            TaskId = taskId;
            IsReading = isReading;
            IsRankReading = isRankReading;
        }

        public string Uom { get; }

        public string TaskId { get; }

        /// <summary>
        /// A counter reading; unless it is a rank reading it may not drop below PrevValue.
        /// </summary>
        public bool IsReading { get; }

        public bool IsRankReading { get; }

        public double? Value { get; set; }

        public double PrevValue { get; set; }

        /// <summary>
        /// The counter was reset, so the value starts again from zero.
        /// </summary>
        public bool Reset { get; set; }

        public bool IsValueEmpty => !Value.HasValue;
    }
}
