// Namespaces the exchange components import but use no type from; they hold nothing else here.
namespace Alvovio.ServiceDesk.Legacy.Core.ExchangeComponents { internal static class NamespaceMarker { } }
namespace Brareza.ServiceDesk.DataQuery { internal static class NamespaceMarker { } }
