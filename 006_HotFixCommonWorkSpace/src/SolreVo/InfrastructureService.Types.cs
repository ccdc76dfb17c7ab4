namespace HotFixCommonWorkSpace.SolreVo {
    using System.Xml.Serialization;

    #pragma warning disable

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.81.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public partial class ALServiceHeader : System.Web.Services.Protocols.SoapHeader {
    }
    
    /// <remarks/>
    public delegate void ReadRegistryValueCompletedEventHandler(object sender, ReadRegistryValueCompletedEventArgs e);
    
    /// <remarks/>
    public partial class ReadRegistryValueCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal ReadRegistryValueCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateUserPersonalizationCompletedEventHandler(object sender, UpdateUserPersonalizationCompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateUserPersonalizationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateUserPersonalizationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateUserPersonalization1CompletedEventHandler(object sender, UpdateUserPersonalization1CompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateUserPersonalization1CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateUserPersonalization1CompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateUserPersonalizationForControlCompletedEventHandler(object sender, UpdateUserPersonalizationForControlCompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateUserPersonalizationForControlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateUserPersonalizationForControlCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetUserPersonalizationCompletedEventHandler(object sender, GetUserPersonalizationCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetUserPersonalizationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetUserPersonalizationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetUserPersonalization1CompletedEventHandler(object sender, GetUserPersonalization1CompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetUserPersonalization1CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetUserPersonalization1CompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetUserPersonalizationForControlCompletedEventHandler(object sender, GetUserPersonalizationForControlCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetUserPersonalizationForControlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetUserPersonalizationForControlCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void AddAuthorizationEntriesCompletedEventHandler(object sender, AddAuthorizationEntriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class AddAuthorizationEntriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal AddAuthorizationEntriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void DeleteAuthorizationEntriesCompletedEventHandler(object sender, DeleteAuthorizationEntriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class DeleteAuthorizationEntriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal DeleteAuthorizationEntriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateAuthorizationEntriesCompletedEventHandler(object sender, UpdateAuthorizationEntriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateAuthorizationEntriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateAuthorizationEntriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void ReadAllAuthorizationEntriesCompletedEventHandler(object sender, ReadAllAuthorizationEntriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class ReadAllAuthorizationEntriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal ReadAllAuthorizationEntriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void CreateSolutionPageCompletedEventHandler(object sender, CreateSolutionPageCompletedEventArgs e);
    
    /// <remarks/>
    public partial class CreateSolutionPageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal CreateSolutionPageCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void DeleteSolutionPagesCompletedEventHandler(object sender, DeleteSolutionPagesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class DeleteSolutionPagesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal DeleteSolutionPagesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetSolutionPageCompletedEventHandler(object sender, GetSolutionPageCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetSolutionPageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetSolutionPageCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void SaveVersionCompletedEventHandler(object sender, SaveVersionCompletedEventArgs e);
    
    /// <remarks/>
    public partial class SaveVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal SaveVersionCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void DeleteVersionCompletedEventHandler(object sender, DeleteVersionCompletedEventArgs e);
    
    /// <remarks/>
    public partial class DeleteVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal DeleteVersionCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetVersionDetailsCompletedEventHandler(object sender, GetVersionDetailsCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetVersionDetailsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetVersionDetailsCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void CreateSandboxCompletedEventHandler(object sender, CreateSandboxCompletedEventArgs e);
    
    /// <remarks/>
    public partial class CreateSandboxCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal CreateSandboxCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateSandboxCompletedEventHandler(object sender, UpdateSandboxCompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateSandboxCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateSandboxCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void AbortSandboxCompletedEventHandler(object sender, AbortSandboxCompletedEventArgs e);
    
    /// <remarks/>
    public partial class AbortSandboxCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal AbortSandboxCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void SetObjectIDSeriesCompletedEventHandler(object sender, SetObjectIDSeriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class SetObjectIDSeriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal SetObjectIDSeriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetNextIDInSeriesCompletedEventHandler(object sender, GetNextIDInSeriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetNextIDInSeriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetNextIDInSeriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetNextIDInSeriesByIDCompletedEventHandler(object sender, GetNextIDInSeriesByIDCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetNextIDInSeriesByIDCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetNextIDInSeriesByIDCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void DeleteObjectIDSeriesCompletedEventHandler(object sender, DeleteObjectIDSeriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class DeleteObjectIDSeriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal DeleteObjectIDSeriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void RegisterUserAndStampNotificationCompletedEventHandler(object sender, RegisterUserAndStampNotificationCompletedEventArgs e);
    
    /// <remarks/>
    public partial class RegisterUserAndStampNotificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal RegisterUserAndStampNotificationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void IsDataTransferConfigurationExistCompletedEventHandler(object sender, IsDataTransferConfigurationExistCompletedEventArgs e);
    
    /// <remarks/>
    public partial class IsDataTransferConfigurationExistCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal IsDataTransferConfigurationExistCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void CreateDataTransferConfigurationCompletedEventHandler(object sender, CreateDataTransferConfigurationCompletedEventArgs e);
    
    /// <remarks/>
    public partial class CreateDataTransferConfigurationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal CreateDataTransferConfigurationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateDataTransferConfigurationCompletedEventHandler(object sender, UpdateDataTransferConfigurationCompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateDataTransferConfigurationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateDataTransferConfigurationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void DeleteDataTransferConfigurationsCompletedEventHandler(object sender, DeleteDataTransferConfigurationsCompletedEventArgs e);
    
    /// <remarks/>
    public partial class DeleteDataTransferConfigurationsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal DeleteDataTransferConfigurationsCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void CreateEntityInstanceCompletedEventHandler(object sender, CreateEntityInstanceCompletedEventArgs e);
    
    /// <remarks/>
    public partial class CreateEntityInstanceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal CreateEntityInstanceCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void CreateUpdateEntityInstancesCompletedEventHandler(object sender, CreateUpdateEntityInstancesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class CreateUpdateEntityInstancesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal CreateUpdateEntityInstancesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void BatchUpdateEntityFacetInstancesCompletedEventHandler(object sender, BatchUpdateEntityFacetInstancesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class BatchUpdateEntityFacetInstancesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal BatchUpdateEntityFacetInstancesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateEntityInstanceCompletedEventHandler(object sender, UpdateEntityInstanceCompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateEntityInstanceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateEntityInstanceCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void DeleteEntityInstanceCompletedEventHandler(object sender, DeleteEntityInstanceCompletedEventArgs e);
    
    /// <remarks/>
    public partial class DeleteEntityInstanceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal DeleteEntityInstanceCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void CreateImportJobCompletedEventHandler(object sender, CreateImportJobCompletedEventArgs e);
    
    /// <remarks/>
    public partial class CreateImportJobCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal CreateImportJobCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateImportJobCompletedEventHandler(object sender, UpdateImportJobCompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateImportJobCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateImportJobCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void ExecuteDBScriptsCompletedEventHandler(object sender, ExecuteDBScriptsCompletedEventArgs e);
    
    /// <remarks/>
    public partial class ExecuteDBScriptsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal ExecuteDBScriptsCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void CreateDatabaseCompletedEventHandler(object sender, CreateDatabaseCompletedEventArgs e);
    
    /// <remarks/>
    public partial class CreateDatabaseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal CreateDatabaseCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateDefaultLanguageForUserCompletedEventHandler(object sender, UpdateDefaultLanguageForUserCompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateDefaultLanguageForUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateDefaultLanguageForUserCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void IsDatabaseExistsCompletedEventHandler(object sender, IsDatabaseExistsCompletedEventArgs e);
    
    /// <remarks/>
    public partial class IsDatabaseExistsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal IsDatabaseExistsCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void IsTablesExistsCompletedEventHandler(object sender, IsTablesExistsCompletedEventArgs e);
    
    /// <remarks/>
    public partial class IsTablesExistsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal IsTablesExistsCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetWebServiceSharedDrivePathCompletedEventHandler(object sender, GetWebServiceSharedDrivePathCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetWebServiceSharedDrivePathCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetWebServiceSharedDrivePathCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void IsServiceRunningCompletedEventHandler(object sender, IsServiceRunningCompletedEventArgs e);
    
    /// <remarks/>
    public partial class IsServiceRunningCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal IsServiceRunningCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void StampEventCompletedEventHandler(object sender, StampEventCompletedEventArgs e);
    
    /// <remarks/>
    public partial class StampEventCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal StampEventCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void StampApplicationTypeEventCompletedEventHandler(object sender, StampApplicationTypeEventCompletedEventArgs e);
    
    /// <remarks/>
    public partial class StampApplicationTypeEventCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal StampApplicationTypeEventCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void UpdateEventCompletedEventHandler(object sender, UpdateEventCompletedEventArgs e);
    
    /// <remarks/>
    public partial class UpdateEventCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal UpdateEventCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GenerateImportExcelTemplateForFacetSeriesCompletedEventHandler(object sender, GenerateImportExcelTemplateForFacetSeriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GenerateImportExcelTemplateForFacetSeriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GenerateImportExcelTemplateForFacetSeriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void ImportExcelForFacetSeriesCompletedEventHandler(object sender, ImportExcelForFacetSeriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class ImportExcelForFacetSeriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal ImportExcelForFacetSeriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GenerateExcelForFacetSeriesCompletedEventHandler(object sender, GenerateExcelForFacetSeriesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GenerateExcelForFacetSeriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GenerateExcelForFacetSeriesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetStatusLogForFacetSeriesExcelGenerationCompletedEventHandler(object sender, GetStatusLogForFacetSeriesExcelGenerationCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetStatusLogForFacetSeriesExcelGenerationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetStatusLogForFacetSeriesExcelGenerationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void SetStatusLogForFacetSeriesExcelGenerationCompletedEventHandler(object sender, SetStatusLogForFacetSeriesExcelGenerationCompletedEventArgs e);
    
    /// <remarks/>
    public partial class SetStatusLogForFacetSeriesExcelGenerationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal SetStatusLogForFacetSeriesExcelGenerationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void ConnectCompletedEventHandler(object sender, ConnectCompletedEventArgs e);
    
    /// <remarks/>
    public partial class ConnectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal ConnectCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void IsSessionValidCompletedEventHandler(object sender, IsSessionValidCompletedEventArgs e);
    
    /// <remarks/>
    public partial class IsSessionValidCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal IsSessionValidCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void SignOutCompletedEventHandler(object sender, SignOutCompletedEventArgs e);
    
    /// <remarks/>
    public partial class SignOutCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal SignOutCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void InvalidateOMCacheCompletedEventHandler(object sender, InvalidateOMCacheCompletedEventArgs e);
    
    /// <remarks/>
    public partial class InvalidateOMCacheCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal InvalidateOMCacheCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void RegisterUserCompletedEventHandler(object sender, RegisterUserCompletedEventArgs e);
    
    /// <remarks/>
    public partial class RegisterUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal RegisterUserCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetUserPasswordCompletedEventHandler(object sender, GetUserPasswordCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetUserPasswordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetUserPasswordCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void ChangePasswordCompletedEventHandler(object sender, ChangePasswordCompletedEventArgs e);
    
    /// <remarks/>
    public partial class ChangePasswordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal ChangePasswordCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetPasswordPoliciesCompletedEventHandler(object sender, GetPasswordPoliciesCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetPasswordPoliciesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetPasswordPoliciesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void ImpersonateUserCompletedEventHandler(object sender, ImpersonateUserCompletedEventArgs e);
    
    /// <remarks/>
    public partial class ImpersonateUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal ImpersonateUserCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void SystemConnectCompletedEventHandler(object sender, SystemConnectCompletedEventArgs e);
    
    /// <remarks/>
    public partial class SystemConnectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal SystemConnectCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetAllTenantsCompletedEventHandler(object sender, GetAllTenantsCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetAllTenantsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetAllTenantsCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetTenantXmlCompletedEventHandler(object sender, GetTenantXmlCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetTenantXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetTenantXmlCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void SynchronizeTenantCompletedEventHandler(object sender, SynchronizeTenantCompletedEventArgs e);
    
    /// <remarks/>
    public partial class SynchronizeTenantCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal SynchronizeTenantCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void SynchronizeTenantBusinessEventsServerCompletedEventHandler(object sender, SynchronizeTenantBusinessEventsServerCompletedEventArgs e);
    
    /// <remarks/>
    public partial class SynchronizeTenantBusinessEventsServerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal SynchronizeTenantBusinessEventsServerCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    /// <remarks/>
    public delegate void GetTenantSettingCompletedEventHandler(object sender, GetTenantSettingCompletedEventArgs e);
    
    /// <remarks/>
    public partial class GetTenantSettingCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal GetTenantSettingCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
}

#pragma warning restore
