// The namespace of the helpdesk history's data types, imported by GetTicketHistoryFromHd6Component; its one type (WorkItemDataType) lives in part 003.
namespace Alvovio.Workflow.Components.ServiceDesk.Data
{
    internal static class NamespaceMarker
    {
    }
}
