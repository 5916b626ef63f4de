namespace SD.Components.Properties {
    
    
    // The project's application settings, read from the engine's configuration (appSettings), with their defaults.
    internal sealed partial class Settings {
        
        private static Settings defaultInstance = new Settings();
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        public string SD_Components_ServiceDeskRoutingRules_Routing {
            get {
                return LogicBase.Core.EngineSettings.Get("SD_Components_ServiceDeskRoutingRules_Routing") ?? "http://127.0.0.1:8090/SD.RoutingRules/Routing.asmx";
            }
        }
    }
}
