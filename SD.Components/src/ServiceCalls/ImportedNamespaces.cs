// Namespaces the ServiceCalls files import but use no type from; they hold nothing else here.
namespace ProcessManager.WebServices.DataServices.ServiceCatalogRequestItems { internal static class NamespaceMarker { } }
namespace ProcessManager.WebServices.DataServices.Users { internal static class NamespaceMarker { } }
namespace SD.DataTypesCore.Grid { internal static class NamespaceMarker { } }
namespace SD.ServiceFunctions.Common { internal static class NamespaceMarker { } }
