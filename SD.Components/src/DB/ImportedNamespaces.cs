// Namespaces the DB components import without using anything from them; they exist so the imports compile.
namespace SD.Data { internal static class DbImportMarker { } }
namespace SD.Core.Security { internal static class DbImportMarker { } }
namespace SD.DataAccess.Decorators { internal static class DbImportMarker { } }
namespace SD.BusinessRules.Incidents { internal static class DbImportMarker { } }
namespace SD.BusinessRules.Options.Ticket { internal static class DbImportMarker { } }
namespace SD.DataTypesCore.Metadata.ProblemMetadata { internal static class DbImportMarker { } }
namespace Brareza.ServiceDesk.Lib { internal static class DbImportMarker { } }
namespace Brareza.ServiceDesk.SDK.Legacy.NET.Change { internal static class DbImportMarker { } }
namespace Brareza.ServiceDesk.SDK.Legacy.NET.Security { internal static class DbImportMarker { } }
namespace Brareza.ServiceDesk.Legacy.Common.Security { internal static class DbImportMarker { } }
namespace Alvovio.Components.AD.Shared.Legacy { internal static class DbImportMarker { } }
namespace Alvovio.Components.ActiveDirectory.Shared.Legacy { internal static class DbImportMarker { } }
