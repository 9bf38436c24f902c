/*
 * Process-wide holder of the item currently being worked on and its parent id, reached through a
 * single lazily created instance.
 */
using System;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core
{
    public sealed class WorkInfo
    {
        #region Singleton (for iOS safe)

        private static readonly Lazy<WorkInfo> lazy = new Lazy<WorkInfo>(() => new WorkInfo());

        private WorkInfo()
        {
        }

        public static WorkInfo Instance => lazy.Value;

        #endregion
        /// <summary>
        /// True exactly while Register has stored a non-null item.
        /// </summary>
        public bool IsWorking
        {
            get { return Item != null; }
        }

        public DmsEntity Item { get; private set; }

        public string ParentId { get; private set; }

        public void Register(string parentId, DmsEntity item)
        {
            ParentId = parentId;
            Item = item;
        }

        /// <summary>
        /// Clears both values whatever item is passed, which makes IsWorking false.
        /// </summary>
        public void Unregister(DmsEntity item)
        {
            ParentId = String.Empty;
            Item = null;

        }
    }

}
