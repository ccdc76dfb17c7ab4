namespace HotFixCommonWorkSpace.SolreVo {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    #pragma warning disable

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.81.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="InfrastructureServiceSoap", Namespace="http://tempuri.org/")]
    public partial class InfrastructureService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private ALServiceHeader aLServiceHeaderValueField;
        
        private System.Threading.SendOrPostCallback ConnectOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsSessionValidOperationCompleted;
        
        private System.Threading.SendOrPostCallback SignOutOperationCompleted;
        
        private System.Threading.SendOrPostCallback InvalidateOMCacheOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserPasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback ChangePasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPasswordPoliciesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImpersonateUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback SystemConnectOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllTenantsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTenantXmlOperationCompleted;
        
        private System.Threading.SendOrPostCallback SynchronizeTenantOperationCompleted;
        
        private System.Threading.SendOrPostCallback SynchronizeTenantBusinessEventsServerOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTenantSettingOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReadRegistryValueOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateUserPersonalizationOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateUserPersonalization1OperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateUserPersonalizationForControlOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserPersonalizationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserPersonalization1OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserPersonalizationForControlOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddAuthorizationEntriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteAuthorizationEntriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateAuthorizationEntriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReadAllAuthorizationEntriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateSolutionPageOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteSolutionPagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSolutionPageOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetVersionDetailsOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateSandboxOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateSandboxOperationCompleted;
        
        private System.Threading.SendOrPostCallback AbortSandboxOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetObjectIDSeriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNextIDInSeriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNextIDInSeriesByIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteObjectIDSeriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterUserAndStampNotificationOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsDataTransferConfigurationExistOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateDataTransferConfigurationOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateDataTransferConfigurationOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteDataTransferConfigurationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateEntityInstanceOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateUpdateEntityInstancesOperationCompleted;
        
        private System.Threading.SendOrPostCallback BatchUpdateEntityFacetInstancesOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateEntityInstanceOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteEntityInstanceOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateImportJobOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateImportJobOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExecuteDBScriptsOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateDatabaseOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateDefaultLanguageForUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsDatabaseExistsOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsTablesExistsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetWebServiceSharedDrivePathOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsServiceRunningOperationCompleted;
        
        private System.Threading.SendOrPostCallback StampEventOperationCompleted;
        
        private System.Threading.SendOrPostCallback StampApplicationTypeEventOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateEventOperationCompleted;
        
        private System.Threading.SendOrPostCallback GenerateImportExcelTemplateForFacetSeriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImportExcelForFacetSeriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GenerateExcelForFacetSeriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetStatusLogForFacetSeriesExcelGenerationOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetStatusLogForFacetSeriesExcelGenerationOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteEntityInstancesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GenerateImportExcelTemplateForEntityOperationCompleted;
        
        private System.Threading.SendOrPostCallback CopyEntityInstanceOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteFacetInstancesOperationCompleted;
        
        private System.Threading.SendOrPostCallback StampEvent1OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTenantSettingNodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback SynchronizeFileOnWebServiceMachineOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateWCFConfigurationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllProtectedFoldersOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateEntityInstanceAndExecuteSPOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateEntityInstanceAndExecuteSPOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteEntityInstanceAndExecuteSPOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetProductLicenseInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback RaiseLicenseRelatedAlertsOperationCompleted;
        
        private System.Threading.SendOrPostCallback BatchUpdateEntityFacetInstancesInJobOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProcessChangeXMLForRelationshipOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFormattedUserNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateUserPersonalization2OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegisteryKeyOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public InfrastructureService() {
            this.Url = global::HotFixCommonWorkSpace.Properties.Settings.Default.HotFixCommon_SolreVo_InfrastructureService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public ALServiceHeader ALServiceHeaderValue {
            get {
                return this.aLServiceHeaderValueField;
            }
            set {
                this.aLServiceHeaderValueField = value;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event ConnectCompletedEventHandler ConnectCompleted;
        
        public event IsSessionValidCompletedEventHandler IsSessionValidCompleted;
        
        public event SignOutCompletedEventHandler SignOutCompleted;
        
        public event InvalidateOMCacheCompletedEventHandler InvalidateOMCacheCompleted;
        
        public event RegisterUserCompletedEventHandler RegisterUserCompleted;
        
        public event GetUserPasswordCompletedEventHandler GetUserPasswordCompleted;
        
        public event ChangePasswordCompletedEventHandler ChangePasswordCompleted;
        
        public event GetPasswordPoliciesCompletedEventHandler GetPasswordPoliciesCompleted;
        
        public event ImpersonateUserCompletedEventHandler ImpersonateUserCompleted;
        
        public event SystemConnectCompletedEventHandler SystemConnectCompleted;
        
        public event GetAllTenantsCompletedEventHandler GetAllTenantsCompleted;
        
        public event GetTenantXmlCompletedEventHandler GetTenantXmlCompleted;
        
        public event SynchronizeTenantCompletedEventHandler SynchronizeTenantCompleted;
        
        public event SynchronizeTenantBusinessEventsServerCompletedEventHandler SynchronizeTenantBusinessEventsServerCompleted;
        
        public event GetTenantSettingCompletedEventHandler GetTenantSettingCompleted;
    }
}

#pragma warning restore
