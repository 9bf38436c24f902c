// The StornoTask views import these namespaces; nothing of the app lives in them.
namespace Lantano.Maintenance.Droid.Utils
{
}

namespace Lantano.Maintenance.Core.Models
{
}
