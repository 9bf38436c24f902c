/*
 * Spreads a fixed total of minutes evenly over finish tasks and their selected related tasks. Each
 * task and its DurationSelectedRelatedTaskList go into one flat list, and every entry gets the
 * same whole-minute duration. TotalDurationText and FinishAllowed re-sum those durations on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    public class DurationGroupEntity : BaseEntity
    {
        private readonly int durationTotalMinutes;
        private readonly List<IDurationHolder> durationItems = new List<IDurationHolder>();

        public DurationGroupEntity(string groupName, int durationTotalMinutes, List<FinishTaskEntity> items)
        {
            GroupName = groupName;
            this.durationTotalMinutes = durationTotalMinutes;

            foreach (var item in items)
            {
                durationItems.Add(item);
                durationItems.AddRange(item.DurationSelectedRelatedTaskList);
            }

            // An empty item list divides by zero, so minutesPerItem becomes infinity or NaN and the
            // FromMinutes call throws.
            double minutesPerItem = (double)this.durationTotalMinutes / durationItems.Count;
            // Floors to whole minutes with a minimum of 1. For example, 100 minutes over 3 entries
            // gives 33 each (99 in all), and 2 minutes over 5 entries gives 1 each (5 in all).
            minutesPerItem = minutesPerItem < 1 ? 1 : Math.Floor(minutesPerItem);

            foreach (var item in durationItems)
                item.Duration = TimeSpan.FromMinutes(minutesPerItem);

            // Only the top-level tasks are exposed here. Related tasks count in the durations but
            // are not listed.
            ListItems = items;
        }

        public string GroupName { get; private set; }

        public List<FinishTaskEntity> ListItems { get; private set; }

        public string TotalDurationText
        {
            get
            {
                var selectedDurationMinutes = durationItems.Select(d => Convert.ToInt32(d.Duration.TotalMinutes)).Sum();
                var totalDurationStr = TimeSpan.FromMinutes(durationTotalMinutes).ToString(@"hh\:mm");
                var selectedDurationStr = TimeSpan.FromMinutes(selectedDurationMinutes).ToString(@"hh\:mm");
                return string.Format(CoreUtils.LocalizedStrings.DurationInfo, totalDurationStr, selectedDurationStr);
            }
        }

        public bool FinishAllowed()
        {
            var selectedDurationMinutes = durationItems.Select(d => Convert.ToInt32(d.Duration.TotalMinutes)).Sum();
            // Finishing is allowed while the sum fits the total, or when the sum equals the entry
            // count. The 2-minutes-over-5 case is an example, with each entry at the 1-minute
            // minimum.
            return selectedDurationMinutes <= durationTotalMinutes || selectedDurationMinutes == durationItems.Count;
        }
    }
}
