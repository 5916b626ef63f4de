/*
 * Completion delegates for the routing-rule calls. Execute's handler takes plain
 * AsyncCompletedEventArgs because it carries no result, while the other two take their typed event
 * arguments.
 */
namespace SD.Components.ServiceDeskRoutingRules
{
    public delegate void ExecuteCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    public delegate void DetermineAssignmentCompletedEventHandler(object sender, DetermineAssignmentCompletedEventArgs e);

    public delegate void DetermineEscalationCompletedEventHandler(object sender, DetermineEscalationCompletedEventArgs e);
}
