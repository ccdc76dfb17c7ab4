// Stand-in for the directory engine's file and media servers: the "servers" are plain folders of this
// machine, so folder operations, file transfers and pulls from the media server work on local paths.
using System;
using System.IO;
using System.Security;
using System.Xml;

namespace Welbeza.Services.Engines.DirectoryEngine
{
    public class DirectoryOperations
    {
        public DirectoryOperations(ulong UserID, string Language, string TenantName, bool UseMediaServer)
        {
        }

        public bool IsFolderExists(string FolderPath)
        {
            return Directory.Exists(FolderPath);
        }

        public string CreateFolder(string FolderPath)
        {
            try
            {
                Directory.CreateDirectory(FolderPath);
                return null;
            }
            catch (Exception exception)
            {
                return "<ERRORCOLLECTION><ERROR><ERRORCODE>DIRECTORYENGINE_CREATEFOLDER</ERRORCODE><MESSAGE>" + SecurityElement.Escape(exception.Message) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
        }
    }

    public class FileTransferInfrastructure
    {
        public FileTransferInfrastructure(string SessionID, string UserID, string TenantName, string Language)
        {
        }

        public string GetFilePath { get; set; }

        public bool UseMediaServer { get; set; }

        /// <summary>
        /// Copies each FILESYSTEMCOLLECTION/FILE from SOURCEPATH to DESTINATIONPATH; a FILE with
        /// FileRequired='YES' whose source is missing is an error.
        /// </summary>
        public string GetFile(ref string FileSystemXML)
        {
            XmlDocument files = new XmlDocument();
            files.LoadXml(FileSystemXML);
            foreach (XmlElement file in files.DocumentElement.SelectNodes("FILE"))
            {
                string source = file.SelectSingleNode("SOURCEPATH").InnerText.Trim();
                string destination = file.SelectSingleNode("DESTINATIONPATH").InnerText.Trim();
                if (!File.Exists(source))
                {
                    if (file.GetAttribute("FileRequired") == "YES")
                    {
                        return "<ERRORCOLLECTION><ERROR><ERRORCODE>DIRECTORYENGINE_FILE_NOT_FOUND</ERRORCODE><MESSAGE>" + SecurityElement.Escape(source) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
                    }
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(source, destination, true);
            }
            return null;
        }
    }

    public class MediaServerOperations
    {
        public MediaServerOperations(ulong UserID, string Language, string TenantName)
        {
        }

        /// <summary>
        /// Makes the file of the FILE node (PATH, NAME) available on this server: the media server is a local
        /// folder, so the file is there when its PATH exists; else an error.
        /// </summary>
        public string PullFileFromMediaServer(ref XmlNode FileNode)
        {
            XmlNode path = FileNode.SelectSingleNode("descendant-or-self::PATH");
            if (path == null || !File.Exists(path.InnerText.Trim()))
            {
                return "<ERRORCOLLECTION><ERROR><ERRORCODE>MEDIASERVER_FILE_NOT_FOUND</ERRORCODE><MESSAGE>" + SecurityElement.Escape(path == null ? "" : path.InnerText) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
            return null;
        }
    }
}
