/*
 * Cache specialised to FinishTaskEntity, adding a public constructor.
 */
namespace Lantano.Maintenance.Core.Entities
{
    public class FinishTaskEntityCache : EntityCache<FinishTaskEntity>
    {
        public FinishTaskEntityCache()
        {
        }
    }
}
