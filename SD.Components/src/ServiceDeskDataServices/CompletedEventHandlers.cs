namespace SD.Components.ServiceDeskDataServices
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetAllAssetsforLocationCompletedEventHandler(object sender, GetAllAssetsforLocationCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetAllBusinessServicesCompletedEventHandler(object sender, GetAllBusinessServicesCompletedEventArgs e);
}
