/*
 * Names a cache of MaintenanceStornoEntity items, adding only an empty constructor.
 */
namespace Lantano.Maintenance.Core.Entities
{
    public class MaintenanceStornoEntityCache : EntityCache<MaintenanceStornoEntity>
    {
        public MaintenanceStornoEntityCache()
        {
        }
    }
}
