/*
 * Names a cache of MaintenanceFinishEntity items, adding only an empty constructor.
 */
namespace Lantano.Maintenance.Core.Entities
{
	public class MaintenanceFinishEntityCache : EntityCache<MaintenanceFinishEntity>
	{
		public MaintenanceFinishEntityCache()
		{
		}
	}
}
