using System;
using System.Xml;
using System.IO;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// Holds one XML state file in memory: a STATE root with DATA children keyed by their Name
    /// attribute. Every change is written straight back to disk.
    /// </summary>
    public class AdvancedSearchStateManagement
    {
        // These variables has been wrote to store the state and path of the file
        public XmlDocument StateXMLDoc;
        private string StateFilePath;
        
        /// <summary>
        /// This function checks whether the state doc is already is existence, If it
        /// is, then it is loaded into the XMLDom, otherwise a new one is created.
        /// If a new one is created, then the main root "State" node is created and
        /// placed into the doc.
        /// </summary>
        public AdvancedSearchStateManagement(string FilePath)
        {
            XmlNode StateNode = null;
            DirectoryInfo objDI = null;
            int StateFileIndex = -1;

            try
            {
                //Setting the state document here 
                StateFilePath = FilePath;
                // The folder is everything before the last backslash, so the path must contain
                // one; otherwise Substring throws.
                StateFileIndex = StateFilePath.LastIndexOf("\\");
                objDI = new DirectoryInfo(StateFilePath.Substring(0, StateFileIndex));

                if (!objDI.Exists)
                {
                    objDI.Create();
                }
                StateXMLDoc = new XmlDocument();

                if (File.Exists(StateFilePath))
                {
                    StateXMLDoc.Load(StateFilePath);
                }
                else
                {
                    //Create the first bits of the State DOM here
                    StateNode = StateXMLDoc.CreateElement("STATE");
                    StateXMLDoc.AppendChild(StateNode);

                    // A new file is saved at once, so the file exists as soon as the object is
                    // built.
                    StateXMLDoc.Save(StateFilePath);
                }
            }
            catch (Exception errInst)
            {
                throw errInst;
            }
        }

        #region "Setter\Getter\Remover Methods"

        /// <summary>
        /// This method is used to save the state data in the state document
        /// </summary>
        public void SetStateData(string StateDataName, string StateData)
        {
            XmlElement xeStateData = null;
            XmlNode StateNode = null;

            try
            {
                if (StateXMLDoc.SelectNodes("//STATE").Count > 0)
                {
                    // An existing DATA has its content replaced; otherwise a new DATA is appended
                    // to the root. StateData must be a well-formed XML fragment or setting
                    // InnerXml throws.
                    StateNode = StateXMLDoc.SelectSingleNode("//STATE/DATA[@Name='" + StateDataName + "']");
                    if (StateNode != null)
                    {
                        ((XmlElement)StateNode).InnerXml = StateData;
                    }
                    else
                    {
                        xeStateData = StateXMLDoc.CreateElement("DATA");
                        xeStateData.SetAttribute("Name", StateDataName);
                        xeStateData.InnerXml = StateData;
                        StateXMLDoc.DocumentElement.AppendChild(xeStateData);
                    }

                }
                // The file is saved even when no STATE element exists and nothing was written.
                StateXMLDoc.Save(StateFilePath);
            }
            catch (Exception errInst)
            {
                throw errInst;
            }
        }


        /// <summary>
        /// This method is used to get the state related data stored in the state document. 
        /// </summary>
        public void GetStateData(string StateDataName, out XmlNode StateDataNode)
        {
            try
            {
                StateDataNode = null;
                // Stays null when no DATA has that name. With duplicates, the first in document
                // order is returned.
                if (StateXMLDoc.SelectNodes("//DATA[@Name='" + StateDataName + "']").Count > 0)
                {
                    StateDataNode = StateXMLDoc.SelectSingleNode("//DATA[@Name='" + StateDataName + "']");
                }
            }
            catch (Exception errInst)
            {
                throw errInst;
            }

        }

        /// <summary>
        /// This method is used to get the state related data stored in the state document. 
        /// </summary>
        public void GetStateData(string StateDataName, out string StateData)
        {
            try
            {
                StateData = null;
                if (StateXMLDoc.SelectNodes("//DATA[@Name='" + StateDataName + "']").Count > 0)
                {
                    StateData = StateXMLDoc.SelectSingleNode("//DATA[@Name='" + StateDataName + "']").InnerXml;
                }
            }
            catch (Exception errInst)
            {
                throw errInst;
            }
        }


        

        
        /// <summary>
        /// This function removes and data contained within the main "State" node.
        /// It then saves this doc back to the file system
        /// </summary>
        public void RemoveAll()
        {
            try
            {
                // XmlElement.RemoveAll also drops the root's attributes, leaving an empty STATE
                // element.
                StateXMLDoc.DocumentElement.RemoveAll();
                StateXMLDoc.Save(StateFilePath);
            }
            catch (Exception errInst)
            {
                throw errInst;
            }
        }

        /// <summary>
        /// This method is used for removing the xml node data related to the given state data name for the
        /// state xml document.  
        /// </summary>
        public void RemoveStateData(String StateDataName)
        {
            XmlNode selectedNode = null;

            try
            {
                selectedNode = StateXMLDoc.SelectSingleNode("//DATA[@Name='" + StateDataName + "']");

                if (selectedNode != null)
                {
                    // RemoveChild needs the DATA to be a direct child of the root, as SetStateData
                    // creates them; a deeper match throws. The file is saved only when something
                    // was removed.
                    StateXMLDoc.DocumentElement.RemoveChild(selectedNode);
                    StateXMLDoc.Save(StateFilePath);
                }
            }
            catch (Exception errInst)
            {
                throw errInst;
            }
        }

        #endregion


    }
}
