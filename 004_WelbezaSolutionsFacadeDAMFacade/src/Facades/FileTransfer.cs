/*
 * Moves files on disk for a session and reports failure as error XML from
 * ALSolutionCommon.PrepareErrorXML, with null meaning success and every exception caught. GetFile
 * finds a source path in an XML description and falls back to FileFacade.GetFile for the stored
 * copy. It then copies the file into the download folder the caller set beforehand in GetFilePath
 * and DownloadFileName. MoveJob walks a folder and file tree in XML, moves each listed file under
 * a mount point, and writes each outcome back into the XML. The session values given to the
 * constructor go to BaseFacade and are reused to build the FileFacade.
 */
using System;
using System.IO;
using System.Xml;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Copies stored files to a download folder and hands check-in jobs to the cataloger's mount point.
    /// </summary>
    public class FileTransfer : BaseFacade
    {
        public string GetFilePath;
        public string DownloadFileName;
        public bool UseMediaServer;

        public FileTransfer(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// Copies the file of FileXml (FILESYSTEM/*/SOURCEPATH, else PATH, else the stored file of
        /// OBJECTID) to GetFilePath + DownloadFileName. Returns null on success, else error XML.
        /// </summary>
        public string GetFile(ref string FileXml)
        {
            XmlDocument FileDoc = new XmlDocument();
            string SourcePath = null;
            try
            {
                FileDoc.LoadXml(FileXml);
                // SOURCEPATH under any child of FILESYSTEM wins over PATH, and the path is only
                // used if that file exists on this machine.
                XmlNode PathNode = FileDoc.SelectSingleNode("//FILESYSTEM/*/SOURCEPATH") ?? FileDoc.SelectSingleNode("//FILESYSTEM/*/PATH");
                if (PathNode != null && File.Exists(PathNode.InnerText))
                {
                    SourcePath = PathNode.InnerText;
                }
                else
                {
                    // FileFacade rewrites its ref argument, so it gets a copy, and the caller's
                    // FileXml is never changed by this method.
                    string StoredFileXml = FileXml;
                    string Error = new FileFacade(SessionID, UserID, TenantName, CurrentLanguage).GetFile(ref StoredFileXml);
                    if (!string.IsNullOrEmpty(Error))
                    {
                        return Error;
                    }
                    FileDoc.LoadXml(StoredFileXml);
                    // If the returned XML has no PATH node, the resulting NullReferenceException
                    // is caught below and comes back as error XML.
                    SourcePath = FileDoc.SelectSingleNode("//FILESYSTEM/*/PATH").InnerText;
                }
                // This check runs after the source is resolved, so a FileFacade fetch still
                // happens when the destination is missing.
                if (string.IsNullOrEmpty(GetFilePath) || string.IsNullOrEmpty(DownloadFileName))
                {
                    return ALSolutionCommon.PrepareErrorXML("Download folder or file name not given.");
                }
                Directory.CreateDirectory(GetFilePath);
                // CreateDirectory does nothing for an existing folder, and the overwrite flag
                // replaces an earlier download of the same name.
                File.Copy(SourcePath, Path.Combine(GetFilePath, DownloadFileName), true);
            }
            catch (Exception ex)
            {
                return ALSolutionCommon.PrepareErrorXML(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Moves a job (FOLDERCOLLECTION/FOLDER[@Name] with SUBFOLDER[@Name]/FILE and FILE entries
        /// holding full paths) to &lt;MountPoint&gt;\&lt;UserName&gt;\&lt;FOLDER Name&gt;\[&lt;SUBFOLDER Name&gt;\].
        /// Every FILE gets TransferStatus true or false. Returns null when all moved, else error XML.
        /// </summary>
        public string MoveJob(ref string FileListXML, string MountPoint, string UserName)
        {
            XmlDocument FileList = new XmlDocument();
            bool AllMoved = true;
            try
            {
                FileList.LoadXml(FileListXML);
                foreach (XmlElement Folder in FileList.SelectNodes("FOLDERCOLLECTION/FOLDER"))
                {
                    // Path.Combine skips the empty user segment, so "M:\in", "ann", "Job1" gives
                    // "M:\in\ann\Job1" and a null UserName gives "M:\in\Job1".
                    string JobFolder = Path.Combine(MountPoint, UserName ?? "", Folder.GetAttribute("Name"));
                    // descendant::FILE takes FILE entries directly under FOLDER and those inside
                    // SUBFOLDER; only the immediate parent's name is used, so nested SUBFOLDERs
                    // are not chained.
                    foreach (XmlElement FileNode in Folder.SelectNodes("descendant::FILE"))
                    {
                        XmlElement SubFolder = FileNode.ParentNode as XmlElement;
                        string TargetFolder = SubFolder != null && SubFolder.Name == "SUBFOLDER" ? Path.Combine(JobFolder, SubFolder.GetAttribute("Name")) : JobFolder;
                        string SourceFile = FileNode.InnerText;
                        bool Moved = false;
                        if (File.Exists(SourceFile))
                        {
                            Directory.CreateDirectory(TargetFolder);
                            string TargetFile = Path.Combine(TargetFolder, Path.GetFileName(SourceFile.Replace('\\', '/')));
                            if (File.Exists(TargetFile))
                            {
                                // File.Move throws when the destination exists, so an earlier file
                                // of the same name is removed first.
                                File.Delete(TargetFile);
                            }
                            File.Move(SourceFile, TargetFile);
                            Moved = true;
                        }
                        // A missing source is marked false and skipped without stopping the rest
                        // of the job.
                        FileNode.SetAttribute("TransferStatus", Moved ? "true" : "false");
                        AllMoved &= Moved;
                    }
                }
                // The statuses reach the caller only when the loop finishes; after an exception,
                // files already moved stay moved, but FileListXML is left as it was.
                FileListXML = FileList.OuterXml;
            }
            catch (Exception ex)
            {
                return ALSolutionCommon.PrepareErrorXML(ex.Message);
            }
            // A partial move still returns error XML, but the caller's XML already carries the
            // per-file statuses.
            return AllMoved ? null : ALSolutionCommon.PrepareErrorXML("Some files of the job could not be moved.");
        }
    }
}
