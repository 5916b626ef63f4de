// The SLA components' designer property sheets (not needed to run); SLAComponents.2.cs imports the namespace.
namespace Alvovio.Components.ServiceDesk.SLAComponents.CustomPropertySheets
{
    internal static class NamespaceMarker
    {
    }
}
