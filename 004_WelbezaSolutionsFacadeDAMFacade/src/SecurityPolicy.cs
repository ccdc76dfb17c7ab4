/*
 * Forwards requests to create, delete or modify a security policy to the DAM web service, and
 * returns the service's XML reply or an error XML built from an exception message. Each call looks
 * up the service URL and builds a fresh proxy with the header and timeout from the base class. The
 * proxy and URL are kept in two instance fields that every call reassigns, including the
 * background one. Create and delete run synchronously. A modify request runs on a new thread that
 * writes its outcome to a status file under the session's temp path, so the caller gets null back
 * and must read that file.
 */
using System;
using Welbeza.WebServices.ALDAMWS;
using System.Xml.Serialization;
using System.IO;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Threading;
using System.Web.Services.Protocols;
namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// This Facade class is used for Manage the DAM Maintenance Security Policies.
    /// </summary>
    public class SecurityPolicy : DamFacadeBase
    {
        #region Private Variables
        /// <summary>
        /// The DAM Webservice object
        /// </summary>
        ALDAMWS objDAMWS;
        /// <summary>
        /// The WebService URL
        /// </summary>
        private string WebServiceUrl = "";
      #endregion

        #region Constructor
        /// <summary>
        /// Constuctor with parameters.
        /// to Initialize the setting which are required for the communication with Backend framework.
        /// </summary>
        /// <param name="SessionID">Current sesion ID</param>
        /// <param name="TenantName">Current tenant name</param>

        public SecurityPolicy(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }
        /// <summary>
        /// Deletes the security policy.
        /// </summary>
        /// <param name="InputXML">The input XML.</param>
        public string DeleteSecurityPolicy(string InputXML)
        {
            // Every path below overwrites this with either the service reply or an error XML.
            string strSecurityPolicyOutput = "";
            try
            {
                // The URL is looked up afresh on each call under the key "ALDAMWS". An empty
                // result is reported as error XML instead of calling the service.
                WebServiceUrl = this.GetWebServiceURL("ALDAMWS");
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    //Open DAM Webservice
                    objDAMWS = new ALDAMWS();
                    // The proxy is rebuilt on each call, so the URL, request header and timeout
                    // always reflect the current base-class settings.
                    objDAMWS.Url = WebServiceUrl;
                    objDAMWS.ALServiceHeaderValue = GetRequestHeader();
                    objDAMWS.Timeout = GetWebServiceTimeout();
                    strSecurityPolicyOutput = objDAMWS.DeleteSecurityPolicy(InputXML);
                }
                else
                {
                    strSecurityPolicyOutput = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a SOAP fault from the service, is returned as error XML
                // rather than thrown to the caller.
                strSecurityPolicyOutput = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return strSecurityPolicyOutput;
            }

            return strSecurityPolicyOutput;
        }

        /// <summary>
        /// Manages the security policy.
        /// </summary>
        /// <param name="InputXML">The input XML.</param>
        /// <param name="OperationType">Type of the operation.</param>
        public string ManageSecurityPolicy(string InputXML, string OperationType)
        {
            // This stays null for MODIFYSP and for any unrecognised OperationType, since neither
            // of those paths assigns it.
            string strSecurityPolicyOutput = null;
            string strTempPath = null;
            try
            {
                // Matching is exact and case-sensitive. For example, "createsp" matches no case,
                // does nothing and returns null.
                switch (OperationType)
                {
                    case "CREATESP":
                        strSecurityPolicyOutput = CreateSecurityPolicy(InputXML);
                        break;
                    case "MODIFYSP":
                        // The temp path is resolved here on the calling thread from SessionID. The
                        // worker appends the status file name to it directly, with no separator
                        // added.
                        strTempPath = ALSolutionCommon.GetTempPath(this.SessionID);

                        // The caller's Windows identity is captured on this thread and passed
                        // along, so the worker can impersonate it when a shared drive root is
                        // configured.
                        var input = new ModifySecurityPolicyInput()
                        {
                            InputXML = InputXML,
                            SharedDrivePath = strTempPath,
                            User = WindowsIdentity.GetCurrent(),
                        };

                        ParameterizedThreadStart objThreadStart = new ParameterizedThreadStart(UpdateSecurityPolicy);
                        Thread objThread = new Thread(objThreadStart);
                        // The thread is not joined. This method returns null at once, and the
                        // result appears later in DAM_UpdateSPStatus.xml.
                        objThread.Start(input);

                        break;
                }
            }
            catch (Exception ex)
            {
                strSecurityPolicyOutput = ALSolutionCommon.PrepareErrorXML(ex.Message);
            }
            return strSecurityPolicyOutput;
        }

        /// <summary>
        /// Runs on its own thread, started by ManageSecurityPolicy. It expects a boxed
        /// ModifySecurityPolicyInput and reports its result only through the status file.
        /// </summary>
        private void UpdateSecurityPolicy(object ObjModifySecurityPolicyInput)
        {
            ModifySecurityPolicyInput objModifySecurityPolicyInput;
            string strTempPath = null;
            string strEntityXML = null;
            string strEntityOutput = null;
            string strSharedDriveRoot = null;
            bool boolImpersonated = false;
            WindowsIdentity objWI = null;
            WindowsImpersonationContext objWIC = null;

            try
            {
                objModifySecurityPolicyInput = (ModifySecurityPolicyInput)ObjModifySecurityPolicyInput;
                // The status file path is built before anything else, so the catch block can still
                // write to it if a later step fails.
                strTempPath = objModifySecurityPolicyInput.SharedDrivePath + "DAM_UpdateSPStatus.xml";
                strEntityXML = objModifySecurityPolicyInput.InputXML;

                // Impersonation happens only when SHAREDDRIVEROOT has a value. Otherwise the file
                // is written under the thread's own identity.
                strSharedDriveRoot = System.Configuration.ConfigurationManager.AppSettings["SHAREDDRIVEROOT"];
                if (!string.IsNullOrEmpty(strSharedDriveRoot))
                {
                    objWI = objModifySecurityPolicyInput.User;
                    objWIC = objWI.Impersonate();
                    boolImpersonated = true;
                }

                WebServiceUrl = this.GetWebServiceURL("ALDAMWS");
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    //Open DAM Webservice
                    objDAMWS = new ALDAMWS();
                    objDAMWS.Url = WebServiceUrl;
                    objDAMWS.Timeout = GetWebServiceTimeout();
                    objDAMWS.ALServiceHeaderValue = GetRequestHeader();
                    strEntityOutput = objDAMWS.UpdateSecurityPolicy(strEntityXML);
                }
                else
                {
                    strEntityOutput = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }

                // A null or empty reply from the service is recorded as the plain text SUCCESS.
                // The status file therefore holds SUCCESS, the service's reply, or error XML.
                if (string.IsNullOrEmpty(strEntityOutput))
                {
                    strEntityOutput = "SUCCESS";
                }

                // Any earlier content of the status file is replaced.
                File.WriteAllText(strTempPath, strEntityOutput);

                // Reverts to the thread's own identity once the file has been written.
                if (boolImpersonated)
                {
                    objWIC.Undo();
                }
            }
            catch (Exception ex)
            {
                // If the cast fails, strTempPath is still null and nothing is written. Other
                // failures write error XML. Errors from that write are swallowed, since no caller
                // is waiting on this thread.
                strEntityOutput = ALSolutionCommon.PrepareErrorXML(ex.Message);
                if (!string.IsNullOrEmpty(strTempPath))
                {
                    try
                    {
                        File.WriteAllText(strTempPath, strEntityOutput);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Creates the security policy.
        /// </summary>
        /// <param name="InputXML">The input XML.</param>
        private string CreateSecurityPolicy(string InputXML)
        {
            string strSecurityPolicyOutput = null;
            try
            {
                WebServiceUrl = this.GetWebServiceURL("ALDAMWS");
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    //Open DAM Webservice
                    objDAMWS = new ALDAMWS();
                    objDAMWS.Url = WebServiceUrl;
                    objDAMWS.Timeout = GetWebServiceTimeout();
                    objDAMWS.ALServiceHeaderValue = GetRequestHeader();
                    // InputXML is passed by ref, so the service may change it, but the changed
                    // value is not returned. Only the method's return value reaches the caller.
                    strSecurityPolicyOutput = objDAMWS.CreateSecurityPolicy(ref InputXML);
                }
                else
                {
                    strSecurityPolicyOutput = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions become error XML, just as in DeleteSecurityPolicy.
                strSecurityPolicyOutput = ALSolutionCommon.PrepareErrorXML(ex.Message);
            }
            return strSecurityPolicyOutput;
        }
    }

        #endregion

    }
