/*
 * Prepares digital-asset check-in jobs for a cataloger. It gathers an asset's rendition files into
 * a per-user temporary job folder, writes an AssetInfo XML describing the asset, its section and
 * its facet metadata, and hands the folder to a FileTransfer move into the tenant's cataloger
 * mount point. There are two paths: PrepareJob followed by MoveJob for a single uploaded asset,
 * and CatalogDigitalAssets, whose background thread searches existing assets, downloads their
 * renditions and metadata, builds one batch job through PrepareJobAsynch and
 * PrepareBatchCatalogAssetInfo, then calls MoveJob. The JobName and JobNamePath builders are
 * instance state shared by every step, so the AssetInfo writers and MoveJob depend on the job path
 * set earlier. Intermediate metadata passes between steps as files in the session download folder,
 * and most errors come back as error XML strings rather than exceptions.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;

using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;
using Welbeza.Solutions.Facade.TMSFacade;

using SolreVo = Welbeza.WebServices.SolreVo;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// class for checkin dam assets
    /// </summary>
    public class DAM_CheckIn : DamFacadeBase
    {
        #region struct defnition for CatalogAssetsAsynch

        /// <summary>
        /// Bundles the arguments CatalogDigitalAssets hands to the worker thread, because
        /// ParameterizedThreadStart passes a single object; being a struct it is boxed into that
        /// object and unboxed again by CatalogAssetsAsynch.
        /// </summary>
        public struct CatalogDigitalAssetInput
        {
            /// <summary>
            /// Comma-separated digital asset IDs; GetFileInformation places the text inside an IN
            /// filter as (list), for example 12,15,31 becomes (12,15,31).
            /// </summary>
            public string DigitalAssetCollection;
            /// <summary>
            /// Section the batch job is catalogued into; it is written as the SectionID attribute
            /// of the UploadedFiles wrapper, which PrepareJobAsynch reads back to look up the
            /// section path.
            /// </summary>
            public string SectionID;
            /// <summary>
            /// Caller-supplied facet and relation fragments without a common root; they are wrapped
            /// in an ADDITIONALINFO element later and merged into each asset's AssetInfo entry.
            /// </summary>
            public string AdditionalInfoXml;
            /// <summary>
            /// Filled by CatalogDigitalAssets from the session's temp path.
            /// </summary>
            public string SharedDrivePath;
            /// <summary>
            /// Identity of the thread that called CatalogDigitalAssets, kept so the worker can
            /// impersonate it when the SHAREDDRIVEROOT setting is present.
            /// </summary>
            public WindowsIdentity User;
        }

        #endregion struct defnition for CatalogAssetsAsynch

        #region Private Variables

        /// <summary>
        /// Upper bound, in characters, for a job path plus the original file name;
        /// GetJobNameifLengthyFileName treats a sum equal to or above it as too long.
        /// </summary>
        private const int MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE = 249;

        /// <summary>
        /// Full local job folder path, TempPath\UserID\TmpJobs\JobName. The prepare methods append
        /// to it, GetJobNameifLengthyFileName and MoveJob replace it, and both AssetInfo writers
        /// read it to decide where the AssetInfo file goes.
        /// </summary>
        private StringBuilder JobNamePath;  // Local Job folder path for storing temporary files.
        /// <summary>
        /// Job folder name, an item name followed by a timestamp; it becomes the last segment of
        /// JobNamePath and the FOLDER Name in the hierarchy XML.
        /// </summary>
        private StringBuilder JobName;

        /// <summary>
        /// Thread for catalogin asset in the tenant
        /// </summary>
        private Thread ThreadCatalogAssets;

        #endregion Private Variables

        #region public members

        /// <summary>
        /// Name of Item
        /// </summary>
        public string ItemName = "";

        /// <summary>
        /// temp job folder
        /// </summary>
        private string TempJobFolderName = "TmpJobs";

        /// <summary>
        /// Specify whether to check for made facet
        /// </summary>
        public bool CheckForMandatoryFacets = true;

        #endregion public members

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="SessionID">Sesiion id</param>
        /// <param name="UserID">UserId of user</param>
        /// <param name="TenantName">name of tenant</param>
        /// <param name="CurrentLanguage">Language</param>
        public DAM_CheckIn(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            // Both builders start empty. PrepareJob and PrepareJobAsynch append to them without
            // clearing, so one instance is meant to prepare one job.
            JobName = new StringBuilder();
            JobNamePath = new StringBuilder();
        }

        /// <summary>
        /// Prepare Job to be moved to Cataloger
        /// </summary>
        /// <param name="FacetInformationXML">Optional: Facet Information i.e. Attributes</param>
        /// <param name="xNavigator">Required: Navigator containing Asset(s) Information</param>
        /// <param name="FolderHierarchy">Required. Returns Group Printetm Folder Hierarchy used to send information to FileWatcher File</param>
        /// <returns>if any </returns> 
        public string PrepareJob(string FacetInformationXML, XPathNavigator xNavigator, ref string JobPath, ref string FolderHierarchy, string AdditionalInfoXml, string DigitalAssetID, bool ForCheckIn, string Section_Path)
        {
            // PrepareJob resolves the section path, derives the item and job names from the
            // Original rendition, validates path lengths and creates the job folder. It then moves
            // every rendition file from its SavedFilePath into a rendition subfolder and writes
            // AssetInfo. The FOLDERCOLLECTION hierarchy is returned through FolderHierarchy and
            // the folder through JobPath. The return value is the result of PrepareAssetInfo,
            // which is empty on success, or error XML from any earlier step. JobPath and
            // FolderHierarchy are assigned once the files are moved, even if writing AssetInfo
            // failed.
            XPathNodeIterator xFileNodes = null;
            XPathNavigator xRenditionNode = null;
            XPathNavigator xSectionIDNode = null;
            string m_ErrorMessage = "";
            string m_FileName = "";
            string m_FilePath = "";
            string m_ActualFileName = "";
            string m_FolderName = "";
            string m_RenditionFile = "";
            string fileFoldName = "";
            string m_ItemName = "";
            string SectionID = "";
            string sectionPath = "";

            string m_SaveFileName = "";
            int m_lastidx = 0;
            string str_Dttime = null;

            // Any exception not caught more locally ends in the outer catch and comes back as
            // error XML. This includes a failed File.Move and a rendition path that leaves the job
            // folder.
            try
            {
                // An explicit Section_Path wins. Otherwise the UploadedFiles element must exist
                // and carry SectionID, and the path is looked up through GetSectionPath.
                if(string.IsNullOrEmpty(Section_Path))
                {
                    xSectionIDNode = xNavigator.SelectSingleNode("descendant::" + "UploadedFiles");
                    // If there is no UploadedFiles element, xSectionIDNode is null and the
                    // resulting exception is reported by the outer catch.
                    SectionID = xSectionIDNode.GetAttribute("SectionID", "");

                    // GetSectionPath returns null on success, so any non-empty text here is an
                    // error message and is returned unchanged.
                    m_ErrorMessage = GetSectionPath(SectionID, ref sectionPath);
                    if (!string.IsNullOrEmpty(m_ErrorMessage))
                    {
                        return m_ErrorMessage;
                    }
                }
                else
                {
                    sectionPath = Section_Path;
                }

                // Required. Create Asset Information XML
                xRenditionNode = xNavigator.SelectSingleNode("descendant::File[@RenditionType='Original']");

                // Only the first File element with RenditionType Original is used for naming.
                // Without one the job is refused before any folder or file is touched.
                if (null != xRenditionNode)
                {
                    m_FileName = xRenditionNode.InnerXml;
                    m_ActualFileName = m_FileName.Substring(m_FileName.LastIndexOf("\\") + 1);
                    ALSolutionCommon.DecodeSpecialCharacters(ref m_ActualFileName);

                    // Strips only the last extension: photo.final.jpg gives the item name
                    // photo.final, and a name without a dot is used unchanged.
                    m_lastidx = m_ActualFileName.LastIndexOf('.');
                    if (m_lastidx != -1)
                    {
                        m_ItemName = m_ActualFileName.Substring(0, m_lastidx);
                    }
                    else
                    {
                        m_ItemName = m_ActualFileName;
                    }
                    // Publishes the derived item name on the public ItemName field so callers can
                    // read it after the call.
                    ItemName = m_ItemName;

                    //added one more format so that same asset name should not be repeated again; 
                    //and causing the cataloger attempts to overwrite the folder.
                    str_Dttime = string.Format("{0}{1}{2}{3}{4}{5}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    // The timestamp parts are not zero-padded, so month 1 with day 12 and month 11
                    // with day 2 both contribute the digits 112. For an item named photo, the job
                    // name is photo_ followed by year, month, day, hour, minute and second digits.
                    JobName.AppendFormat("{0}_{1}", m_ItemName, str_Dttime);

                    // Refreshes the inherited InstallationDir field from ALSolutionCommon.
                    InstallationDir = ALSolutionCommon.GetInstallationDir();

                    // Create JobName Based on Dates
                    JobNamePath.AppendFormat("{0}\\{1}\\{2}\\{3}", ALSolutionCommon.GetTempPath(base.SessionID), base.UserID, TempJobFolderName, JobName);

                    #region LongFilePath

                    // 1. Fixing whether the job folder will get long by checking MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE value.
                    // It means if JobName exceeds the maximum allowed limit then shortning the file name for the job folder.
                    //

                    bool IsWithinLimit = GetJobNameifLengthyFileName(m_ItemName, JobName, JobNamePath, str_Dttime, m_ActualFileName);

                    // GetJobNameifLengthyFileName may already have shortened JobName and
                    // JobNamePath in place. False means even the shortened name leaves a path too
                    // long, and the caller receives an error collection with code
                    // CheckIn_LongFilePath instead of PrepareErrorXML output.
                    if (!IsWithinLimit)
                    {
                        FacetInformationXML = "<ERRORCOLLECTION>\r\n" +
                                                        "                                        <ERROR>\r\n" +
                                                        "                                            <ERRORCODE>CheckIn_LongFilePath</ERRORCODE>\r\n" +
                                                        "                                        </ERROR>\r\n" +
                                                    "                                    </ERRORCOLLECTION>";
                        return FacetInformationXML;
                    }

                    #endregion LongFilePath

                    try
                    {
                        // Confirms the job folder resolves inside TempPath\UserID\TmpJobs before
                        // anything is created; a failure is reported as a directory error.
                        EnsurePathWithinFolder(string.Format("{0}\\{1}\\{2}", ALSolutionCommon.GetTempPath(base.SessionID), base.UserID, TempJobFolderName), JobNamePath.ToString());

                        // Directory.CreateDirectory also creates missing parent folders, so the
                        // TmpJobs folder need not exist beforehand.
                        if (!System.IO.Directory.Exists(JobNamePath.ToString()))
                        {
                            System.IO.Directory.CreateDirectory(JobNamePath.ToString());
                        }

                    }
                    catch (Exception FileException)
                    {
                        return ALSolutionCommon.PrepareErrorXML("Cannot create Job directory: " + FileException.Message);
                    }

                    //Done to handle special characters correctly
                    fileFoldName = JobName.ToString();
                    // The job name is passed through EncodeSpecialCharacters before it goes into
                    // the Name attribute, because the hierarchy XML is built by string
                    // concatenation.
                    ALSolutionCommon.EncodeSpecialCharacters(ref fileFoldName);

                    // The hierarchy has the shape FOLDERCOLLECTION/FOLDER Name=job, with one
                    // SUBFOLDER per rendition holding its FILE path and a final FILE entry for
                    // AssetInfo. MoveJob later passes it to FileTransfer as the file list.
                    StringBuilder sbHierarchy = new StringBuilder();
                    sbHierarchy.Append("<FOLDERCOLLECTION>");
                    sbHierarchy.Append("<FOLDER Name=\"" + fileFoldName + "\">");

                    // Every File element is processed, including the Original rendition already
                    // used for naming.
                    xFileNodes = xNavigator.Select("descendant::File");
                    foreach (XPathNavigator xRendition in xFileNodes)
                    {
                        //Create Folder
                        m_FolderName = xRendition.GetAttribute("NTFSFolder", "");
                        // SavedFilePath is where the uploaded file currently lies. It is decoded
                        // and then moved, not copied, so it no longer exists there afterwards.
                        m_FilePath = xRendition.GetAttribute("SavedFilePath", "");

                        // NTFSFolder comes from the input XML, so the subfolder is checked to stay
                        // inside the job folder before it is created. An empty NTFSFolder resolves
                        // to the job folder itself and passes.
                        EnsurePathWithinFolder(JobNamePath.ToString(), JobNamePath.ToString() + "\\" + m_FolderName);

                        if (!System.IO.Directory.Exists(JobNamePath.ToString() + "\\" + m_FolderName))
                        {
                            System.IO.Directory.CreateDirectory(JobNamePath.ToString() + "\\" + m_FolderName);
                        }

                        m_RenditionFile = xRendition.InnerXml;

                        m_SaveFileName = xRendition.InnerXml;
                        m_SaveFileName = m_SaveFileName.Substring(m_SaveFileName.LastIndexOf("\\") + 1);

                        // Renditions whose folder name lacks ORIGINAL are named after the original
                        // file plus their own extension. For example, a preview stored as 12.png
                        // for photo.jpg becomes photo.jpg.png. The Original keeps its stored name.
                        if (!m_FolderName.ToUpper().Contains("ORIGINAL"))
                            m_SaveFileName = m_ActualFileName + Path.GetExtension(m_RenditionFile);

                        ALSolutionCommon.DecodeSpecialCharacters(ref m_SaveFileName);

                        m_FileName = JobNamePath.ToString() + "\\" + m_FolderName + "\\" + m_SaveFileName;
                        // The final file path is checked against its rendition folder, so a
                        // decoded name carrying separators or .. segments cannot place the file
                        // outside it.
                        EnsurePathWithinFolder(JobNamePath.ToString() + "\\" + m_FolderName, m_FileName);

                        ALSolutionCommon.DecodeSpecialCharacters(ref m_FilePath);

                        // File.Move throws if the destination already exists. If two File elements
                        // resolve to the same folder and name, the whole job stops in the outer
                        // catch.
                        File.Move(m_FilePath, m_FileName);

                        fileFoldName = m_FileName;
                        ALSolutionCommon.EncodeSpecialCharacters(ref fileFoldName);

                        // Any '' sequence in the encoded path is collapsed to a single apostrophe
                        // before it becomes FILE text; the AssetInfo entry below gets the same
                        // treatment.
                        if (fileFoldName.IndexOf("''") != -1)
                        {
                            fileFoldName = fileFoldName.Replace("''", "'");
                        }

                        sbHierarchy.Append("<SUBFOLDER Name='" + m_FolderName + "'>");
                        sbHierarchy.Append("<FILE>" + fileFoldName + "</FILE>");
                        sbHierarchy.Append("</SUBFOLDER>");
                    }

                    // AssetInfo is written into JobNamePath, so this call must come after the job
                    // folder exists. Its result, empty or error XML, becomes this method's return
                    // value while the hierarchy is still completed.
                    FacetInformationXML = PrepareAssetInfo(FacetInformationXML, sectionPath, m_ActualFileName, AdditionalInfoXml, DigitalAssetID, ForCheckIn);

                    fileFoldName = JobNamePath.ToString();
                    ALSolutionCommon.EncodeSpecialCharacters(ref fileFoldName);
                    if (fileFoldName.IndexOf("''") != -1)
                    {
                        fileFoldName = fileFoldName.Replace("''", "'");
                    }
                    // The AssetInfo entry sits directly under FOLDER, after all SUBFOLDER
                    // elements, and points at the file PrepareAssetInfo just wrote.
                    sbHierarchy.Append("<FILE>" + fileFoldName + "\\AssetInfo" + "</FILE>");

                    sbHierarchy.Append("</FOLDER>");
                    sbHierarchy.Append("</FOLDERCOLLECTION>");

                    FolderHierarchy = sbHierarchy.ToString();
                    // JobPath carries the final, possibly shortened, folder path that the caller
                    // later hands to MoveJob.
                    JobPath = JobNamePath.ToString();
                }
                else
                {
                    // Reached when no Original rendition exists; nothing has been created or moved
                    // at this point.
                    return ALSolutionCommon.PrepareErrorXML("Original File must not be empty.");
                }
            }
            catch (Exception ex)
            {
                return ALSolutionCommon.PrepareErrorXML(ex.Message);
            }

            return FacetInformationXML;
        }

        /// <summary>
        /// Move Job to Cataloger upon PrepareJob() call
        /// </summary>
        /// <param name="JobPath">Job Path whose contents need to be moved</param>
        /// <param name="FileListXML">Filelist Xml to recieve filelist xml from 'JobSpoolingDivert' method implemented in FileFacade. it will be with either File/Folder element</param>
        /// <returns>Error XML while moving the file. Empty / Null if no error occours. Filelist xml will be packed which has information regarding files which did not move.
        /// Filelist xml with File/Folder element TransferStatus = false</returns>
        public string MoveJob(string JobPath, ref string FileListXML)
        {
            // MoveJob reads the CATALOGER/MOUNTPOINT tenant setting and resolves the user's login
            // name. It then resets JobNamePath to the given JobPath and has FileTransfer.MoveJob
            // carry the files listed in FileListXML into the mount point under that user name. It
            // returns the transfer's result, empty or null on success, or error XML; every outcome
            // is also left in the inherited ErrorXML field.
            string catalogFolder = "";
            string unameAlone = "";

            InfrastructureFacadeClass objinfrastructureFacadeClass;

            try
            {
                objinfrastructureFacadeClass = new InfrastructureFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                //Done to retrieve catalog folder tenantsetting
                ErrorXML = objinfrastructureFacadeClass.GetTenantSetting("CATALOGER/MOUNTPOINT", ref catalogFolder);

                // A failed setting lookup is returned as is, while an empty mount point is
                // reported with its own error code.
                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    return ErrorXML;
                }
                else
                {
                    if (string.IsNullOrEmpty(catalogFolder))
                    {
                        return ALSolutionCommon.PrepareErrorXML("CHECKIN_MOVEJOB_FILEWATCHERMOUNTPOINTNOTEXISTS", "");
                    }
                    else
                    {
                        // GetUserName falls back to the user ID when no LOGINNAME is found. It
                        // also overwrites ErrorXML, which the transfer call below replaces.
                        unameAlone = GetUserName(base.UserID);

                        //Modified on 2010-10-6 Summary: To solve long folder path
                        JobNamePath.Remove(0, JobNamePath.Length);
                        // JobNamePath is replaced by the caller's JobPath, so the instance state
                        // matches the job being moved even on an instance that did not prepare it.
                        JobNamePath.Append(JobPath);

                        FileTransfer objFileTransfer = new FileTransfer(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                        // FileListXML is passed by reference so that the transfer's updated list
                        // reaches the caller.
                        ErrorXML = objFileTransfer.MoveJob(ref FileListXML, catalogFolder, unameAlone);
                    }
                }
            }
            catch (Exception exp)
            {
                // The $BR$ token stays literally in the message text handed to PrepareErrorXML.
                ErrorXML = "Exception occured while moving job to catalog folder. Details are as follows,$BR$";
                ErrorXML += exp.Message;
                return ALSolutionCommon.PrepareErrorXML(ErrorXML);
            }
            return ErrorXML;
        }

        /// <summary>
        /// Prepare Additional Asset Information
        /// </summary>
        /// <param name="FacetInformationXML">Optional: Facet Information i.e. Attributes</param>
        /// <returns>error xml if any, else empty. the AssetInfo file has information regarding asset and physical location of file.</returns>
        public string PrepareAssetInfo(string FacetInformationXML, string SectionPath, string OriginalFileName, string AdditionalInfoXml, string DigitalAssetID, bool ForCheckIn)
        {
            //1. Create AssetInfo File
            //Declarations
            StringBuilder ResultXML = null;
            // PrepareAssetInfo writes the single-asset AssetInfo file into JobNamePath. It holds
            // ASSETINFO with check-in flags, a SECTION with the encoded path, one DIGITALASSET
            // with NAME, optional DIGITALASSETID, facet XML and additional info, and
            // DIGITALASSETCOUNT 1. When both facet and additional XML are given, typed additional
            // nodes are merged into the facet XML first so their values are not written twice. It
            // returns an empty string on success and error XML on any exception, including
            // malformed input XML.
            XmlDocument XmlDoc = null;
            XmlDocument xdocFacetInformation = null;
            StringBuilder xFacetInformation = null;

            try
            {
                // The merge needs both inputs. FacetInformationXML must be a single-rooted
                // document, and AdditionalInfoXml is wrapped in ADDITIONALINFO so a list of
                // sibling fragments can be parsed.
                if (!string.IsNullOrEmpty(FacetInformationXML) && !string.IsNullOrEmpty(AdditionalInfoXml))
                {
                    XmlDoc = new XmlDocument();
                    xdocFacetInformation = new XmlDocument();

                    XmlDoc.LoadXml(FacetInformationXML);
                    xFacetInformation = new StringBuilder(200);
                    xFacetInformation.Append("<ADDITIONALINFO>");
                    xFacetInformation.Append(AdditionalInfoXml);
                    xFacetInformation.Append("</ADDITIONALINFO>");

                    xdocFacetInformation.LoadXml(xFacetInformation.ToString());

                    // Only direct children of ADDITIONALINFO that carry a TYPE attribute take
                    // part. The list is materialised with ToList before the loop removes matched
                    // nodes.
                    foreach (XmlNode xNodeToCheck in xdocFacetInformation.SelectNodes("/ADDITIONALINFO/*[@TYPE]").Cast<XmlNode>().ToList())
                    {
                        // A typed node matches when the facet root has a child with the same
                        // element name, for example PHOTO in both documents.
                        if (XmlDoc.DocumentElement.SelectSingleNode(xNodeToCheck.Name) != null)
                        {
                            //matching Node{ "FUNDAMENT","PHOTO","SALSFCCAMPAIGN"}
                            foreach (XmlNode xChildNodeToCheck in xNodeToCheck.ChildNodes[0].ChildNodes)
                            {
                                //child node attributes:
                                if (XmlDoc.DocumentElement.SelectSingleNode(xNodeToCheck.Name + "/" + xNodeToCheck.ChildNodes[0].Name + "/" + xChildNodeToCheck.Name) != null)
                                {
                                    // Each grandchild's value overwrites the same-named element
                                    // found under the facet's matching node by the path
                                    // name/firstChildName/field. With PHOTO/DATA/TITLE in both,
                                    // the facet TITLE takes the additional text.
                                    XmlDoc.DocumentElement.SelectSingleNode(xNodeToCheck.Name + "/" + xNodeToCheck.ChildNodes[0].Name + "/" + xChildNodeToCheck.Name).InnerXml = xChildNodeToCheck.InnerXml;
                                }
                                else
                                {
                                    // Fields absent from the facet XML are appended as whole
                                    // elements at the first-child level. A typed node without
                                    // children throws on ChildNodes[0], and the catch turns that
                                    // into error XML.
                                    XmlDoc.DocumentElement.SelectSingleNode(xNodeToCheck.Name + "/" + xNodeToCheck.ChildNodes[0].Name).InnerXml += xChildNodeToCheck.OuterXml;
                                }

                            }

                            // Removing the merged node from the additional document keeps it out
                            // of the AdditionalInfoXml that is appended below.
                            xNodeToCheck.ParentNode.RemoveChild(xNodeToCheck);

                        }
                    }
                    //combine XmlDoc.DocumentElement.InnerXml and xdocFacetInformation.DocumentElement.InnerXml

                    FacetInformationXML = XmlDoc.DocumentElement.InnerXml;
                    // Both values lose their root wrappers here and are later written as sibling
                    // elements inside DIGITALASSET.
                    AdditionalInfoXml = xdocFacetInformation.DocumentElement.InnerXml;

                }
                else
                {
                    // Without a merge, only a FACETINFORMATION wrapper is stripped. A null
                    // FacetInformationXML stays null and is skipped when the result is assembled.
                    if (FacetInformationXML != null && FacetInformationXML.IndexOf("<FACETINFORMATION>") != -1)
                    {
                        FacetInformationXML = FacetInformationXML.Replace("<FACETINFORMATION>", "");
                        FacetInformationXML = FacetInformationXML.Replace("</FACETINFORMATION>", "");
                    }
                }

                // The file name becomes NAME element text. Any '' sequence produced by the
                // encoding is collapsed to a single apostrophe, as in PrepareJob.
                ALSolutionCommon.EncodeSpecialCharacters(ref OriginalFileName);
                if (OriginalFileName.IndexOf("''") != -1)
                {
                    OriginalFileName = OriginalFileName.Replace("''", "'");
                }

                // Required. Create Asset Information XML
                ResultXML = new StringBuilder();
                // Both branches mark ForCheckin TRUE; a false ForCheckIn only adds
                // EnableVersioning='TRUE'.
                if (ForCheckIn)
                {
                    ResultXML.Append("<ASSETINFO ForCheckin='TRUE'>");
                }
                else
                {
                    ResultXML.Append("<ASSETINFO ForCheckin='TRUE' EnableVersioning='TRUE'>");
                }
                ALSolutionCommon.EncodeSpecialCharacters(ref SectionPath);
                ResultXML.AppendFormat("<SECTION Path=\"{0}\">", SectionPath);
                // Setting CheckForMandatoryFacets to false adds CheckForMandatoryFacet='False' to
                // DIGITALASSET; the default true writes the bare element.
                if (!CheckForMandatoryFacets)
                {
                    ResultXML.Append("<DIGITALASSET CheckForMandatoryFacet='False'>");
                }
                else
                {
                    ResultXML.Append("<DIGITALASSET>");
                }

                ResultXML.AppendFormat("<NAME>{0}</NAME>", OriginalFileName);
                if (!string.IsNullOrEmpty(DigitalAssetID))
                {
                    ResultXML.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetID);
                }
                if (!string.IsNullOrEmpty(FacetInformationXML))
                {
                    ResultXML.Append(FacetInformationXML);
                }
                if (!string.IsNullOrEmpty(AdditionalInfoXml))
                {
                    ResultXML.Append(AdditionalInfoXml);
                }
                ResultXML.Append("</DIGITALASSET>");
                ResultXML.Append("</SECTION>");
                // The single-asset job always reports a count of 1, whereas the batch writer
                // counts Original files.
                ResultXML.AppendFormat("<DIGITALASSETCOUNT>{0}</DIGITALASSETCOUNT>", "1");
                ResultXML.Append("</ASSETINFO>");

                // The file is named AssetInfo, with no extension, inside the current job folder
                // and replaces any existing file of that name. StreamWriter writes UTF-8 by
                // default.
                System.IO.StreamWriter WriteAssetInfo = new System.IO.StreamWriter(JobNamePath.ToString() + "\\AssetInfo");
                WriteAssetInfo.Write(ResultXML.ToString());
                WriteAssetInfo.Close();
            }
            catch (Exception exp)
            {
                return ALSolutionCommon.PrepareErrorXML("Error occured while preparing AssetInfo file :" + exp.Message);
            }

            return "";
        }

        /// <summary>
        /// called on post-check-in to check-in assets
        /// </summary>
        /// <param name="DigitalAssetCollection">DigitalAssetCollection xml</param>
        public void CatalogDigitalAssets(string DigitalAssetCollection, string SectionID, string AdditionalInfoXml)
        {
            // CatalogDigitalAssets packages its arguments with the session temp path and the
            // current Windows identity, starts CatalogAssetsAsynch on a new thread and returns at
            // once. Results and errors become visible only through the instance's ErrorXML field.
            // The thread object is kept in ThreadCatalogAssets, which the worker refers to when it
            // finishes.
            CatalogDigitalAssetInput obj_CatalogDigitalAssetInput;
            string SharedDrivePath = null;

            ParameterizedThreadStart thrdold;

            SharedDrivePath = ALSolutionCommon.GetTempPath(SessionID);

            obj_CatalogDigitalAssetInput = new CatalogDigitalAssetInput();
            obj_CatalogDigitalAssetInput.AdditionalInfoXml = AdditionalInfoXml;
            obj_CatalogDigitalAssetInput.SectionID = SectionID;
            obj_CatalogDigitalAssetInput.DigitalAssetCollection = DigitalAssetCollection;
            obj_CatalogDigitalAssetInput.SharedDrivePath = SharedDrivePath;
            obj_CatalogDigitalAssetInput.User = WindowsIdentity.GetCurrent();  //Stored the instance of current user process to take effect in thre thread.

            thrdold = new ParameterizedThreadStart(CatalogAssetsAsynch);
            ThreadCatalogAssets = new Thread(thrdold);
            // A background thread does not keep the process alive, so the job can be cut short if
            // the host shuts down before the worker completes.
            ThreadCatalogAssets.IsBackground = true;
            ThreadCatalogAssets.Name = "CatalogAssetsAsynch";
            ThreadCatalogAssets.Start(obj_CatalogDigitalAssetInput);
        }

        /// <summary>
        /// Executes each assets in threads to reduce the load off waiting period
        /// </summary>
        /// <param name="ObjCreateDigitalAssetInput">a xml consisting asset id,pathetc to spool for checkin</param>
        public void CatalogAssetsAsynch(object ObjCreateDigitalAssetInput)
        {
            // CatalogAssetsAsynch is the worker. It optionally impersonates the captured user and
            // collects file information for the asset IDs, which downloads renditions and writes
            // metadata as side effects. It wraps that information in an UploadedFiles element
            // carrying SectionID and prepares the batch job. When that produced a folder hierarchy
            // and no error, it moves the job to the cataloger. Errors land in ErrorXML; exceptions
            // from the preparation steps leave the method after the finally block has undone
            // impersonation.
            XPathDocument XPDoc = null;
            XPathNavigator xPNavFile = null;

            StringBuilder sbFinalData = null;

            string FileData = "";

            string FolderHierarchy = null;
            string sharedDrive = null;

            WindowsIdentity userAcc = null;
            bool bRet = false;
            WindowsImpersonationContext ic = null;

            // The cast unboxes the struct passed to Thread.Start; any other argument type throws
            // InvalidCastException.
            CatalogDigitalAssetInput objCatalogDigitalAssetInput = (CatalogDigitalAssetInput)ObjCreateDigitalAssetInput;
            sharedDrive = ConfigurationManager.AppSettings["SHAREDDRIVEROOT"];
            // Impersonation happens only when the SHAREDDRIVEROOT app setting is non-empty, and
            // bRet records this so the finally block undoes exactly what was done.
            if (!string.IsNullOrEmpty(sharedDrive))
            {
                //Impersonate
                userAcc = objCatalogDigitalAssetInput.User;
                ic = userAcc.Impersonate();
                //Set flag for impersonation
                bRet = true;
            }

            try
            {
            string DigitalAssetCollection = objCatalogDigitalAssetInput.DigitalAssetCollection;
            string SectionID = objCatalogDigitalAssetInput.SectionID;
            string AdditionalInfoXml = objCatalogDigitalAssetInput.AdditionalInfoXml;

            ErrorXML = "";
            sbFinalData = new StringBuilder();

            // GetFileInformation returns null after a failed search or any exception, and an empty
            // string when no rendition was found. In both cases sbFinalData stays empty and no job
            // is prepared.
            FileData = GetFileInformation(DigitalAssetCollection);
            string JobPath = "";

            // SectionID goes into a single-quoted attribute that PrepareJobAsynch reads back. The
            // File elements inside come from PrepareFileInformationXml.
            if (!string.IsNullOrEmpty(FileData))
            {
                //Add Information Collection Header
                sbFinalData.Append("<UploadedFiles SectionID='" + SectionID + "'>");

                //Add File Infomation
                sbFinalData.Append(FileData);

                sbFinalData.Append("</UploadedFiles>");

            }

            if (!string.IsNullOrEmpty(sbFinalData.ToString()))
            {
                XPDoc = new XPathDocument(new StringReader(sbFinalData.ToString()));

                xPNavFile = XPDoc.CreateNavigator();

                // PrepareJobAsynch returns the AssetInfo writer's result, so an empty string means
                // the files were moved into the job folder and AssetInfo was written.
                ErrorXML = PrepareJobAsynch(xPNavFile, ref JobPath, ref FolderHierarchy, AdditionalInfoXml, true);

                if (string.IsNullOrEmpty(ErrorXML))
                {
                    // FolderHierarchy stays null when SectionID was empty or no Original rendition
                    // existed; nothing is moved then.
                    if (!string.IsNullOrEmpty(FolderHierarchy))
                    {
                        // The hierarchy string doubles as the file list handed to MoveJob.
                        ErrorXML = MoveJob(JobPath, ref FolderHierarchy);
                    }
                }
            }

            }
            finally
            {
            //UNDO for Impersonation
            if (bRet)
            {
                ic.Undo();
            }
            }

            ThreadCatalogAssets.Abort();
        }

        /// <summary>
        /// check if the service is running
        /// </summary>
        /// <param name="ServiceName">CATALOGER/ASSETDOWNLOAD</param>
        /// <returns>true, if running else false</returns>
        public bool IsServiceRunning(string ServiceName)
        {
            // IsServiceRunning checks a Windows service on this machine only when the registry
            // marks the cataloger as installed and as primary here. Otherwise it builds the remote
            // infrastructure service URL from the CATALOGER registry values and asks that service,
            // sending the session identity in a SOAP header.
            string Value = null;
            string Protocol = null;
            string Host = null;
            string ServicePath = null;
            SolreVo.InfrastructureService ObjInfrastructureService = null;
            SolreVo.ALServiceHeader ObjALServiceHeader = null;

            // if cataloger is installed locally as primary cataloger then local check, else remote call

            Value = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\", "CatalogerInstalled");
            string IsPrimaryStgController = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "IsPrimaryCataloger");
            // Both flags must read exactly 1. A missing value or any other text falls through to
            // the remote call.
            if (Value == "1")
            {
                if (!string.IsNullOrEmpty(IsPrimaryStgController) && IsPrimaryStgController == "1")
                {
                    // The local check through ALCommon.IsServiceRunning is used only in the
                    // installed-and-primary case.
                    return ALCommon.IsServiceRunning(ServiceName);
                }
            }

            Protocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Communication Protocol");
            Host = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Server Address");

            // Protocol and host are joined without a separator, so the registry protocol value
            // must already end with whatever precedes the host.
            ServicePath = Protocol + Host + "/ALServices/SolreVo.asmx";

            //Creating and calling remote service
            //Creating object of proxy. i.e. service caller.
            ObjInfrastructureService = new SolreVo.InfrastructureService();
            ObjInfrastructureService.Url = ALCommon.GetURLWithPortNumber(ServicePath);

            ObjALServiceHeader = new SolreVo.ALServiceHeader();
            // Convert.ToUInt64 throws FormatException for non-numeric IDs and OverflowException
            // for negative ones, so this call needs numeric session and user IDs.
            ObjALServiceHeader.UserID = Convert.ToUInt64(base.UserID);
            ObjALServiceHeader.SessionID = Convert.ToUInt64(base.SessionID);
            ObjALServiceHeader.TenantName = base.TenantName;
            ObjALServiceHeader.Language = base.CurrentLanguage;

            ObjInfrastructureService.ALServiceHeaderValue = ObjALServiceHeader;

            return ObjInfrastructureService.IsServiceRunning(ServiceName);

        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Get user name from user table based on user id.
        /// </summary>
        /// <returns>String with only name of user. rather than XML Document.  if not found then userid itself is returned.</returns>
        private string GetUserName(string UserID)
        {
            // GetUserName builds a USER entity search filtered on USERID, runs it through the
            // ALSearchWS web service and returns the first LOGINNAME it finds. If the service URL
            // is missing, the search reports an error, or no LOGINNAME comes back, it returns the
            // UserID it was given. As a side effect it writes the inherited ErrorXML and OutputXml
            // fields.
            Welbeza.WebServices.ALSearchWS.Search objSearch;
            string ServicePath = "";

            XPathDocument XPDoc;
            XPathNavigator XPNav;

            StringBuilder SbSearchXML = new StringBuilder();

            //Search Assets based on Search criteria Passed using Search Service
            SbSearchXML.Append("<INPUTXML>");
            // Values are concatenated into attributes and element text without encoding, so the
            // IDs and names are expected to be plain text.
            SbSearchXML.Append("<SESSIONINFO TenantName=\"" + base.TenantName + "\" Language=\"" + base.CurrentLanguage + "\" UserID=\"" + UserID + "\" SessionID=\"" + base.SessionID + "\"/>");
            SbSearchXML.Append("<SEARCHCOLLECTION>");

            SbSearchXML.Append("<SEARCH>");
            SbSearchXML.Append("<TARGETOBJECT>USER</TARGETOBJECT>");
            SbSearchXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            SbSearchXML.Append("<SORTCOLUMN>USERID</SORTCOLUMN>");
            SbSearchXML.Append("<SORTORDER>ASC</SORTORDER>");
            SbSearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            SbSearchXML.Append("<SEARCHSTRING/>");
            SbSearchXML.Append("<SEARCHALLFACETS>true</SEARCHALLFACETS>");
            SbSearchXML.Append("<FILTERMODE ApplyFilter=\"\"/>");
            SbSearchXML.Append("<FILTERLIST>");
            SbSearchXML.Append("<FILTER>");
            SbSearchXML.Append("<FIELDNAME>USERID</FIELDNAME>");
            SbSearchXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
            SbSearchXML.Append("<FIELDVALUE>" + UserID + "</FIELDVALUE>");
            SbSearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            SbSearchXML.Append("<NAVIGATIONPATH>USER</NAVIGATIONPATH>");
            SbSearchXML.Append("</FILTER>");
            SbSearchXML.Append("</FILTERLIST>");
            SbSearchXML.Append("<FIELDCOLLECTION>");
            SbSearchXML.Append("<TARGETENTITYFIELDS>");
            SbSearchXML.Append("<FIELD>USERID</FIELD>");
            SbSearchXML.Append("<FIELD>LOGINNAME</FIELD>");
            SbSearchXML.Append("</TARGETENTITYFIELDS>");
            SbSearchXML.Append("</FIELDCOLLECTION>");
            SbSearchXML.Append("</SEARCH>");

            SbSearchXML.Append("</SEARCHCOLLECTION>");
            SbSearchXML.Append("</INPUTXML>");

            objSearch = new Welbeza.WebServices.ALSearchWS.Search();
            // An empty service URL skips the search entirely and falls through to returning the
            // UserID.
            ServicePath = base.GetWebServiceURL("ALSearchWS");

            if (!string.IsNullOrEmpty(ServicePath))
            {
                objSearch.Url = ServicePath;
                ErrorXML = objSearch.DoSearch(SbSearchXML.ToString(), ref OutputXml);

                if (string.IsNullOrEmpty(ErrorXML))
                {
                    XPDoc = new XPathDocument(new StringReader(OutputXml));

                    XPNav = XPDoc.CreateNavigator();
                    // descendant:: takes the first LOGINNAME anywhere in the output.
                    XPNav = XPNav.SelectSingleNode("descendant::" + "LOGINNAME");
                    if (null != XPNav)
                    {
                        return XPNav.Value;
                    }
                }

            }

            return UserID;
        }

        /// <summary>
        /// Gets the SectionPath of the section for the SectionID.
        /// </summary>
        /// <param name="SectionID">section id to get the path</param>
        /// <param name="SectionPath">section path of the folder in DAM structure</param>
        /// <returns>returns the error message, if any. returns null if no error occurs</returns>
        public string GetSectionPath(string SectionID, ref string SectionPath)
        {
            // GetSectionPath runs a SECTION search filtered by SECTIONID through
            // SearchConfiguration.GetHierarchialData with authorization not required, and copies
            // SECTIONCOLLECTION/SECTION/PATH into SectionPath. It returns null on success, or the
            // search's error message with SectionPath cleared. If the search succeeds without a
            // PATH, SectionPath keeps whatever the caller passed in. Exceptions are rethrown to
            // the caller.
            string m_InputXml = null;
            string m_ErrorMessage = null;
            SearchConfiguration objSearch;

            string hierarchicalData = null;
            XPathDocument XPDoc = null;
            XPathNavigator xt = null;
            XPathNavigator xPNav = null;

            try
            {
                objSearch = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);

                m_InputXml = @"<SEARCH>
                                            <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
			                                <TARGETOBJECT>SECTION</TARGETOBJECT>
			                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
			                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
			                                <TARGETENTITY>
				                                <PRIVILEGENAME>READ</PRIVILEGENAME>				
				                                <FILTERLIST>
					                                <FILTER>
						                                <FILTERID>1</FILTERID>
						                                <EXPRESSION>SECTIONID</EXPRESSION>
						                                <OPERATOR>EQUALTO</OPERATOR>
						                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
						                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
					                                </FILTER>
				                                </FILTERLIST>
				                                <SELECTLIST>
					                                <EXPRESSION>
						                                <FIELDNAME>SECTIONID</FIELDNAME>
						                                <ALIAS>SECTIONID</ALIAS>
					                                </EXPRESSION>				
					                                <EXPRESSION>
						                                <FIELDNAME>PATH</FIELDNAME>
						                                <ALIAS>PATH</ALIAS>
					                                </EXPRESSION>					
				                                </SELECTLIST>
			                                </TARGETENTITY>
		                                </SEARCH>";

                // string.Format fills placeholders {0} to {4} in order; the template has no other
                // braces, so no literal text is mistaken for a placeholder.
                m_InputXml = string.Format(m_InputXml, SessionID, UserID, TenantName, CurrentLanguage, SectionID);

                m_ErrorMessage = objSearch.GetHierarchialData(m_InputXml, ref hierarchicalData);

                if (!string.IsNullOrEmpty(m_ErrorMessage))
                {
                    SectionPath = "";
                    return m_ErrorMessage;
                }

                if (!string.IsNullOrEmpty(hierarchicalData))
                {
                    XPDoc = new XPathDocument(new StringReader(hierarchicalData));

                    xPNav = XPDoc.CreateNavigator();
                    // The path is relative to the document root, so the output must have
                    // SECTIONCOLLECTION as its root element for PATH to be found.
                    xt = xPNav.SelectSingleNode(@"SECTIONCOLLECTION/SECTION/PATH");
                    if (null != xt)
                    {
                        SectionPath = xt.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return null;

        }

        /// <summary>
        /// prepares the search xml based on search critera for Given SectinID
        /// </summary>
        /// <param name="SectinID">Section id to return the search xml for.</param>
        /// <returns>Search xml based on search critera for Given SectinID</returns>
        private string PrepareSerchXml(string SectinID)
        {
            // Builds an INPUTXML search request for a SECTION by SECTIONID that returns SECTIONID
            // and PATH, in the same layout GetUserName uses for users. The ID and session values
            // are inserted without encoding.
            StringBuilder sbSearchXML = new StringBuilder();

            //Search Assets based on Search criteria Passed using Search Service
            sbSearchXML.Append("<INPUTXML>");
            sbSearchXML.Append("<SESSIONINFO TenantName=\"" + TenantName + "\" Language=\"" + CurrentLanguage + "\" UserID=\"" + UserID + "\" SessionID=\"" + SessionID + "\"/>");
            sbSearchXML.Append("<SEARCHCOLLECTION>");

            sbSearchXML.Append("<SEARCH>");
            sbSearchXML.Append("<TARGETOBJECT>SECTION</TARGETOBJECT>");
            sbSearchXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            sbSearchXML.Append("<SORTCOLUMN>SECTIONID</SORTCOLUMN>");
            sbSearchXML.Append("<SORTORDER>ASC</SORTORDER>");
            sbSearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            sbSearchXML.Append("<SEARCHSTRING/>");
            sbSearchXML.Append("<SEARCHALLFACETS>true</SEARCHALLFACETS>");
            sbSearchXML.Append("<FILTERMODE ApplyFilter=\"\"/>");
            sbSearchXML.Append("<FILTERLIST>");
            sbSearchXML.Append("<FILTER>");
            sbSearchXML.Append("<FIELDNAME>SECTIONID</FIELDNAME>");
            sbSearchXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
            sbSearchXML.Append("<FIELDVALUE>" + SectinID + "</FIELDVALUE>");
            sbSearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            sbSearchXML.Append("<NAVIGATIONPATH>SECTION</NAVIGATIONPATH>");
            sbSearchXML.Append("</FILTER>");
            sbSearchXML.Append("</FILTERLIST>");
            sbSearchXML.Append("<FIELDCOLLECTION>");
            sbSearchXML.Append("<TARGETENTITYFIELDS>");
            sbSearchXML.Append("<FIELD>SECTIONID</FIELD>");
            sbSearchXML.Append("<FIELD>PATH</FIELD>");
            sbSearchXML.Append("</TARGETENTITYFIELDS>");
            sbSearchXML.Append("</FIELDCOLLECTION>");
            sbSearchXML.Append("</SEARCH>");

            sbSearchXML.Append("</SEARCHCOLLECTION>");
            sbSearchXML.Append("</INPUTXML>");

            return sbSearchXML.ToString();
        }

        /// <summary>
        /// Returns the value for the key. 
        /// </summary>
        /// <param name="Key">registry key</param>
        /// <param name="StringKey">value key to retrive the value</param>
        /// <returns>the value,if found for the key. else NULL</returns>
        public string ReadRegistryKey(string Key, string StringKey)
        {
            // Returns whatever ALCommon.ReadRegistryValue gives for the key path and value name,
            // null when it finds nothing per the summary above; exceptions pass through to the
            // caller.
            string m_ReadRegistryKey = null;

            try
            {
                m_ReadRegistryKey = ALCommon.ReadRegistryValue(Key, StringKey);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return m_ReadRegistryKey;
        }

        /// <summary>
        /// Prepare Job to be moved to Cataloger, After Asset Check in
        /// </summary>
        /// <param name="xNavigator">Required: Navigator containing Asset(s) Information</param>
        /// <returns>error xml, if any</returns>
        private string PrepareJobAsynch(XPathNavigator xNavigator, ref string JobPath, ref string FolderHierarchy, string AdditionalInfoXml, bool ForCheckIn)
        {
            // PrepareJobAsynch is the batch counterpart of PrepareJob. It needs an UploadedFiles
            // element with a non-empty SectionID and an Original File. It names the job
            // CatalogJob_ plus a timestamp and moves each File element's file, taken from the
            // element text, into a rendition subfolder under its OriginalFileName attribute.
            // PrepareBatchCatalogAssetInfo then writes AssetInfo for all assets. The return value
            // is that writer's result, GetSectionPath's error, or a directory error. With no
            // SectionID or no Original file it returns an empty string and leaves JobPath and
            // FolderHierarchy untouched; other exceptions are rethrown.
            XPathNodeIterator xFileNodes = null;
            XPathNavigator xRenditionNode = null;
            XPathNavigator xSectionIDNode = null;

            string FacetInformationXML = "";
            string m_FileName = "";
            string m_FolderName = "";
            string m_ActualFileName = "";
            string fileFoldName = "";
            string m_ItemName = "";
            string SectionID = "";
            string sectionPath = "";

            try
            {
                // Required. Create Asset Information XML
                xSectionIDNode = xNavigator.SelectSingleNode("descendant::" + "UploadedFiles");
                SectionID = xSectionIDNode.GetAttribute("SectionID", "");

                if (!string.IsNullOrEmpty(SectionID))
                {
                    // GetSectionPath's message is kept in the shared ErrorXML as well as returned.
                    ErrorXML = GetSectionPath(SectionID, ref sectionPath);

                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        return ErrorXML;
                    }

                    xRenditionNode = xNavigator.SelectSingleNode("descendant::File[@RenditionType='Original']");

                    if (null != xRenditionNode)
                    {
                        m_FileName = xRenditionNode.InnerXml;
                        m_ActualFileName = m_FileName.Substring(m_FileName.LastIndexOf("\\") + 1);
                        ALSolutionCommon.DecodeSpecialCharacters(ref m_ActualFileName);

                        // A fixed item name is used because one job holds many assets, so the job
                        // folder name does not depend on file names and no length check is made
                        // here.
                        m_ItemName = "CatalogJob";

                        //added one more format so that same asset name should not be repeated again; 
                        //and causing the cataloger attempts to overwrite the folder.
                        JobName.AppendFormat("{0}_{1}{2}{3}{4}{5}{6}", m_ItemName, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                        InstallationDir = ALSolutionCommon.GetInstallationDir();
                        // Create JobName Based on Dates
                        JobNamePath.AppendFormat("{0}\\{1}\\{2}\\{3}", ALSolutionCommon.GetTempPath(base.SessionID), base.UserID, TempJobFolderName, JobName);
                        try
                        {
                            if (!Directory.Exists(JobNamePath.ToString()))
                            {
                                Directory.CreateDirectory(JobNamePath.ToString());
                            }

                        }
                        catch (Exception FileException)
                        {
                            return ALSolutionCommon.PrepareErrorXML("Cannot create Job directory: " + FileException.Message);
                        }

                        //Done to handle special character correctly
                        fileFoldName = JobName.ToString();
                        ALSolutionCommon.EncodeSpecialCharacters(ref fileFoldName);

                        StringBuilder sbHierarchy = new StringBuilder();
                        sbHierarchy.Append("<FOLDERCOLLECTION>");
                        sbHierarchy.Append("<FOLDER Name=\"" + fileFoldName + "\">");

                        xFileNodes = xNavigator.Select("descendant::File");
                        foreach (XPathNavigator xRendition in xFileNodes)
                        {
                            //Create Folder
                            m_FolderName = xRendition.GetAttribute("NTFSFolder", "");

                            // NTFSFolder values such as Originals or Previews are derived by
                            // PrepareFileInformationXml from the rendition type; the containment
                            // check still runs before the folder is created.
                            EnsurePathWithinFolder(JobNamePath.ToString(), JobNamePath.ToString() + "\\" + m_FolderName);

                            if (!Directory.Exists(JobNamePath.ToString() + "\\" + m_FolderName))
                            {
                                Directory.CreateDirectory(JobNamePath.ToString() + "\\" + m_FolderName);
                            }

                            // OriginalFileName may carry an occurrence prefix for duplicate names,
                            // so two assets both named photo.jpg land as photo.jpg and 1_photo.jpg
                            // in the same folder.
                            m_FileName = xRendition.GetAttribute("OriginalFileName", "");

                            ALSolutionCommon.DecodeSpecialCharacters(ref m_FileName);

                            m_FileName = JobNamePath.ToString() + "\\" + m_FolderName + "\\" + m_FileName;
                            EnsurePathWithinFolder(JobNamePath.ToString() + "\\" + m_FolderName, m_FileName);

                            // xRendition.Value is the element text, the downloaded file path
                            // written by PrepareFileInformationXml. The file is moved out of the
                            // download folder into the job.
                            File.Move(xRendition.Value, m_FileName);

                            fileFoldName = m_FileName;
                            ALSolutionCommon.EncodeSpecialCharacters(ref fileFoldName);

                            sbHierarchy.Append("<SUBFOLDER Name='" + m_FolderName + "'>");
                            sbHierarchy.Append("<FILE>" + fileFoldName + "</FILE>");
                            sbHierarchy.Append("</SUBFOLDER>");

                        }

                        //Adding the AssetInformation for the checkined asset
                        FacetInformationXML = PrepareBatchCatalogAssetInfo(sectionPath, AdditionalInfoXml, xNavigator, ForCheckIn);

                        // Unlike PrepareJob, no '' collapsing is applied to the encoded paths in
                        // this method.
                        fileFoldName = JobNamePath.ToString();
                        ALSolutionCommon.EncodeSpecialCharacters(ref fileFoldName);
                        sbHierarchy.Append("<FILE>" + fileFoldName + "\\AssetInfo" + "</FILE>");

                        sbHierarchy.Append("</FOLDER>");
                        sbHierarchy.Append("</FOLDERCOLLECTION>");

                        FolderHierarchy = sbHierarchy.ToString();
                        JobPath = JobNamePath.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return FacetInformationXML;
        }

        /// <summary>
        /// Generates file information from the results returned from search call for the given asset ids
        /// </summary>
        /// <param name="AssetIDList">comma separated asset ids to search for the required list</param>
        /// <returns>the file information combined as a result of search call.</returns>
        private string GetFileInformation(string AssetIDList)
        {
            // GetFileInformation searches CONTENTREVISION records of the given digital asset IDs
            // together with their Original, Preview and Thumbnail renditions. Each revision's
            // renditions become File elements via PrepareFileInformationXml, which downloads files
            // not already present. It also fetches the assets' facet metadata through
            // PrepareMetaDataXmlForAssets and writes it to SessionID_AssetMetaData.xml in the
            // session download folder for PrepareBatchCatalogAssetInfo. It returns the
            // concatenated File elements, an empty string when nothing matched, or null when the
            // search failed or anything threw.
            StringBuilder InputXml = null;
            string OutputXML = "";
            string m_ErrorMessage = "";
            string fileNames = "";

            SearchConfiguration objSearch;
            XmlDocument XmlDoc = null;
            XmlNode tmpNode = null;
            XmlNodeList XmlNodes = null;
            XmlNode NTFSNode = null;

            string tmpOrgFileName = "";
            string tmpExt = "";
            string DigitalAssetID = "";

            StringBuilder sbUploadFiles = null;

            Hashtable htAssetsUploaded = new Hashtable();
            int occurenceCntr = 0;

            string retSingleFile = null;
            try
            {

                #region Search Asset Digital Asset Files based on Digital Asset ID list

                InputXml = new StringBuilder();

                InputXml.Append("<INPUTXML>");
                InputXml.AppendFormat("<SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>", TenantName, CurrentLanguage, UserID, SessionID);
                InputXml.Append("<SEARCHCOLLECTION>");

                InputXml.Append("<SEARCH>");
                InputXml.Append("<TARGETOBJECT>CONTENTREVISION</TARGETOBJECT>");
                InputXml.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                InputXml.Append("<SORTCOLUMN>CONTENTREVISIONID</SORTCOLUMN>");
                InputXml.Append("<SORTORDER>ASC</SORTORDER>");
                InputXml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                InputXml.Append("<SEARCHSTRING/>");
                InputXml.Append("<SEARCHALLFACETS>true</SEARCHALLFACETS>");
                InputXml.Append("<FILTERMODE ApplyFilter=''/>");
                InputXml.Append("<FILTERLIST>");
                InputXml.Append("<FILTER>");
                InputXml.Append("<FIELDNAME>DIGITALASSETID</FIELDNAME>");
                InputXml.Append("<OPERATOR>IN</OPERATOR>");
                // The list is wrapped in parentheses for the IN operator, so it must be
                // comma-separated, for example 12,15,31.
                InputXml.AppendFormat("<FIELDVALUE>({0})</FIELDVALUE>", AssetIDList);  // Need DigitalAssetIDs separated with Comma
                InputXml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                InputXml.Append("<NAVIGATIONPATH>CONTENTREVISION.DIGITALASSET_CURRENTREVISION</NAVIGATIONPATH>");
                InputXml.Append("</FILTER>");
                // Three RENDITIONTYPE filters on the rendition relation request the three
                // rendition kinds handled below.
                InputXml.Append("<FILTER>");
                InputXml.Append("<FIELDNAME>RENDITIONTYPE</FIELDNAME>");
                InputXml.Append("<OPERATOR>LIKE</OPERATOR>");
                InputXml.Append("<FIELDVALUE>Thumbnail</FIELDVALUE>");
                InputXml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                InputXml.Append("<NAVIGATIONPATH>CONTENTREVISION.CONTENTREVISION_RENDITION</NAVIGATIONPATH>");
                InputXml.Append("</FILTER>");
                InputXml.Append("<FILTER>");
                InputXml.Append("<FIELDNAME>RENDITIONTYPE</FIELDNAME>");
                InputXml.Append("<OPERATOR>LIKE</OPERATOR>");
                InputXml.Append("<FIELDVALUE>Original</FIELDVALUE>");
                InputXml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                InputXml.Append("<NAVIGATIONPATH>CONTENTREVISION.CONTENTREVISION_RENDITION</NAVIGATIONPATH>");
                InputXml.Append("</FILTER>");
                InputXml.Append("<FILTER>");
                InputXml.Append("<FIELDNAME>RENDITIONTYPE</FIELDNAME>");
                InputXml.Append("<OPERATOR>LIKE</OPERATOR>");
                InputXml.Append("<FIELDVALUE>Preview</FIELDVALUE>");
                InputXml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                InputXml.Append("<NAVIGATIONPATH>CONTENTREVISION.CONTENTREVISION_RENDITION</NAVIGATIONPATH>");
                InputXml.Append("</FILTER>");
                InputXml.Append("</FILTERLIST>");
                InputXml.Append("<FIELDCOLLECTION>");
                InputXml.Append("<TARGETENTITYFIELDS>");
                InputXml.Append("<FIELD>CONTENTREVISIONID</FIELD>");
                InputXml.Append("</TARGETENTITYFIELDS>");
                InputXml.Append("<RELATEDENTITYFIELDS NavigationPath='CONTENTREVISION.CONTENTREVISION_RENDITION'>");
                InputXml.Append("<FIELD>ASSETRENDITIONID</FIELD>");
                InputXml.Append("<FIELD>NAME</FIELD>");
                InputXml.Append("<FIELD>RENDITIONTYPE</FIELD>");
                InputXml.Append("<FIELD>FILENAME</FIELD>");
                InputXml.Append("<FIELD>ACTUALFILE</FIELD>");
                InputXml.Append("<FIELD>FILEFORMAT</FIELD>");
                InputXml.Append("<FIELD>FILESIZE</FIELD>");
                InputXml.Append("</RELATEDENTITYFIELDS>");
                InputXml.Append("<RELATEDENTITYFIELDS NavigationPath='CONTENTREVISION.DIGITALASSET_CURRENTREVISION'>");
                InputXml.Append("<FIELD>DIGITALASSETID</FIELD>");
                InputXml.Append("<FIELD>NAME</FIELD>");
                InputXml.Append("</RELATEDENTITYFIELDS>");
                InputXml.Append("</FIELDCOLLECTION>");
                InputXml.Append("</SEARCH>");

                InputXml.Append("</SEARCHCOLLECTION>");
                InputXml.Append("</INPUTXML>");

                #endregion Search Asset Digital Asset Files based on Digital Asset ID list


                sbUploadFiles = new StringBuilder();

                objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                m_ErrorMessage = objSearch.DoSearch(InputXml.ToString(), ref OutputXML);

                if (string.IsNullOrEmpty(m_ErrorMessage) && !string.IsNullOrEmpty(OutputXML))
                {
                    XmlDoc = new XmlDocument();
                    XmlDoc.LoadXml(OutputXML);

                    // Each CONTENTREVISION node is one asset's current revision, visited in the
                    // search's CONTENTREVISIONID order.
                    XmlNodes = XmlDoc.SelectNodes("descendant::" + "CONTENTREVISIONCOLLECTION/CONTENTREVISION");

                    for (int nCounter = 0; nCounter < XmlNodes.Count; nCounter++)
                    {
                        tmpOrgFileName = "";
                        tmpNode = XmlNodes[nCounter];

                        // Every revision must have a DIGITALASSETID under
                        // DIGITALASSET_CURRENTREVISION; a missing one throws, and the whole method
                        // then returns null.
                        DigitalAssetID = tmpNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/DIGITALASSET/DIGITALASSETID").InnerText;

                        //to get file name to be located in batchid folder
                        if (tmpNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/DIGITALASSET/NAME") != null)
                        {
                            tmpOrgFileName = tmpNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/DIGITALASSET/NAME").InnerText;

                            if (tmpOrgFileName.IndexOf(".") == -1)
                            {
                                NTFSNode = tmpNode.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION/RENDITIONTYPE" +
                                        "[text()='" + "Original" + "']/FILEFORMAT");

                                if (null != NTFSNode)
                                {
                                    tmpExt = NTFSNode.InnerText;
                                    tmpOrgFileName = tmpOrgFileName + "." + tmpExt;
                                }
                            }
                            //This is required to handle duplicate filenames
                            //for file1.jpg, file2.jpg and then also file1.TIFF will be file1.TIFF
                            // if this occurrence of file1 comes twice and if it is 2nd time, then it will be 
                            // file2.TIFF. .TIFF because every asset will have one original
                            // orignif file1.GIF = > for above file1 will be file1.GIF
                            // orignif file1.GIF = > for above file2 will be file2.GIF
                        }
                        // Duplicate detection is case-insensitive through ToUpper keys. The first
                        // photo.jpg gets counter 0, a later PHOTO.JPG gets 1, a third gets 2.
                        // PrepareFileInformationXml turns a non-zero counter into a prefix such as
                        // 1_.
                        if (!htAssetsUploaded.Contains(tmpOrgFileName.ToUpper()))
                        {
                            htAssetsUploaded.Add(tmpOrgFileName.ToUpper(), 0);
                            occurenceCntr = 0;
                        }
                        else
                        {
                            occurenceCntr = (int)htAssetsUploaded[tmpOrgFileName.ToUpper()];
                            occurenceCntr++;
                            htAssetsUploaded[tmpOrgFileName.ToUpper()] = occurenceCntr;
                        }

                        //Generate Information XML for Original Rendition 
                        NTFSNode = tmpNode.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Original']");
                        if (NTFSNode != null)
                        {
                            fileNames = PrepareFileInformationXml(NTFSNode, tmpOrgFileName, occurenceCntr, DigitalAssetID);
                            sbUploadFiles.Append(fileNames);
                        }

                        //Generate Information XML for Preview Rendition 
                        NTFSNode = tmpNode.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Preview']");
                        if (NTFSNode != null)
                        {
                            fileNames = PrepareFileInformationXml(NTFSNode, tmpOrgFileName, occurenceCntr, DigitalAssetID);
                            sbUploadFiles.Append(fileNames);
                        }

                        //Generate Information XML for Thumblan Vignette Rendition 
                        NTFSNode = tmpNode.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Thumbnail']");
                        if (NTFSNode != null)
                        {
                            fileNames = PrepareFileInformationXml(NTFSNode, tmpOrgFileName, occurenceCntr, DigitalAssetID);
                            sbUploadFiles.Append(fileNames);
                        }

                        fileNames = null;
                    }

                    //Retrieve metaData
                    string metaDataReturnStr = PrepareMetaDataXmlForAssets(AssetIDList);

                    // The metadata file is written only when PrepareMetaDataXmlForAssets returned
                    // a document; otherwise an existing file of that name is left as it is.
                    if (metaDataReturnStr != null)
                    {
                        // The path is the download folder followed directly by
                        // SessionID_AssetMetaData.xml; PrepareBatchCatalogAssetInfo reads the same
                        // name with a backslash inserted.
                        string path = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + SessionID + "_AssetMetaData.xml";
                        //string to txt file of download folder
                        System.IO.StreamWriter WriteAssetInfo = new System.IO.StreamWriter(path);
                        WriteAssetInfo.Write(metaDataReturnStr);
                        WriteAssetInfo.Close();
                    }
                }
                else
                {
                    retSingleFile = null;
                    return retSingleFile;
                }
            }
            catch (Exception)
            {

                // Any exception, including one from the metadata step, discards the collected File
                // elements and returns null, which CatalogAssetsAsynch treats as nothing to
                // catalogue.
                retSingleFile = null;
                return retSingleFile;

            }

            return sbUploadFiles.ToString();
        }

        /// <summary>
        /// prepare file information xml for each ASSETREDNITION node
        /// </summary>
        /// <param name="RenditionNode">ASSETRENDITION node of an asset</param>
        /// <param name="OriginalFileName">Original file name</param>
        /// <param name="occurenceCntr">count of occurences of the file name</param>
        /// <param name="DigitalAssetID">digital asset id</param>
        /// <returns>returns file information xml</returns>
        private string PrepareFileInformationXml(XmlNode RenditionNode, string OriginalFileName, int occurenceCntr, string DigitalAssetID)
        {
            // PrepareFileInformationXml turns one ASSETRENDITION node into a File element. It
            // derives the stored file name and reuses a file already in the session download
            // folder named OBJECTID.extension, or fetches it with GetFileAsynch. The element
            // carries RenditionType, NTFSFolder, DigitalAssetID, OriginalFileName and
            // ActualFileName attributes, with the local file path as its text. It returns an empty
            // string when the node has no FILESYSTEM child or no path could be obtained.
            XmlNode FileSystemNode = null, detailsNode = null;
            string m_RenditionType = "";
            string m_filePath = "";

            // Prepare xml as per GP requirement
            StringBuilder sbFileXml = new StringBuilder(100);

            string extension = "";

            // RENDITIONTYPE and FILEFORMAT are optional. Missing ones leave empty strings, so a
            // non-original rendition without FILEFORMAT gets a name ending in a bare dot, such as
            // photo.jpg. with a trailing dot.
            if (RenditionNode.SelectSingleNode("RENDITIONTYPE") != null)
            {
                m_RenditionType = RenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText;
            }

            detailsNode = RenditionNode.SelectSingleNode("FILEFORMAT");

            if (detailsNode != null)
            {
                extension = detailsNode.InnerText;
            }

            string actualFileName = null;

            FileSystemNode = RenditionNode.SelectSingleNode("FILESYSTEM");
            if (null != FileSystemNode)
            {
                string temp = "";
                // Non-original renditions get the asset name plus their FILEFORMAT, so a png
                // preview of photo.jpg is named photo.jpg.png; the original keeps the asset name
                // unchanged.
                if (!m_RenditionType.ToUpper().Equals("ORIGINAL"))
                {
                    temp = OriginalFileName + "." + extension;
                }
                else
                {
                    temp = OriginalFileName;
                }

                actualFileName = temp;
                // ActualFileName keeps the unprefixed name, while OriginalFileName gets the
                // occurrence prefix: counter 2 turns photo.jpg into 2_photo.jpg.
                if (occurenceCntr > 0)
                {
                    temp = string.Format("{0}_{1}", occurenceCntr.ToString(), temp);
                }

                // The cache name is the first FILESYSTEM child's OBJECTID plus the extension
                // DamCommon.GetFileExtension takes from its NAME, the same file name GetFileAsynch
                // downloads to. A file already present is reused without a new download.
                string tempFile = FileSystemNode.FirstChild.SelectSingleNode("OBJECTID").InnerText + "." + DamCommon.GetFileExtension(FileSystemNode.FirstChild.SelectSingleNode("NAME").InnerText);
                string sharedFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + tempFile;

                if (!System.IO.File.Exists(sharedFilePath))
                {
                    m_filePath = GetFileAsynch(FileSystemNode, m_RenditionType, temp);
                }
                else
                {
                    m_filePath = sharedFilePath;
                }

                // An empty path means the fetch failed, and the rendition is left out of the job
                // without an error.
                if (!string.IsNullOrEmpty(m_filePath))
                {
                    // NTFSFolder is the rendition type with s appended, giving folder names such
                    // as Originals, Previews and Thumbnails. Placeholder {0} feeds both
                    // attributes.
                    sbFileXml.AppendFormat("<File RenditionType='{0}' NTFSFolder='{0}s' DigitalAssetID='{1}' OriginalFileName='{2}' ActualFileName='{3}'>", m_RenditionType, DigitalAssetID, ALSolutionCommon.TrimAndReplaceSpecialChars(temp), ALSolutionCommon.TrimAndReplaceSpecialChars(actualFileName));
                    sbFileXml.Append(ALSolutionCommon.TrimAndReplaceSpecialChars(m_filePath));
                    sbFileXml.Append("</File>");
                }
            }

            return sbFileXml.ToString();
        }

        /// <summary>
        /// Copy the file from Mount point to a Temp location
        /// </summary>
        /// <param name="FileSystemNode">File System node</param>
        /// <param name="RenditionType">Rendition Type - Original/Thumbnail/Preview</param>
        /// <param name="GetFileName">File saved with name</param>
        /// <returns>Generate file name so the copied file can be identified and used</returns>
        public string GetFileAsynch(XmlNode FileSystemNode, string RenditionType, string GetFileName)
        {
            // GetFileAsynch fetches one rendition file in two steps. First, FileFacade.GetFile
            // resolves the FILESYSTEM node marked FileRequired. Then FileTransfer.GetFile
            // downloads it into the tenant download folder as OBJECTID.extension, using the media
            // server when ONMEDIASERVER says so. It returns the full local path on success, and an
            // empty string on any error or exception.
            string InputXml = null;
            XmlNode xNode = null;
            XmlNode xNodeChild = null;

            FileTransfer ObjFileTransfer = null;
            string dirPath = null;
            bool MediaServerFlag = false;

            try
            {
                if (FileSystemNode != null)
                {
                    ErrorXML = null;
                    //Common Required Parameters
                    ObjFileFacade = new FileFacade(SessionID, UserID, TenantName, CurrentLanguage);

                    //Attach node to get File in GetFile()

                    ((XmlElement)FileSystemNode.FirstChild).SetAttribute("FileRequired", "YES");

                    // The FILESYSTEM node is changed in place, so the caller's search document
                    // also gains the FileRequired and ObjectID attributes.
                    xNodeChild = FileSystemNode.SelectSingleNode("descendant::OBJECTID");
                    if (xNodeChild != null)
                    {
                        ((XmlElement)FileSystemNode).SetAttribute("ObjectID", xNodeChild.InnerText);
                    }

                    InputXml = FileSystemNode.OuterXml;

                    //Get File
                    ErrorXML = ObjFileFacade.GetFile(ref InputXml);


                    // Any non-empty error from the first step ends the fetch with an empty path.
                    if (ErrorXML != null && ErrorXML != "")
                    {
                        return "";
                    }

                    XmlDocument xDocTemp = new XmlDocument();
                    xDocTemp.LoadXml(InputXml);

                    // From here on the node comes from the XML returned by FileFacade, not from
                    // the caller's document.
                    FileSystemNode = xDocTemp.SelectSingleNode("//FILESYSTEM");

                    //Add Full Path to Temp node directory
                    xNode = FileSystemNode.OwnerDocument.CreateElement("SOURCEPATH");
                    // SOURCEPATH is added beside PATH with the same text; a missing PATH throws,
                    // and the catch returns an empty path.
                    xNode.InnerText = FileSystemNode.FirstChild.SelectSingleNode("PATH").InnerText;

                    ((XmlElement)FileSystemNode.FirstChild).AppendChild(xNode);


                    dirPath = ALSolutionCommon.GetDownloadFilePath(TenantName);

                    //Checked if the node exists or not
                    if (FileSystemNode.FirstChild.SelectSingleNode("ONMEDIASERVER") != null)
                    {
                        // Convert.ToBoolean accepts True or False in any letter case and throws on
                        // other text, which the catch turns into an empty path.
                        MediaServerFlag = Convert.ToBoolean(FileSystemNode.FirstChild.SelectSingleNode("ONMEDIASERVER").InnerText);
                    }

                    ObjFileTransfer = new FileTransfer(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                    ObjFileTransfer.GetFilePath = dirPath;
                    ObjFileTransfer.UseMediaServer = MediaServerFlag;
                    OutputXml = FileSystemNode.OuterXml;

                    //Get File
                    ErrorXML = null;

                    ObjFileTransfer.DownloadFileName = FileSystemNode.FirstChild.SelectSingleNode("OBJECTID").InnerText + "." + DamCommon.GetFileExtension(FileSystemNode.FirstChild.SelectSingleNode("NAME").InnerText);

                    ErrorXML = ObjFileTransfer.GetFile(ref OutputXml);

                    // Success is tested as a null ErrorXML, so an empty-string error falls through
                    // to the empty return.
                    if (ErrorXML == null)
                    {
                        return dirPath + FileSystemNode.FirstChild.SelectSingleNode("OBJECTID").InnerText + "." + DamCommon.GetFileExtension(FileSystemNode.FirstChild.SelectSingleNode("NAME").InnerText);
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
            return "";
        }

        /// <summary>
        /// Prepare batch catalog assets additional meta information
        /// </summary>
        /// <returns>error xml if any, else empty. writes the assetinfo file which is used later to move all the files to catalog by the cataloger</returns>
        public string PrepareBatchCatalogAssetInfo(string SectionPath, string AdditionalInfoXml, XPathNavigator xNavigator, bool ForCheckIn)
        {
            // PrepareBatchCatalogAssetInfo writes the batch AssetInfo file with one DIGITALASSET
            // per Original File element in UploadedFiles, each carrying NAME with a display name.
            // When the metadata file has the asset, its DESCRIPTION, EXPIRYDATE and relation
            // subtrees are added and merged with the caller's additional info, following the facet
            // type tree in FacetsForDigitalAsset.xml. Both files come from the session download
            // folder, written earlier during GetFileInformation, and either may be absent. The
            // result goes to AssetInfo in JobNamePath, and the method returns an empty string or
            // error XML.
            StringBuilder InputXml = null;
            XmlDocument xDocAssetInfo = null;
            XPathDocument XPDoc;
            XmlNode tmpNode = null;

            XPathNavigator xIntNav;
            XPathNavigator xPNav = null;
            XPathNodeIterator typeIrNode, xt1;
            string m_IoFileName = "";
            string tmpFileName = "";
            string DigitalAssetID = "";
            XmlNode xNodeOrg = null, xNodeChild = null, xNodeChild2 = null, xNodeChild3 = null;
            string relationName = "";
            XmlDocument xDocTemp = null;
            string TypeName = "";
            string PrimaryKey = "";

            ALSolutionCommon.GetInstallationDir();

            string xmlAssetMetaDataFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + "\\" + SessionID + "_AssetMetaData.xml";
            string xmlAdditionalInfoFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + "\\FacetsForDigitalAsset.xml";

            try
            {

                // The facet type tree is loaded only if its file exists. InputXml then holds the
                // wrapped additional info, which is re-parsed into xDocTemp for each asset.
                if (File.Exists(xmlAdditionalInfoFilePath))
                {
                    XPDoc = new XPathDocument(xmlAdditionalInfoFilePath);
                    xPNav = XPDoc.CreateNavigator();

                    if (xPNav != null)
                    {
                        xDocTemp = new XmlDocument();
                        InputXml = new StringBuilder(200);
                        InputXml.Append("<ADDITIONALINFO>");
                        InputXml.Append(AdditionalInfoXml);
                        InputXml.Append("</ADDITIONALINFO>");
                    }
                }

                if (File.Exists(xmlAssetMetaDataFilePath))
                {
                    xDocAssetInfo = new XmlDocument();
                    xDocAssetInfo.Load(xmlAssetMetaDataFilePath);
                    // tmpNode is the DIGITALASSETCOLLECTION root of the metadata, or null when the
                    // file is missing; assets then get only NAME and whatever additional info
                    // merges in.
                    tmpNode = xDocAssetInfo.SelectSingleNode("DIGITALASSETCOLLECTION");
                }



                // Only Original renditions define assets here, so an asset with Preview and
                // Thumbnail files still counts once. xt1.Count later supplies DIGITALASSETCOUNT.
                xt1 = xNavigator.Select("descendant::" + "UploadedFiles/File[@RenditionType='Original']");

                ALSolutionCommon.EncodeSpecialCharacters(ref m_IoFileName);

                StringBuilder ResultXML = new StringBuilder();
                if (ForCheckIn)
                {
                    ResultXML.Append("<ASSETINFO ForCheckin='TRUE'>");
                }
                else
                {
                    // Unlike PrepareAssetInfo, a false ForCheckIn writes ForCheckin='FALSE'.
                    ResultXML.Append("<ASSETINFO ForCheckin='FALSE'>");
                }
                ALSolutionCommon.EncodeSpecialCharacters(ref SectionPath);
                ResultXML.AppendFormat("<SECTION Path=\"{0}\">", SectionPath);

                if (null != tmpNode)
                {
                // Every FILE under a BINDER in the metadata gets its FILEID appended to PATH, so a
                // PATH of P with FILEID 77 becomes P\77; files without FILEID are left unchanged.
                // The loop below does the same for FILE elements directly under FILESYSTEM.
                var sbReplacedPath = tmpNode.SelectNodes("DIGITALASSET/*/*/FILESYSTEM/BINDER/FILE");

                foreach (XmlNode singlePath in sbReplacedPath)
                {
                    if (singlePath.SelectSingleNode("FILEID") != null)
                    {
                        singlePath.SelectSingleNode("PATH").InnerText = singlePath.SelectSingleNode("PATH").InnerText + "\\" + singlePath.SelectSingleNode("FILEID").InnerText;
                    }
                }

                var sbReplacedPath2 = tmpNode.SelectNodes("DIGITALASSET/*/*/FILESYSTEM/FILE");

                foreach (XmlNode singlePath in sbReplacedPath2)
                {
                    if (singlePath.SelectSingleNode("FILEID") != null)
                    {
                        singlePath.SelectSingleNode("PATH").InnerText = singlePath.SelectSingleNode("PATH").InnerText + "\\" + singlePath.SelectSingleNode("FILEID").InnerText;
                    }
                }

                }

                foreach (XPathNavigator xt in xt1)
                {
                    // These attributes come from PrepareFileInformationXml. OriginalFileName,
                    // possibly prefixed such as 1_photo.jpg, becomes NAME, while the unprefixed
                    // ActualFileName becomes ASSETDISPLAYNAME.
                    DigitalAssetID = xt.GetAttribute("DigitalAssetID", "");
                    m_IoFileName = xt.GetAttribute("OriginalFileName", "");
                    tmpFileName = xt.GetAttribute("ActualFileName", "");
                    ResultXML.Append("<DIGITALASSET>");
                    ResultXML.AppendFormat("<NAME ASSETDISPLAYNAME=\"{1}\">{0}</NAME>", ALSolutionCommon.TrimAndReplaceSpecialChars(m_IoFileName), ALSolutionCommon.TrimAndReplaceSpecialChars(tmpFileName));
                    if (null != tmpNode)
                    {
                        // The asset is matched by DIGITALASSETID text anywhere in the metadata.
                        // Its parent DIGITALASSET element supplies DESCRIPTION and EXPIRYDATE,
                        // both of which must exist or the method returns error XML.
                        var xNodeType = tmpNode.SelectSingleNode("descendant::" + "DIGITALASSETID[text()=" + "'" + DigitalAssetID + "'" + "]");
                        if (null != xNodeType)
                        {
                            xNodeOrg = xNodeType.ParentNode;

                            ResultXML.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALSolutionCommon.TrimAndReplaceSpecialChars(xNodeOrg.SelectSingleNode("DESCRIPTION").InnerText));
                            // EXPIRYDATE is copied as inner XML, whereas DESCRIPTION goes through
                            // TrimAndReplaceSpecialChars.
                            ResultXML.AppendFormat("<EXPIRYDATE>{0}</EXPIRYDATE>", xNodeOrg.SelectSingleNode("EXPIRYDATE").InnerXml);

                            if (xPNav != null)
                            {
                                // Reloading the full ADDITIONALINFO text here undoes removals made
                                // while processing the previous asset.
                                xDocTemp.LoadXml(InputXml.ToString());

                                // //TYPE visits every TYPE node in the facet tree, nested ones
                                // included, so relations at every depth are handled.
                                typeIrNode = xPNav.Select("//TYPE");

                                //get the relationship name from the metadata xml for this assetId and append the prefix for its all parent nodes relationship nodes
                                foreach (XPathNavigator tmpXNav in typeIrNode)
                                {
                                    relationName = tmpXNav.GetAttribute("RelationshipName", "");
                                    xIntNav = tmpXNav.Clone();

                                    // Builds the XPath of a nested relation by climbing two levels
                                    // per step, from TYPE through RELATEDFACETTYPECOLLECTION to
                                    // the enclosing TYPE, and prefixing that TYPE's
                                    // RelationshipName and TYPENAME. For TYPE rB inside a TYPE
                                    // with TYPENAME TA and relationship rA directly under
                                    // TYPEINFOCOLLECTION, the path becomes rA/TA/rB. A top-level
                                    // TYPE stops at once and keeps its own relationship name.
                                    do
                                    {
                                        if (xIntNav.MoveToParent())
                                        {
                                            if (xIntNav.Name == "TYPEINFOCOLLECTION")
                                            {
                                                break;
                                            }

                                            xIntNav.MoveToParent();

                                            TypeName = xIntNav.SelectSingleNode("TYPENAME").Value;
                                            string relationName1 = xIntNav.GetAttribute("RelationshipName", "");

                                            relationName = relationName1 + "/" + TypeName + "/" + relationName;
                                        }

                                    } while (xIntNav.Name != "TYPEINFOCOLLECTION");

                                    TypeName = tmpXNav.SelectSingleNode("TYPENAME").Value;
                                    PrimaryKey = tmpXNav.SelectSingleNode("PRIMARYKEY").Value;

                                    //insert data in the node and make another type node for the facet that is assigned to the relation name
                                    xNodeChild = xDocTemp.SelectSingleNode("ADDITIONALINFO/" + relationName);
                                    // When the caller supplied this relation and the asset already
                                    // has it, the caller's first-child fields overwrite or extend
                                    // the matching fields and the primary key field is dropped.
                                    // The subtree is then marked TYPE RELATION and appended.
                                    // Without existing metadata, the caller's node is appended as
                                    // given.
                                    if (null != xNodeChild)
                                    {
                                        xNodeChild2 = xNodeOrg.SelectSingleNode(relationName);

                                        if (null != xNodeChild2)
                                        {
                                            foreach (XmlNode xChildNodeToCheck in xNodeChild.ChildNodes[0].ChildNodes)
                                            {
                                                if (xNodeChild2.SelectSingleNode(xNodeChild.ChildNodes[0].Name + "/" + xChildNodeToCheck.Name) != null)
                                                {
                                                    xNodeChild2.SelectSingleNode(xNodeChild.ChildNodes[0].Name + "/" + xChildNodeToCheck.Name).InnerXml = xChildNodeToCheck.InnerXml;
                                                }
                                                else
                                                {
                                                    xNodeChild2.SelectSingleNode(xNodeChild.ChildNodes[0].Name).InnerXml += xChildNodeToCheck.OuterXml;
                                                }

                                            }

                                            // Removing the PRIMARYKEY element leaves only facet
                                            // fields in the merged record, so a record keyed by a
                                            // field named RECORDID would lose that element.
                                            xNodeChild3 = xNodeChild2.SelectSingleNode(xNodeChild.ChildNodes[0].Name + "/" + PrimaryKey);
                                            if (null != xNodeChild3)
                                            {
                                                xNodeChild3.ParentNode.RemoveChild(xNodeChild3);
                                            }

                                            ((XmlElement)xNodeChild2).SetAttribute("TYPE", "RELATION");

                                            ResultXML.Append(xNodeChild2.OuterXml);
                                        }
                                        else
                                        {
                                            ResultXML.Append(xNodeChild.OuterXml);
                                        }
                                        // The used relation is removed from xDocTemp, so the
                                        // remainder becomes the AdditionalInfoXml merged below and
                                        // no relation is written twice.
                                        xNodeChild.ParentNode.RemoveChild(xNodeChild);
                                    }
                                    else
                                    {
                                        // With no caller data, primary-key elements under
                                        // relation/TypeName are removed from the metadata and the
                                        // relation is marked TYPE RELATION. It is not appended
                                        // here; top-level relations are appended by the second
                                        // pass.
                                        var xChildNodes = xNodeOrg.SelectNodes(relationName + "/" + TypeName + "/" + PrimaryKey);

                                        if (xChildNodes.Count > 0)
                                        {
                                            foreach (XmlNode chItem in xChildNodes)
                                            {
                                                xNodeChild = chItem.ParentNode;
                                                xNodeChild.RemoveChild(chItem);
                                            }

                                            ((XmlElement)xNodeChild.ParentNode).SetAttribute("TYPE", "RELATION");
                                        }
                                    }
                                }
                                // The second pass walks only top-level types and appends each
                                // relation subtree found in the asset's metadata that the caller
                                // did not supply, so existing related data is carried into the
                                // job.
                                typeIrNode = xPNav.Select("TYPEINFOCOLLECTION/TYPE");

                                //to add the pertinent related nodes for which metadata is found but user does not has entered it
                                foreach (XPathNavigator tmpXNav in typeIrNode)
                                {

                                    relationName = tmpXNav.GetAttribute("RelationshipName", "");
                                    TypeName = tmpXNav.SelectSingleNode("TYPENAME").Value;

                                    xNodeChild = xDocTemp.SelectSingleNode("ADDITIONALINFO/" + relationName);
                                    if (null == xNodeChild)
                                    {
                                        if (xNodeOrg.SelectSingleNode(relationName) != null)
                                        {
                                            ResultXML.Append(xNodeOrg.SelectSingleNode(relationName).OuterXml);
                                        }
                                    }
                                }

                                // AdditionalInfoXml now holds only what no relation consumed, and
                                // this reduced value is what the merge below and any later asset
                                // see.
                                AdditionalInfoXml = xDocTemp.DocumentElement.InnerXml;
                            }
                        }
                    }
                    // With leftover additional info, the open ResultXML is closed temporarily so
                    // it can be parsed. The DIGITALASSET whose NAME equals this file's
                    // OriginalFileName is merged by ProcessAdditionalInfoNode, and ResultXML is
                    // rebuilt from the document.
                    if (!string.IsNullOrEmpty(AdditionalInfoXml))
                    {
                        string output = "";
                        XmlDocument xDocTempCheck = new XmlDocument();
                        xDocTempCheck.LoadXml((ResultXML + "</DIGITALASSET></SECTION></ASSETINFO>").ToString());
                        XPathNodeIterator iter = xDocTempCheck.CreateNavigator().Select("ASSETINFO/SECTION/DIGITALASSET");
                        bool isProcessed = false;
                        while (iter.MoveNext())
                        {
                            if (iter.Current.SelectSingleNode("NAME").Value == m_IoFileName)
                            {
                                output = ProcessAdditionalInfoNode(iter.Current.OuterXml, "<ADDITIONALINFO>" + AdditionalInfoXml + "</ADDITIONALINFO>");
                                iter.Current.InnerXml = output;
                                isProcessed = true;
                                break;
                            }
                        }
                        if (isProcessed)
                        {
                            ResultXML.Remove(0, ResultXML.Length);
                            string entireAssetInfoTmp = (xDocTempCheck).OuterXml;
                            // Trimming the serialized document at the last </SECTION> drops the
                            // closing SECTION and ASSETINFO tags, so further DIGITALASSET entries
                            // can follow.
                            entireAssetInfoTmp = entireAssetInfoTmp.Remove(entireAssetInfoTmp.LastIndexOf("</SECTION>"));
                            ResultXML.Append(entireAssetInfoTmp);
                        }
                    }
                    else
                    {
                        ResultXML.Append("</DIGITALASSET>");
                    }

                }
                ResultXML.Append("</SECTION>");
                // The count equals the number of Original File elements, one per DIGITALASSET
                // written.
                ResultXML.AppendFormat("<DIGITALASSETCOUNT>{0}</DIGITALASSETCOUNT>", xt1.Count);
                ResultXML.Append("</ASSETINFO>");

                System.IO.StreamWriter WriteAssetInfo = new System.IO.StreamWriter(JobNamePath.ToString() + "\\AssetInfo");
                WriteAssetInfo.Write(ResultXML.ToString());
                WriteAssetInfo.Close();
            }
            catch (Exception exp)
            {
                return ALSolutionCommon.PrepareErrorXML("Error occured while preparing AssetInfo file :" + exp.Message);
            }

            return "";
        }

        /// <summary>
        /// combines the oldMetaData and new meta data information of assets from excel. 
        /// </summary>
        /// <param name="TmpAssetInfo">meta-data gathered on the search call.</param>
        /// <param name="AddInfoXML">meta-data information from excel.</param>
        /// <returns>combined node. not overwrites the original metadata from excel.</returns>
        private string ProcessAdditionalInfoNode(string TmpAssetInfo, string AddInfoXML)
        {
            // ProcessAdditionalInfoNode merges an ADDITIONALINFO fragment into one DIGITALASSET
            // element and returns the element's inner XML. Untyped children are unwrapped: their
            // content goes into the asset's same-named child if there is one, or directly under
            // DIGITALASSET otherwise. Elements anywhere in the fragment with TYPE RELATION or
            // Relation are appended whole when the name lookup on the asset document finds no
            // match. Direct children with other TYPE values take part in neither step.
            XmlDocument OrigAssetDocument = new XmlDocument();
            OrigAssetDocument.LoadXml(TmpAssetInfo);

            XmlDocument PatchXMLDocument = new XmlDocument();
            PatchXMLDocument.LoadXml(AddInfoXML);

            XmlNodeList AddInfoNodes = PatchXMLDocument.SelectSingleNode("ADDITIONALINFO").ChildNodes;

            XmlNodeList RelationNodeList = PatchXMLDocument.DocumentElement.SelectNodes("//* [@TYPE='RELATION'] | //* [@TYPE='Relation']");

            foreach (XmlNode xNode in AddInfoNodes)
            {
                if (xNode.Attributes["TYPE"] == null)
                {
                    if (OrigAssetDocument.SelectSingleNode("DIGITALASSET/" + xNode.Name) != null)
                    {
                        // Content is appended, not replaced. If the asset has KEYWORDS holding K x
                        // and the fragment has KEYWORDS holding K y, the asset's KEYWORDS ends up
                        // with both K elements.
                        OrigAssetDocument.SelectSingleNode("DIGITALASSET/" + xNode.Name).InnerXml += xNode.InnerXml;
                    }
                    else
                    {
                        // Without a same-named child, the inner content goes straight under
                        // DIGITALASSET and the wrapper element's name is not kept.
                        OrigAssetDocument.SelectSingleNode("DIGITALASSET").InnerXml += xNode.InnerXml;
                    }
                }
            }

            foreach (XmlNode xNode in RelationNodeList)
            {
                if (OrigAssetDocument.SelectSingleNode(xNode.Name) == null)
                {
                    OrigAssetDocument.SelectSingleNode("DIGITALASSET").InnerXml += xNode.OuterXml;
                }
            }
            return OrigAssetDocument.DocumentElement.InnerXml;
        }

        /// <summary>
        /// Prepares prepare xml for search call to get the metaData of Assets. xml has rel inflated meta data and all facets and fields that are required.
        /// </summary>
        /// <param name="AssetIDList">List of assetids that are uploaded</param>
        /// <returns>the searchxml</returns>
        private string PrepareSearchXMLForMetaData(string AssetIDList)
        {
            // PrepareSearchXMLForMetaData builds a DIGITALASSET search for the listed IDs that
            // returns DIGITALASSETID, DESCRIPTION and EXPIRYDATE. It adds one RELATEDFACETFIELDS
            // entry per TYPE relationship in the DIGITALASSET facet schema from TMFacade. As a
            // side effect it writes that schema to FacetsForDigitalAsset.xml in the session
            // download folder. If the schema call fails, the search has no related fields.
            StringBuilder InputXml = null;
            TMFacade objTMFacade = null;

            // This local ErrorXML shadows the inherited field, so the schema lookup result stays
            // within this method.
            string ErrorXML = "";

            XPathDocument XPDoc;
            XPathNavigator xPNav;
            XPathNodeIterator typeIrNode;
            string RelationName = "";

            InputXml = new StringBuilder();

            InputXml.Append("<SEARCH>");
            InputXml.Append("<TARGETOBJECT>DIGITALASSET</TARGETOBJECT>");
            InputXml.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            InputXml.Append("<SORTCOLUMN>DIGITALASSETID</SORTCOLUMN>");
            InputXml.Append("<SORTORDER>ASC</SORTORDER>");
            InputXml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            InputXml.Append("<SEARCHSTRING/>");
            InputXml.Append("<FILTERMODE ApplyFilter=\"\"/>");
            InputXml.Append("<FILTERLIST>");
            InputXml.Append("<FILTER>");
            InputXml.Append("<FIELDNAME>DIGITALASSETID</FIELDNAME>");
            InputXml.Append("<OPERATOR>IN</OPERATOR>");
            InputXml.Append("<FIELDVALUE>(" + AssetIDList + ")</FIELDVALUE>");  // Need DigitalAssetIDs separated with Comma
            InputXml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            InputXml.Append("<NAVIGATIONPATH>DIGITALASSET</NAVIGATIONPATH>");
            InputXml.Append("</FILTER>");
            InputXml.Append("</FILTERLIST>");
            InputXml.Append("<FIELDCOLLECTION>");
            InputXml.Append("<TARGETENTITYFIELDS>");
            InputXml.Append("<FIELD>DIGITALASSETID</FIELD>");
            InputXml.Append("<FIELD>DESCRIPTION</FIELD>");
            InputXml.Append("<FIELD>EXPIRYDATE</FIELD>");
            InputXml.Append("</TARGETENTITYFIELDS>");

            #region Assembling Inner Related Fields

            objTMFacade = new TMFacade(SessionID, UserID, TenantName, CurrentLanguage);
            string strTMLinkXML = "";
            ErrorXML = objTMFacade.GetAssociatedSchemaByName("ENTITY", "DIGITALASSET", "FACET", "DESCENDENT", ref strTMLinkXML);
            if (string.IsNullOrEmpty(ErrorXML) && !string.IsNullOrEmpty(strTMLinkXML))
            {


                // The raw schema is written here, whereas PrepareMetaDataXmlForAssets writes the
                // same file name as a TYPEINFOCOLLECTION.
                string filepath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + "\\FacetsForDigitalAsset.xml";
                File.WriteAllText(filepath, strTMLinkXML);
                XPDoc = new XPathDocument(new StringReader(strTMLinkXML));
                xPNav = XPDoc.CreateNavigator();
                // descendant::TYPE includes nested types, and each adds a navigation path of the
                // form DIGITALASSET.RelationshipName.
                typeIrNode = xPNav.Select("descendant::" + "TYPE");

                foreach (XPathNavigator tmpXNav in typeIrNode)
                {
                    RelationName = tmpXNav.GetAttribute("RelationshipName", "");
                    InputXml.Append("<RELATEDFACETFIELDS NavigationPath=\"DIGITALASSET." + RelationName + "\"/>");
                }
            }
            #endregion Assembling Inner Related Fields

            InputXml.Append("</FIELDCOLLECTION>");

            InputXml.Append("</SEARCH>");

            return InputXml.ToString();
        }

        /// <summary>
        /// Returns xml containing all metadata and relationship metadata for given list of assetids (comma seperated) 
        /// </summary>
        /// <param name="AssetIDList">comma seperated list of asset ids</param>
        /// <returns>returns xml containing meta data information for all specified assets</returns>
        private string PrepareMetaDataXmlForAssets(string AssetIDList)
        {
            #region variable declaration

            // PrepareMetaDataXmlForAssets fetches the DIGITALASSET facet relation tree from
            // TMFacade and saves it as a TYPEINFOCOLLECTION in FacetsForDigitalAsset.xml. It then
            // queries the assets' DESCRIPTION, EXPIRYDATE and relation data in batches of five
            // top-level relation types and merges all batches into one DIGITALASSETCOLLECTION
            // document. It returns that document's XML, or null when the facet call fails, has no
            // RELATEDFACETTYPECOLLECTION, or no batch returned data. Exceptions are rethrown.
            string retStr = null;
            string tmpErrorXML = "";
            TMFacade objTMFacade = null;
            XmlDocument xdocAssociatedRelationships = null;
            XmlNodeList xNLstRelatedTypes;
            string outputXml = null;

            StringBuilder tmpSb = null;
            int nCntr = 0;
            int typeCntr = 0;

            string relationNames = null;
            string strRelationName = null;
            string tmpString = null;
            string createdFileName = null;
            string relatedFacetsForDigitalAsset = null;
            string tmpDigitalAssetId = null;
            string metaString = null;

            //for search call request
            Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration objSearch;
            XmlDocument xdoc = null;
            XmlDocument xdocSecondary = null;
            XmlNodeList assetsNodeList = null;

            XmlNode xNodePrimary = null;
            string[] relationArr = null;
            XmlElement newDataElement = null;
            #endregion variable declaration

            try
            {
                objTMFacade = new TMFacade(SessionID, UserID, TenantName, CurrentLanguage);
                // tmpErrorXML receives the facet schema output; FacetsErrorXML carries the error.
                string FacetsErrorXML = objTMFacade.GetAssociatedAdditionalFacets("ENTITY", "DIGITALASSET", "FACET", ref tmpErrorXML);

                if (string.IsNullOrEmpty(FacetsErrorXML) && !string.IsNullOrEmpty(tmpErrorXML))
                {
                    XmlDocument xtmp = new XmlDocument();
                    xtmp.LoadXml(tmpErrorXML);

                    if (xtmp.SelectSingleNode("TYPE/RELATEDFACETTYPECOLLECTION") != null)
                    {
                        XmlDocument xdocTypeInfo = new XmlDocument();
                        xdocTypeInfo.LoadXml("<TYPEINFOCOLLECTION></TYPEINFOCOLLECTION>");
                        // The related facet types are rewrapped under a TYPEINFOCOLLECTION root,
                        // the element PrepareBatchCatalogAssetInfo stops at while building
                        // relation paths.
                        xdocTypeInfo.SelectSingleNode("TYPEINFOCOLLECTION").InnerXml = xtmp.SelectSingleNode("TYPE/RELATEDFACETTYPECOLLECTION").InnerXml;
                        tmpErrorXML = xdocTypeInfo.OuterXml;
                    }
                    else
                    {
                        return null;
                    }

                    // The path joins the download folder and FacetsForDigitalAsset.xml with a
                    // backslash, the name PrepareBatchCatalogAssetInfo loads.
                    relatedFacetsForDigitalAsset = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + "\\FacetsForDigitalAsset.xml";
                    File.WriteAllText(relatedFacetsForDigitalAsset, tmpErrorXML);


                    tmpSb = new StringBuilder();
                    #region Search Inputxml

                    // The $AL$FACETRELATIONS$AL$ marker is replaced for each batch with
                    // RELATIONSHIP elements. AppendFormat fills only {0} to {4}, and the IDs go
                    // into an IN expression as (list).
                    tmpSb.AppendFormat(@"<SEARCH>
	                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                        <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                        <TARGETENTITY>
		                                        <FILTERLIST>
			                                        <FILTER>
				                                        <FILTERID>1</FILTERID>
				                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                        <OPERATOR>IN</OPERATOR>
				                                        <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
				                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
		                                                <ALIAS>DIGITALASSETID</ALIAS>
	                                                </EXPRESSION>
                                                    <EXPRESSION>
		                                                <FIELDNAME>DESCRIPTION</FIELDNAME>
		                                                <ALIAS>DESCRIPTION</ALIAS>
	                                                </EXPRESSION>
                                                    <EXPRESSION>
		                                                <FIELDNAME>EXPIRYDATE</FIELDNAME>
		                                                <ALIAS>EXPIRYDATE</ALIAS>
	                                                </EXPRESSION>
                                                </SELECTLIST>
                                                $AL$FACETRELATIONS$AL$
	                                        </TARGETENTITY>
                                        </SEARCH>", TenantName, CurrentLanguage, UserID, SessionID, AssetIDList);

                    #endregion Search Inputxml

                    tmpString = tmpSb.ToString();
                    xdocAssociatedRelationships = new XmlDocument();
                    xdocAssociatedRelationships.LoadXml(tmpErrorXML);
                    XmlNode xmNode = xdocAssociatedRelationships.DocumentElement;

                    // Create Data collection in groups of 5 and run queries to get data collection faster
                    xNLstRelatedTypes = xmNode.SelectNodes("TYPE");

                    // With 12 top-level types, searches run after types 5, 10 and 12, each with
                    // that batch's RELATIONSHIP elements. The counters reset after every fifth
                    // type, and typeCntr reaching the total triggers the final partial batch.
                    foreach (XmlNode xTypeNode in xNLstRelatedTypes)
                    {
                        nCntr++;
                        typeCntr++;

                        #region Perpare Search Criteria

                        strRelationName = "";
                        // relationNames collects the batch's relationship names joined by the
                        // $SASMOMSEP$ separator; they are split again when later batch results are
                        // merged.
                        relationNames = relationNames + ((XmlElement)xTypeNode).GetAttribute("RelationshipName") + "$SASMOMSEP$";
                        // GetRelationsForType adds the nested RELATIONSHIP markup for this type
                        // and its descendants to strRelationName.
                        GetRelationsForType(xTypeNode, ref strRelationName);

                        metaString += strRelationName;

                        #endregion Perpare Search Criteria

                        if (nCntr == 5 || typeCntr == xNLstRelatedTypes.Count)
                        {
                            createdFileName = tmpString.Replace("$AL$FACETRELATIONS$AL$", metaString);
                            // Call search service of the tenant

                            objSearch = new Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                            // Each batch result lists all requested assets, with only that batch's
                            // relations. A failed or empty batch is skipped without ending the
                            // loop, and its error stays in the shared ErrorXML.
                            ErrorXML = objSearch.GetHierarchialData(createdFileName, ref outputXml);

                            if (string.IsNullOrEmpty(ErrorXML) && !string.IsNullOrEmpty(outputXml))
                            {
                                // The first successful batch becomes the base document, including
                                // DESCRIPTION and EXPIRYDATE.
                                if (null == xdoc)
                                {
                                    xdoc = new XmlDocument();
                                    xdoc.LoadXml(outputXml);
                                }
                                else
                                {
                                    xdocSecondary = new XmlDocument();
                                    xdocSecondary.LoadXml(outputXml);

                                    // Group all subsequent RELATIONSHIP node with 'xdoc' object
                                    assetsNodeList = xdocSecondary.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET");

                                    foreach (XmlNode assetNode in assetsNodeList)
                                    {
                                        // Extracts 'DigitalAssetID' node value
                                        tmpDigitalAssetId = assetNode.SelectSingleNode("DIGITALASSETID").InnerText;

                                        // Primary node binding.
                                        xNodePrimary = xdoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET[DIGITALASSETID[text() = '" + tmpDigitalAssetId + "']]");
                                        // Assets missing from the base document are skipped. For
                                        // assets present, each of this batch's relation elements
                                        // found in the later result is recreated under the base
                                        // asset with the same inner XML.
                                        if (null != xNodePrimary)
                                        {
                                            // RemoveEmptyEntries drops the empty piece after the
                                            // trailing separator.
                                            relationArr = relationNames.Split(new string[] { "$SASMOMSEP$" }, StringSplitOptions.RemoveEmptyEntries);

                                            foreach (string tmpRelationName in relationArr)
                                            {
                                                if (assetNode.SelectSingleNode(tmpRelationName) != null)
                                                {
                                                    newDataElement = xdoc.CreateElement(tmpRelationName);
                                                    xNodePrimary.AppendChild(newDataElement);
                                                    newDataElement.InnerXml = assetNode.SelectSingleNode(tmpRelationName).InnerXml;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (nCntr == 5)
                        {
                            nCntr = 0;
                            metaString = "";
                            relationNames = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            if (null != xdoc)
            {
                retStr = xdoc.OuterXml;
            }

            return retStr;
        }

        /// <summary>
        /// Called Recursively to gather Related Types if any. if the rel type contains the rel names to be appended then the function
        /// us recursively called to add all appendant rel types to be combined to get a productiev xml
        /// </summary>
        /// <param name="xElt_Type">Type Node - must have Related Type Element</param>
        /// <param name="str_RelnsForType">Format: &lt;RELATIONSHIP NAME="RelationName"&gt;&lt;/RELATIONSHIP&gt;</param>
        private void GetRelationsForType(XmlNode xElt_Type, ref string str_RelnsForType)
        {

            // GetRelationsForType renders a TYPE node and its RELATEDFACETTYPECOLLECTION
            // descendants as nested RELATIONSHIP elements, recursing once per related TYPE, with
            // names passed through TrimAndReplaceSpecialChars. For a TYPE with RelationshipName rA
            // holding one related TYPE rB, it appends RELATIONSHIP NAME='rA' containing an empty
            // RELATIONSHIP NAME='rB' to the string it is given. Recursion depth follows the
            // schema's nesting.
            string tmpString = null;

            str_RelnsForType = str_RelnsForType +
                "<RELATIONSHIP NAME='" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(((XmlElement)xElt_Type).GetAttribute("RelationshipName"))
                + "'>";

            foreach (XmlNode xRelatedType in xElt_Type.SelectNodes("RELATEDFACETTYPECOLLECTION/TYPE"))
            {
                tmpString = null;

                // Each child is built into a fresh string and then appended, so siblings appear in
                // document order inside the parent.
                GetRelationsForType(xRelatedType, ref tmpString);

                str_RelnsForType = str_RelnsForType + tmpString;
            }

            str_RelnsForType = str_RelnsForType + "</RELATIONSHIP>";
        }

        /// <summary>
        /// Check whether the job folder name is valid or not
        /// if not valid then shorten it accordingly
        /// </summary>
        /// <param name="m_ItemName">Item name based on which job will be created</param>
        /// <param name="JobName">Job name</param>
        /// <param name="JobNamePath">Job folder path</param>
        /// <param name="str_Dttime">Time stamp</param>
        /// <param name="OriginalFileName">name of original</param>
        /// <returns>Returns flag whether the Job name is valid for process</returns>
        private bool GetJobNameifLengthyFileName(string m_ItemName, StringBuilder JobName, StringBuilder JobNamePath, string str_Dttime, string OriginalFileName)
        {
            // GetJobNameifLengthyFileName checks two paths against
            // MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE. The first is the local temp job path plus the
            // original file name. The second is MountPoint\UserName\JobName\Originals\ plus that
            // name. When either reaches the limit, JobName and JobNamePath are rewritten in place
            // to at most eleven item-name characters, then .._ and the timestamp. The method
            // returns false if the shortened path is still too long.
            int noOfCharsforItemName = 0;

            bool IsJobNameValid = true;

            string path = null;

            InfrastructureFacadeClass objinfrastructureFacadeClass;
            string MountPoint = null;

            string UserNameOfUserID = null;

            //Get the max number of characters for the itemname
            if (m_ItemName.Length > 11)
            {
                // The item part is capped at eleven characters: QuarterlyReportFinal becomes
                // QuarterlyRe, while Budget stays whole.
                noOfCharsforItemName = 11;
            }
            else
            {
                noOfCharsforItemName = m_ItemName.Length;
            }
            // With a 230-character job path and a 19-character file name the sum is 249, which
            // already counts as too long because the test uses >=.
            if (JobNamePath.ToString().Length + OriginalFileName.Length >= MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE)
            {
                JobName.Remove(0, JobName.Length);
                // The shortened name looks like QuarterlyRe.._ followed by the timestamp digits.
                // The dots sit inside one folder name, so EnsurePathWithinFolder does not treat
                // them as a parent reference.
                JobName.AppendFormat("{0}.._{1}", m_ItemName.Substring(0, noOfCharsforItemName), str_Dttime);

                JobNamePath.Remove(0, JobNamePath.Length);
                JobNamePath.AppendFormat("{0}\\{1}\\{2}\\{3}", ALSolutionCommon.GetTempPath(base.SessionID), base.UserID, TempJobFolderName, JobName);

                // The re-check measures the Originals subfolder, where the original file is
                // placed.
                path = string.Format("{0}\\{1}\\{2}\\{3}\\Originals\\", ALSolutionCommon.GetTempPath(base.SessionID),
                    base.UserID, TempJobFolderName, JobName);

                if (path.Length + OriginalFileName.Length >= MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE)
                {
                    IsJobNameValid = false;
                }
            }

            if (IsJobNameValid)
            {

                // The mount-point check runs only when the local check passed. An empty or failed
                // tenant setting skips it and leaves the name valid; the call also overwrites
                // ErrorXML.
                objinfrastructureFacadeClass = new InfrastructureFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                //Done to retrieve catalog folder tenantsetting
                ErrorXML = objinfrastructureFacadeClass.GetTenantSetting("CATALOGER/MOUNTPOINT", ref MountPoint);

                if (!string.IsNullOrEmpty(MountPoint))
                {
                    // The login name from GetUserName, or the user ID as fallback, is the user
                    // folder under the mount point.
                    UserNameOfUserID = GetUserName(UserID);

                    path = string.Format("{0}\\{1}\\{2}\\Originals\\", MountPoint, UserNameOfUserID,
                        JobName);

                    if (path.Length + OriginalFileName.Length >= MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE)
                    {
                        JobName.Remove(0, JobName.Length);
                        // Shortening starts again from the full item name, giving the same short
                        // form as the first check, so only the mount-point length decides the
                        // outcome.
                        JobName.AppendFormat("{0}.._{1}", m_ItemName.Substring(0, noOfCharsforItemName), str_Dttime);
                        JobNamePath.Remove(0, JobNamePath.Length);
                        JobNamePath.AppendFormat("{0}\\{1}\\{2}\\{3}", ALSolutionCommon.GetTempPath(base.SessionID), base.UserID, TempJobFolderName, JobName);

                        path = string.Format("{0}\\{1}\\{2}\\Originals\\", MountPoint, UserNameOfUserID,
                            JobName);

                        if (path.Length + OriginalFileName.Length >= MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE)
                        {
                            IsJobNameValid = false;
                        }
                    }
                }
            }

            return IsJobNameValid;
        }

        /// <summary>
        /// Throws if the target path does not resolve to the base folder or a location below it
        /// </summary>
        /// <param name="BaseFolder">folder that must contain the target</param>
        /// <param name="TargetPath">path to check</param>
        private static void EnsurePathWithinFolder(string BaseFolder, string TargetPath)
        {
            // EnsurePathWithinFolder resolves both paths to absolute form and throws IOException
            // unless the target equals the base or lies beneath it. Both get a trailing separator
            // before the case-insensitive prefix test, so a sibling with a longer name cannot
            // pass. Base C:\Jobs\A and target C:\Jobs\AB become C:\Jobs\A\ and C:\Jobs\AB\, which
            // do not match, while C:\Jobs\A\x\..\y resolves to C:\Jobs\A\y\ and passes. Relative
            // inputs resolve against the process's current directory.
            string baseFull = Path.GetFullPath(BaseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string targetFull = Path.GetFullPath(TargetPath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;

            if (!targetFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Path '" + TargetPath + "' is outside of folder '" + BaseFolder + "'.");
            }
        }

        #endregion Private Methods
    }
}
