/*
 * Declares a cache class for storno task entities that adds no members to EntityCache.
 */
using System.Collections.Concurrent;

namespace Lantano.Maintenance.Core.Entities
{
    public class StornoTaskEntityCache : EntityCache<StornoTaskEntity>
    {
    }
}
