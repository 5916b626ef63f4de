namespace SD.Components.ServiceDeskCreateChatTask
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CheckAutoStartCompletedEventHandler(object sender, CheckAutoStartCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CheckTimeoutsAndEscalationsCompletedEventHandler(object sender, CheckTimeoutsAndEscalationsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CreateChatTaskAndReturnPIDCompletedEventHandler(object sender, CreateChatTaskAndReturnPIDCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CreateChatTaskCompletedEventHandler(object sender, CreateChatTaskCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetCurrentWorkflowTaskIDsCompletedEventHandler(object sender, GetCurrentWorkflowTaskIDsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetCurrentWorkflowTasksCompletedEventHandler(object sender, GetCurrentWorkflowTasksCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void TrackStatusCompletedEventHandler(object sender, TrackStatusCompletedEventArgs e);
}
