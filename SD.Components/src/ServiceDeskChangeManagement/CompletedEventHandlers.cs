namespace SD.Components.ServiceDeskChangeManagement
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CheckAutoStartCompletedEventHandler(object sender, CheckAutoStartCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CheckTimeoutsAndEscalationsCompletedEventHandler(object sender, CheckTimeoutsAndEscalationsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CloneChangeAndReturnPIDCompletedEventHandler(object sender, CloneChangeAndReturnPIDCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CloneChangeCompletedEventHandler(object sender, CloneChangeCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetCurrentWorkflowTaskIDsCompletedEventHandler(object sender, GetCurrentWorkflowTaskIDsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetCurrentWorkflowTasksCompletedEventHandler(object sender, GetCurrentWorkflowTasksCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void SubmitChangeTicketAndReturnPIDCompletedEventHandler(object sender, SubmitChangeTicketAndReturnPIDCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void SubmitChangeTicketCompletedEventHandler(object sender, SubmitChangeTicketCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void TrackStatusCompletedEventHandler(object sender, TrackStatusCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void get_Global_ReportProcessIDCompletedEventHandler(object sender, get_Global_ReportProcessIDCompletedEventArgs e);
}
