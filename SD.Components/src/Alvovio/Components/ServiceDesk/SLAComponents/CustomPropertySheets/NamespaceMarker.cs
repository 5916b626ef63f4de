// The SLA components' designer property sheets (not needed to run); SLAComplianceByLevelNameAndOverallTimeSpan.cs imports the namespace.
namespace Alvovio.Components.ServiceDesk.SLAComponents.CustomPropertySheets
{
    internal static class NamespaceMarker
    {
    }
}
