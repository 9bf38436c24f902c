// Namespaces that the app's files import but take nothing from.
namespace Lantano.Maintenance.Core.Databaze { }
namespace Lantano.Maintenance.Core.Extensions { }
namespace Lantano.Maintenance.Core.Converters { }
namespace Lantano.Maintenance.Core.Views { }
namespace Lantano.Maintenance.Core.Messages { }
namespace Lantano.Maintenance.Core.Models { }
namespace Lantano.Maintenance.Core.Service { }
