namespace HotFixCommonWorkSpace.Properties {
    
    
    internal sealed partial class Settings {
        
        private static Settings defaultInstance = new Settings();
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        // The service address is no fixed value: it comes from the settings that HotFixCommon.GetWSURL reads
        // (MigrationConfiguration WebServices / WebServiceVirtualIP and the registry Port Number).
        public string HotFixCommon_SolreVo_InfrastructureService {
            get {
                return global::HotFixCommonWorkSpace.HotFixCommon.GetWSURL("SolreVo.asmx");
            }
        }
    }
}
