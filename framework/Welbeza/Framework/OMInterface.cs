// The object manager: applies the program's operation queue XML to the entity store (EntityStore.cs describes
// the files) and reads through the search engine.
//   <INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>
//     <BRIEF><NAME>x</NAME><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR></BRIEF></PARAM></OPERATION>...
//   <TRANSACTION>TRUE</TRANSACTION></INPUTXML>
// ENTITY CREATEDATA / UPDATEDATA and FACET CREATE / UPDATE write each record element of PARAM INPUTXML (a new
// record gets the next ID of its type unless it brings its key; the ID is written back into the queue XML). A record's
// key is <TYPE>ID, or the PRIMARYKEY that the type's record in TYPE.xml names (EntityStore.GetKeyName).
// A child element is a relationship when it has TYPE='RELATION', or when each of its children carries its own
// <NAME>ID, or when its name holds '_' and each of its children has fields; other children are fields (a field
// may hold XML, e.g. a date). A relationship holding records writes them too and links them; one holding an ID
// links that record (DISASSOCIATE='TRUE' unlinks it; PARENTID='TRUE' links this record under the parent the ID
// names). ENTITY DELETE takes ENTITYTYPENAME and ENTITYID. FACET BATCHUPDATE sets the given fields on every
// record of the type that its FILTERLIST selects. With TRANSACTION TRUE nothing is written when one operation
// fails. Execute returns null, or <ERROR><ERRORCODE/><MESSAGE/></ERROR>.
// A record's FILESYSTEM whose FILEs (or the FILEs of its BINDERs, a binder being matched by FIELDNAME) carry
// Operation='CREATE' or 'DELETE' changes the stored FILESYSTEM: a CREATE FILE takes a copy of the file at its PATH (a
// relative PATH is in the file store) into the tenant's file store <InstallationDir><Tenant>\FileStore\ and is kept with
// the stored file's PATH (relative to the store) and an OBJECTID, the FILEID of a new FILE record (FILEID, NAME, PATH) of
// the store; a DELETE FILE removes the stored FILE of that PATH with its FILE record, and its file in the store once the
// records are written. Other FILESYSTEMs are fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;
        /// <summary>
        /// Store handle and per-call working state. Execute replaces all four at its start, so
        /// edits from one Execute never carry into the next.
        /// </summary>
        private EntityStore m_Store;
        /// <summary>
        /// Maps a type name to its loaded document. GetRecords fills it, every edit is made in
        /// these documents, and SaveChanges writes back the ones named in m_ChangedTypes.
        /// </summary>
        private Dictionary<string, XmlDocument> m_LoadedTypes;
        private HashSet<string> m_ChangedTypes;
        /// <summary>
        /// Full paths of store files whose FILE entries were removed. They are deleted only after
        /// the changed record documents have been saved.
        /// </summary>
        private List<string> m_DeletedFiles;

        public OMInterface(ulong UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>
        /// Carries an error code of the object manager's own, which Execute puts into ERRORCODE;
        /// any other exception is reported as OM_EXECUTE_FAILED.
        /// </summary>
        private class ObjectManagerException : Exception
        {
            public string ErrorCode;

            public ObjectManagerException(string ErrorCode, string Message) : base(Message)
            {
                this.ErrorCode = ErrorCode;
            }
        }

        private static string PrepareErrorXML(string ErrorCode, string Message)
        {
            return "<ERROR><ERRORCODE>" + SecurityElement.Escape(ErrorCode) + "</ERRORCODE><MESSAGE>" + SecurityElement.Escape(Message) + "</MESSAGE></ERROR>";
        }

        /// <summary>
        /// Applies the operation queue to the store; InputXML comes back with the new IDs. Returns null on success.
        /// </summary>
        public string Execute(ref string InputXML)
        {
            XmlDocument queue = new XmlDocument();
            bool transaction = false;
            // The queue is parsed and TRANSACTION read before the store is touched, so unreadable
            // input returns OM_INPUTXMLINVALID with nothing loaded or written.
            try
            {
                queue.LoadXml(InputXML);
                XmlNode transactionNode = queue.DocumentElement.SelectSingleNode("TRANSACTION");
                // TRANSACTION counts only when its trimmed text is TRUE in any case. A missing
                // element or any other text means edits are kept when an operation fails.
                transaction = transactionNode != null && string.Equals(transactionNode.InnerText.Trim(), "TRUE", StringComparison.OrdinalIgnoreCase);
            }
            catch (XmlException ex)
            {
                return PrepareErrorXML("OM_INPUTXMLINVALID", ex.Message);
            }
            m_Store = new EntityStore(m_TenantName);
            m_LoadedTypes = new Dictionary<string, XmlDocument>();
            m_ChangedTypes = new HashSet<string>();
            m_DeletedFiles = new List<string>();
            // Loading, editing and saving all happen under EntityStore.Lock, so two Execute calls
            // never interleave their read-modify-write of the same type documents.
            lock (EntityStore.Lock)
            {
                try
                {
                    // Operations run in document order over the shared cache, so a later operation
                    // sees records and IDs that an earlier one created.
                    foreach (XmlElement operation in queue.DocumentElement.SelectNodes("OPERATION"))
                    {
                        ApplyOperation(operation);
                    }
                    SaveChanges();
                    // Rewritten only after saving, so the caller gets the queue with the IDs that
                    // SaveRecord wrote into it.
                    InputXML = queue.OuterXml;
                    return null;
                }
                catch (Exception ex)
                {
                    // Without a transaction, the edits of the operations before the failing one
                    // are saved and the queue is handed back, along with whatever part of the
                    // failing one was applied. With a transaction, no record document is written,
                    // queued file deletions are not done, and InputXML stays as it came.
                    if (!transaction)
                    {
                        SaveChanges();
                        InputXML = queue.OuterXml;
                    }
                    ObjectManagerException omException = ex as ObjectManagerException;
                    return PrepareErrorXML(omException != null ? omException.ErrorCode : "OM_EXECUTE_FAILED", ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs a SEARCH through the search engine; returns null on success with the result in OutputXML.
        /// </summary>
        public string GetHierarchialData(string InputXML, ref string OutputXML)
        {
            // Delegates entirely to the search engine, built with this instance's user, language
            // and tenant; it touches none of the working state.
            return new WelbezaSearch(m_UserID, m_Language, m_TenantName).GetHierarchialData(InputXML, ref OutputXML);
        }

        /// <summary>
        /// Type information from the store's TYPE.xml and RELATIONSHIPS.xml: RELATION READTYPEHIERARCHY (TYPENAME) gives
        /// TYPE[TYPEID, TYPENAME, PRIMARYKEY, FIELDCOLLECTION/FIELD[FIELDNAME, FIELDTYPE...], RELATEDFACETTYPECOLLECTION/TYPE[@RelationshipName]];
        /// RELATION READALLASSOCIATEDFACETTYPE (FACETTYPEID) gives RELATIONSHIPTYPECOLLECTION/RELATIONSHIPTYPE.
        /// Facet relationships are the RELATIONSHIP entries with OBJECTTYPE="FACET".
        /// </summary>
        public string GetTypeData(string InputXML, ref string OutputXML)
        {
            try
            {
                XmlDocument request = new XmlDocument();
                request.LoadXml(InputXML);
                // Only the first OPERATION found anywhere in the request is read; any further
                // operations are ignored.
                XmlElement operation = (XmlElement)request.SelectSingleNode("//OPERATION");
                string method = GetParameterOrChild(operation, "METHOD");
                m_Store = new EntityStore(m_TenantName);
                m_LoadedTypes = new Dictionary<string, XmlDocument>();
                // Method names are compared exactly here, whereas Execute upper-cases them first;
                // any other name gives OM_METHODUNKNOWN.
                if (method == "READTYPEHIERARCHY")
                {
                    XmlDocument output = new XmlDocument();
                    // The root TYPE is built with no relationship name and an empty visited set,
                    // which BuildType fills as it descends.
                    output.AppendChild(BuildType(output, GetParameterOrChild(operation, "TYPENAME"), null, new HashSet<string>()));
                    OutputXML = output.OuterXml;
                    return null;
                }
                if (method == "READALLASSOCIATEDFACETTYPE")
                {
                    string facetType = GetParameterOrChild(operation, "FACETTYPEID");
                    System.Text.StringBuilder output = new System.Text.StringBuilder("<RELATIONSHIPTYPECOLLECTION>");
                    foreach (XmlElement relationship in GetRelationships())
                    {
                        // Matches on the relationship's OBJECT alone. For example, a RELATIONSHIP
                        // with FROM='BRIEF', OBJECT='TASK' and NAME='BRIEF_TASK', asked for with
                        // FACETTYPEID TASK, gives one RELATIONSHIPTYPE naming BRIEF as container
                        // and TASK as contained.
                        if (relationship.GetAttribute("OBJECT") == facetType)
                        {
                            output.Append("<RELATIONSHIPTYPE><RELATIONSHIPNAME>" + SecurityElement.Escape(relationship.GetAttribute("NAME"))
                                + "</RELATIONSHIPNAME><CONTAINERTYPENAME>" + SecurityElement.Escape(relationship.GetAttribute("FROM"))
                                + "</CONTAINERTYPENAME><CONTAINSTYPENAME>" + SecurityElement.Escape(facetType) + "</CONTAINSTYPENAME></RELATIONSHIPTYPE>");
                        }
                    }
                    OutputXML = output.Append("</RELATIONSHIPTYPECOLLECTION>").ToString();
                    return null;
                }
                return PrepareErrorXML("OM_METHODUNKNOWN", "Unknown type method " + method + ".");
            }
            catch (Exception ex)
            {
                // Any failure, including unreadable input or a request with no OPERATION, is
                // reported as OM_GETTYPEDATA_FAILED and leaves OutputXML unchanged.
                return PrepareErrorXML("OM_GETTYPEDATA_FAILED", ex.Message);
            }
        }

        /// <summary>
        /// Makes the files of FILESYSTEMCOLLECTION/FILESYSTEM/FILE available: a relative PATH is taken from the
        /// tenant's file store <InstallationDir><Tenant>\FileStore\ and comes back as the full path. A FILE with
        /// FileRequired='Yes' that is not there is an error.
        /// </summary>
        public string GetFiles(ref string FileSystemXML)
        {
            try
            {
                XmlDocument files = new XmlDocument();
                files.LoadXml(FileSystemXML);
                m_Store = new EntityStore(m_TenantName);
                string fileStore = FileStoreFolder;
                foreach (XmlElement file in files.SelectNodes("FILESYSTEMCOLLECTION/FILESYSTEM/FILE"))
                {
                    XmlElement path = (XmlElement)file.SelectSingleNode("PATH");
                    XmlNode name = file.SelectSingleNode("NAME");
                    // A FILE without PATH gets one made from its trimmed NAME, so a bare name is
                    // looked up in the file store.
                    if (path == null)
                    {
                        path = files.CreateElement("PATH");
                        path.InnerText = name == null ? "" : name.InnerText.Trim();
                        file.AppendChild(path);
                    }
                    string fullPath = path.InnerText.Trim();
                    // Backslashes become the platform separator only for the rooted test. A path
                    // like Plans\a.pdf therefore counts as relative and becomes the store folder
                    // followed by Plans\a.pdf.
                    if (!Path.IsPathRooted(fullPath.Replace('\\', Path.DirectorySeparatorChar)))
                    {
                        fullPath = fileStore + fullPath;
                    }
                    // Only FILEs marked FileRequired='Yes', in any case, are checked. The first
                    // missing one ends the call with OM_FILENOTFOUND and leaves FileSystemXML as
                    // it came. A missing file that is not required still gets its full path.
                    if (string.Equals(file.GetAttribute("FileRequired"), "Yes", StringComparison.OrdinalIgnoreCase) && !File.Exists(fullPath))
                    {
                        return PrepareErrorXML("OM_FILENOTFOUND", "The file " + fullPath + " is not in the file store.");
                    }
                    path.InnerText = fullPath;
                }
                FileSystemXML = files.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("OM_GETFILES_FAILED", ex.Message);
            }
        }

        private string FileStoreFolder
        {
            // Swaps the trailing Data\ of the store's data folder for FileStore\; for example,
            // C:\Inst\T\Data\ gives C:\Inst\T\FileStore\. This needs DataFolder to end in exactly
            // those five characters.
            get { return m_Store.DataFolder.Substring(0, m_Store.DataFolder.Length - "Data\\".Length) + "FileStore\\"; }
        }

        private static string GetParameterOrChild(XmlElement Operation, string Name)
        {
            // A PARAM with a matching Name attribute wins over a child element of that name. The
            // value is trimmed, and it is null when neither exists. Name goes into the XPath as it
            // stands.
            XmlNode node = Operation.SelectSingleNode("PARAM[@Name='" + Name + "']") ?? Operation.SelectSingleNode(Name);
            return node == null ? null : node.InnerText.Trim();
        }

        private IEnumerable<XmlElement> GetRelationships()
        {
            return GetRecords("RELATIONSHIPS").DocumentElement.SelectNodes("RELATIONSHIP").Cast<XmlElement>();
        }

        /// <summary>
        /// Builds one TYPE element, and recursively one for each FACET relationship leaving it.
        /// Visited is shared across the recursion, so a type already in the tree is not expanded
        /// again. For example, BRIEF to TASK to BRIEF stops at TASK, and a type reachable by two
        /// paths appears only under the first.
        /// </summary>
        private XmlElement BuildType(XmlDocument Output, string TypeName, string RelationshipName, HashSet<string> Visited)
        {
            XmlElement type = Output.CreateElement("TYPE");
            XmlElement fields = Output.CreateElement("FIELDCOLLECTION");
            XmlElement facets = Output.CreateElement("RELATEDFACETTYPECOLLECTION");
            // Field names already emitted from stored records, so a field held by many records is
            // listed once, in order of first appearance.
            HashSet<string> fieldNames = new HashSet<string>();
            if (RelationshipName != null)
            {
                type.SetAttribute("RelationshipName", RelationshipName);
            }
            AppendText(type, "TYPEID", TypeName);
            AppendText(type, "TYPENAME", TypeName);
            AppendText(type, "PRIMARYKEY", m_Store.GetKeyName(TypeName));
            // The fields that the type's TYPE record declares, each with its FIELDTYPE (FILE and BINDER are file fields);
            // of a type that declares none, the fields that its records hold.
            XmlElement declared = m_Store.FindType(TypeName);
            if (declared != null && declared.SelectSingleNode("FIELDCOLLECTION") != null)
            {
                // The declared FIELDCOLLECTION is copied whole, with every FIELD and its
                // FIELDTYPE, replacing the empty collection made above.
                fields = (XmlElement)Output.ImportNode(declared.SelectSingleNode("FIELDCOLLECTION"), true);
            }
            else
            {
                // With no declaration, fields are inferred from the stored records. Every element
                // child except TYPE='RELATION' links becomes a FIELD carrying only FIELDNAME.
                foreach (XmlElement record in GetRecords(TypeName).DocumentElement.SelectNodes(TypeName))
                {
                    foreach (XmlNode field in record.ChildNodes)
                    {
                        if (field is XmlElement && ((XmlElement)field).GetAttribute("TYPE") != "RELATION" && fieldNames.Add(field.Name))
                        {
                            XmlElement fieldElement = Output.CreateElement("FIELD");
                            AppendText(fieldElement, "FIELDNAME", field.Name);
                            fields.AppendChild(fieldElement);
                        }
                    }
                }
            }
            type.AppendChild(fields);
            // The type is marked visited before its relationships are followed, which stops a
            // relationship back to itself from recursing.
            Visited.Add(TypeName);
            foreach (XmlElement relationship in GetRelationships())
            {
                if (relationship.GetAttribute("FROM") == TypeName && relationship.GetAttribute("OBJECTTYPE") == "FACET"
                    && !Visited.Contains(relationship.GetAttribute("OBJECT")))
                {
                    facets.AppendChild(BuildType(Output, relationship.GetAttribute("OBJECT"), relationship.GetAttribute("NAME"), Visited));
                }
            }
            type.AppendChild(facets);
            return type;
        }

        private static void AppendText(XmlElement Parent, string Name, string Text)
        {
            XmlElement element = Parent.OwnerDocument.CreateElement(Name);
            element.InnerText = Text;
            Parent.AppendChild(element);
        }

        private XmlDocument GetRecords(string EntityType)
        {
            XmlDocument records;
            // Loads each type's document once per call and returns the same instance afterwards,
            // so edits made through it are the ones SaveChanges writes.
            if (!m_LoadedTypes.TryGetValue(EntityType, out records))
            {
                records = m_Store.Load(EntityType);
                m_LoadedTypes[EntityType] = records;
            }
            return records;
        }

        private void SaveChanges()
        {
            foreach (string entityType in m_ChangedTypes)
            {
                m_Store.Save(entityType, m_LoadedTypes[entityType]);
            }
            m_ChangedTypes.Clear();
            // Store files are deleted only after every changed document has been saved; if a save
            // throws, the queued files stay in place.
            foreach (string file in m_DeletedFiles)
            {
                File.Delete(file);
            }
            // Both lists are cleared so a later SaveChanges in the same call writes and deletes
            // nothing twice.
            m_DeletedFiles.Clear();
        }

        private void ApplyOperation(XmlElement Operation)
        {
            // OBJECTNAME is only quoted in the error message. The upper-cased METHOD alone picks
            // the action, so ENTITY CREATEDATA and FACET CREATE behave the same.
            string objectName = (GetParameterOrChild(Operation, "OBJECTNAME") ?? "").ToUpperInvariant();
            string method = (GetParameterOrChild(Operation, "METHOD") ?? "").ToUpperInvariant();
            XmlElement input = (XmlElement)Operation.SelectSingleNode("PARAM[@Name='INPUTXML']");
            // The element children of PARAM INPUTXML are the records to work on. Without that
            // PARAM the list is empty, and create, update or delete by record does nothing.
            List<XmlElement> records = input == null ? new List<XmlElement>() : input.ChildNodes.OfType<XmlElement>().ToList();

            switch (method)
            {
                case "CREATEDATA":
                case "CREATE":
                    // Creation passes MustExist false, so a record whose key is already stored is
                    // merged into rather than rejected.
                    foreach (XmlElement record in records)
                    {
                        SaveRecord(record, false);
                    }
                    break;
                case "UPDATEDATA":
                case "UPDATE":
                    foreach (XmlElement record in records)
                    {
                        SaveRecord(record, true);
                    }
                    break;
                case "DELETE":
                case "DELETEDATA":
                    // With ENTITYTYPENAME, the IDs come from ENTITYID as a comma list; for
                    // example, '4, 7' deletes records 4 and 7 of that type. Otherwise each
                    // INPUTXML record is deleted by the value of its key element.
                    if (GetParameterOrChild(Operation, "ENTITYTYPENAME") != null)
                    {
                        foreach (string id in GetParameterOrChild(Operation, "ENTITYID").Split(','))
                        {
                            DeleteRecord(GetParameterOrChild(Operation, "ENTITYTYPENAME"), id.Trim());
                        }
                    }
                    else
                    {
                        foreach (XmlElement record in records)
                        {
                            XmlNode key = record.SelectSingleNode(m_Store.GetKeyName(record.Name));
                            DeleteRecord(record.Name, key == null ? "" : key.InnerText.Trim());
                        }
                    }
                    break;
                case "BATCHUPDATE":
                    // BATCHUPDATE goes one level deeper: each INPUTXML child is a collection whose
                    // own children are the per-type specifications.
                    foreach (XmlElement collection in records)
                    {
                        foreach (XmlElement specification in collection.ChildNodes.OfType<XmlElement>())
                        {
                            BatchUpdate(specification);
                        }
                    }
                    break;
                default:
                    // An unknown method throws, so under TRANSACTION it cancels the whole queue.
                    throw new ObjectManagerException("OM_METHODUNKNOWN", "Unknown operation " + objectName + " " + method + ".");
            }
        }

        /// <summary>
        /// Decides whether a request child is a link rather than a field. BRIEFINITIATOR
        /// TYPE='RELATION' holding 9 is a link. TEAM holding PERSON elements that each have a
        /// PERSONID is a link. BRIEF_TASK holding TASK elements with fields is a link. NAME holding
        /// text has no element children and is a field.
        /// </summary>
        private static bool IsRelationship(XmlElement Element)
        {
            if (string.Equals(Element.GetAttribute("TYPE"), "RELATION", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            List<XmlElement> children = Element.ChildNodes.OfType<XmlElement>().ToList();
            if (children.Count == 0)
            {
                return false;
            }
            if (children.All(c => c.SelectSingleNode(c.Name + "ID") != null))
            {
                return true;
            }
            // The underscore rule needs every child to have element children; a single text-only
            // child makes the whole element a field.
            return Element.Name.Contains("_") && children.All(c => c.ChildNodes.OfType<XmlElement>().Any());
        }

        // Writes one record (new, or merged into the stored one) and gives its ID.
        private string SaveRecord(XmlElement Request, bool MustExist)
        {
            string entityType = Request.Name;
            string keyName = m_Store.GetKeyName(entityType);
            XmlDocument records = GetRecords(entityType);
            XmlElement keyElement = (XmlElement)Request.SelectSingleNode(keyName);
            // The key is read as trimmed text; an empty or missing key means no stored record is
            // looked up.
            string id = keyElement == null ? "" : keyElement.InnerText.Trim();
            XmlElement stored = id.Length == 0 ? null : EntityStore.FindRecord(records, entityType, id);

            if (stored == null)
            {
                // An update whose record is absent, or which names no key, throws
                // OM_RECORDNOTFOUND.
                if (MustExist)
                {
                    throw new ObjectManagerException("OM_RECORDNOTFOUND", entityType + " " + id + " is not in the store.");
                }
                // A create that brings its own key keeps it; only an empty key draws the next ID
                // from the store.
                if (id.Length == 0)
                {
                    id = m_Store.NewID(entityType, records);
                }
                stored = records.CreateElement(entityType);
                // The ID is stored under both TYPEID and the primary key name, and Distinct leaves
                // a single element when the key is TYPEID itself. With key BRIEFCODE this gives
                // BRIEFID 12 and BRIEFCODE 12; with key BRIEFID it gives BRIEFID 12 only.
                foreach (string storedKeyName in new[] { entityType + "ID", keyName }.Distinct())
                {
                    stored.AppendChild(records.CreateElement(storedKeyName)).InnerText = id;
                }
                records.DocumentElement.AppendChild(stored);
                // The ID is written back into the request, prepending a key element when there was
                // none, which is how Execute returns new IDs in the queue.
                if (keyElement == null)
                {
                    keyElement = Request.OwnerDocument.CreateElement(keyName);
                    Request.PrependChild(keyElement);
                }
                keyElement.InnerText = id;
            }
            m_ChangedTypes.Add(entityType);

            foreach (XmlElement child in Request.ChildNodes.OfType<XmlElement>().ToList())
            {
                // Key elements are skipped, so a request never overwrites a stored record's ID.
                if (child.Name == entityType + "ID" || child.Name == keyName)
                {
                    continue;
                }
                // The relationship test comes first, so a FILESYSTEM that also passes it is linked
                // rather than handled as files. A FILESYSTEM with no Operation FILE replaces the
                // stored one as a plain field.
                if (IsRelationship(child))
                {
                    ApplyRelationship(stored, entityType, id, child);
                }
                else if (child.Name == "FILESYSTEM" && child.SelectSingleNode("FILE[@Operation] | BINDER/FILE[@Operation]") != null)
                {
                    SaveFiles(stored, child);
                }
                else
                {
                    SetField(stored, child);
                }
            }
            return id;
        }

        // Applies the CREATE and DELETE FILEs of a request's FILESYSTEM, or of a BINDER in it, to the stored one (see the
        // head of this file).
        private void SaveFiles(XmlElement Stored, XmlElement FileSystem)
        {
            // The stored collection to change is the first same-named element whose FIELDNAME
            // matches the request's, or simply the first when the request has no FIELDNAME. If
            // none matches, an empty one is appended. For a BINDER, this picks the stored BINDER
            // inside the stored FILESYSTEM.
            XmlNode fieldName = FileSystem.SelectSingleNode("FIELDNAME");
            XmlElement storedFiles = Stored.SelectNodes(FileSystem.Name).Cast<XmlElement>()
                                     .FirstOrDefault(f => fieldName == null || f.SelectNodes("FIELDNAME").Cast<XmlNode>().Any(n => n.InnerText.Trim() == fieldName.InnerText.Trim()))
                                     ?? (XmlElement)Stored.AppendChild(Stored.OwnerDocument.CreateElement(FileSystem.Name));
            XmlDocument fileRecords = GetRecords("FILE");
            foreach (XmlElement file in FileSystem.ChildNodes.OfType<XmlElement>())
            {
                if (file.Name != "FILE")
                {
                    // A BINDER recurses with the chosen stored collection as its holder. Any other
                    // non-FILE child, such as FIELDNAME, replaces the stored field of that name.
                    if (file.Name == "BINDER")
                        SaveFiles(storedFiles, file);
                    else
                        SetField(storedFiles, file);
                    continue;
                }
                string operation = file.GetAttribute("Operation").Trim().ToUpperInvariant();
                XmlNode pathNode = file.SelectSingleNode("PATH");
                string path = pathNode == null ? "" : pathNode.InnerText.Trim();
                // A non-empty path that is not rooted lives in the file store; only such paths
                // have a store file and a FILE record to remove.
                bool inStore = path.Length > 0 && !Path.IsPathRooted(path.Replace('\\', Path.DirectorySeparatorChar));
                string fullPath = inStore ? FileStoreFolder + path : path;
                if (operation == "DELETE")
                {
                    // DELETE removes every stored FILE whose trimmed PATH equals the request's
                    // exactly. A rooted path only drops the entry.
                    foreach (XmlElement old in storedFiles.SelectNodes("FILE").Cast<XmlElement>().Where(f => f.SelectSingleNode("PATH") != null && f.SelectSingleNode("PATH").InnerText.Trim() == path).ToList())
                    {
                        storedFiles.RemoveChild(old);
                        if (inStore)
                        {
                            m_DeletedFiles.Add(fullPath);
                            // The FILE record is found through the entry's OBJECTID; an entry
                            // without one loses its entry and queues its file, but no record is
                            // removed.
                            XmlElement record = old.SelectSingleNode("OBJECTID") == null ? null : EntityStore.FindRecord(fileRecords, "FILE", old.SelectSingleNode("OBJECTID").InnerText.Trim());
                            if (record != null)
                            {
                                fileRecords.DocumentElement.RemoveChild(record);
                                m_ChangedTypes.Add("FILE");
                            }
                        }
                    }
                    continue;
                }
                // Any FILE not marked DELETE is appended as a copy, so a FILE without Operation in
                // the same FILESYSTEM becomes a further entry.
                XmlElement kept = (XmlElement)storedFiles.AppendChild(Stored.OwnerDocument.ImportNode(file, true));
                if (operation == "CREATE")
                {
                    // The stored name is 32 hex digits, an underscore and the original file name,
                    // so a PATH ending in plan.xlsx gives <hex>_plan.xlsx. Backslashes become
                    // slashes first so the name is found in Windows-style paths on any platform.
                    string storedName = Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(path.Replace('\\', '/'));
                    Directory.CreateDirectory(FileStoreFolder);
                    // File.Copy throws if the source is missing or the target exists, which fails
                    // the operation before the FILE record is added.
                    File.Copy(fullPath, FileStoreFolder + storedName);
                    kept.RemoveAttribute("Operation");
                    kept.SelectSingleNode("PATH").InnerText = storedName;
                    foreach (XmlNode uploadPath in kept.SelectNodes("NEWPATH"))
                    {
                        kept.RemoveChild(uploadPath);
                    }
                    string fileID = m_Store.NewID("FILE", fileRecords);
                    // The new FILE record takes the request's NAME, or the file name from PATH
                    // when there is none. Its FILEID also becomes the entry's OBJECTID, reusing
                    // any OBJECTID element the request brought.
                    fileRecords.DocumentElement.AppendChild(fileRecords.CreateElement("FILE")).InnerXml = "<FILEID>" + fileID + "</FILEID><NAME>"
                        + SecurityElement.Escape(file.SelectSingleNode("NAME") == null ? Path.GetFileName(path.Replace('\\', '/')) : file.SelectSingleNode("NAME").InnerText) + "</NAME><PATH>" + SecurityElement.Escape(storedName) + "</PATH>";
                    m_ChangedTypes.Add("FILE");
                    (kept.SelectSingleNode("OBJECTID") ?? kept.AppendChild(Stored.OwnerDocument.CreateElement("OBJECTID"))).InnerText = fileID;
                }
            }
        }

        /// <summary>
        /// Every stored element of the field's name is removed, so duplicates collapse to one. The
        /// replacement copies only the inner XML, so the request element's attributes are not kept.
        /// </summary>
        private static void SetField(XmlElement Stored, XmlElement Field)
        {
            foreach (XmlNode old in Stored.SelectNodes(Field.Name).Cast<XmlNode>().ToList())
            {
                Stored.RemoveChild(old);
            }
            XmlElement value = Stored.OwnerDocument.CreateElement(Field.Name);
            value.InnerXml = Field.InnerXml;
            Stored.AppendChild(value);
        }

        private void ApplyRelationship(XmlElement Stored, string EntityType, string ID, XmlElement Relationship)
        {
            bool disassociate = string.Equals(Relationship.GetAttribute("DISASSOCIATE"), "TRUE", StringComparison.OrdinalIgnoreCase);
            bool parentID = string.Equals(Relationship.GetAttribute("PARENTID"), "TRUE", StringComparison.OrdinalIgnoreCase);
            List<XmlElement> inlineRecords = Relationship.ChildNodes.OfType<XmlElement>().ToList();

            // Inline records are saved first, created or merged by their own key, and then linked
            // or, with DISASSOCIATE, unlinked. The record is saved even when it is being unlinked.
            if (inlineRecords.Count > 0)
            {
                foreach (XmlElement inlineRecord in inlineRecords)
                {
                    string relatedID = SaveRecord(inlineRecord, false);
                    Link(Stored, Relationship.Name, inlineRecord.Name, relatedID, disassociate);
                }
                return;
            }
            string linkedID = Relationship.InnerText.Trim();
            if (linkedID.Length == 0)
            {
                return;
            }
            // With PARENTID the link goes onto the parent record, pointing back at this one, and
            // the parent's type is marked for saving. For example, PARENTID='TRUE' with text 5 on
            // BRIEF 12 gives parent 5 a link holding 12.
            if (parentID)
            {
                string parentType = m_Store.GetRelatedType(Relationship.Name, true);
                XmlElement parent = parentType == null ? null : EntityStore.FindRecord(GetRecords(parentType), parentType, linkedID);
                if (parent != null)
                {
                    Link(parent, Relationship.Name, EntityType, ID, disassociate);
                    m_ChangedTypes.Add(parentType);
                    return;
                }
                // The parent's type is not known here: the link stays on this record, marked PARENTID.
                Link(Stored, Relationship.Name, null, linkedID, disassociate);
                // The last matching link is the one just appended, or the existing one Link kept;
                // with DISASSOCIATE it is gone and nothing is marked.
                XmlElement marked = Stored.SelectNodes(Relationship.Name).Cast<XmlElement>().LastOrDefault(e => e.InnerText.Trim() == linkedID);
                if (marked != null)
                {
                    marked.SetAttribute("PARENTID", "TRUE");
                }
                return;
            }
            Link(Stored, Relationship.Name, m_Store.GetRelatedType(Relationship.Name, false), linkedID, disassociate);
        }

        /// <summary>
        /// Links match by relationship name and trimmed text only, ignoring OBJECT, so the same ID
        /// is linked once. Unlinking removes every match and does nothing when there is none.
        /// </summary>
        private static void Link(XmlElement Holder, string RelationshipName, string RelatedType, string RelatedID, bool Disassociate)
        {
            List<XmlElement> existing = Holder.SelectNodes(RelationshipName).Cast<XmlElement>().Where(e => e.InnerText.Trim() == RelatedID).ToList();
            if (Disassociate)
            {
                foreach (XmlElement link in existing)
                {
                    Holder.RemoveChild(link);
                }
                return;
            }
            if (existing.Count == 0)
            {
                XmlElement link = Holder.OwnerDocument.CreateElement(RelationshipName);
                // TYPE='RELATION' lets IsRelationship and BuildType recognise the stored link
                // later.
                link.SetAttribute("TYPE", "RELATION");
                if (!string.IsNullOrEmpty(RelatedType))
                {
                    link.SetAttribute("OBJECT", RelatedType);
                }
                link.InnerText = RelatedID;
                Holder.AppendChild(link);
            }
        }

        private void DeleteRecord(string EntityType, string ID)
        {
            XmlDocument records = GetRecords(EntityType);
            // A missing record throws OM_RECORDNOTFOUND. Only the record element is removed from
            // its type's document; no FILE records or store files are touched here.
            XmlElement stored = EntityStore.FindRecord(records, EntityType, ID);
            if (stored == null)
            {
                throw new ObjectManagerException("OM_RECORDNOTFOUND", EntityType + " " + ID + " is not in the store.");
            }
            records.DocumentElement.RemoveChild(stored);
            m_ChangedTypes.Add(EntityType);
        }

        // <TYPE><FILTERLIST>...</FILTERLIST><FIELD>value</FIELD>...</TYPE>: sets the fields on every selected record.
        private void BatchUpdate(XmlElement Specification)
        {
            string entityType = Specification.Name;
            XmlElement filterList = (XmlElement)Specification.SelectSingleNode("FILTERLIST");
            // The search engine is given this call's cache of loaded documents along with the
            // FILTERLIST; a missing FILTERLIST is passed as null.
            List<XmlElement> selected = new WelbezaSearch(m_UserID, m_Language, m_TenantName).FindRecords(m_TenantName, entityType, m_LoadedTypes, filterList);
            foreach (XmlElement stored in selected)
            {
                // The ID is read from the record's TYPEID element, not from GetKeyName, and it is
                // what PARENTID links on a parent point to.
                string id = stored.SelectSingleNode(entityType + "ID").InnerText.Trim();
                foreach (XmlElement child in Specification.ChildNodes.OfType<XmlElement>())
                {
                    // FILTERLIST and the ID element are skipped. Every other child becomes a link
                    // or a replaced field on each selected record, and a FILESYSTEM gets no file
                    // handling here.
                    if (child.Name == "FILTERLIST" || child.Name == entityType + "ID")
                    {
                        continue;
                    }
                    if (IsRelationship(child))
                    {
                        ApplyRelationship(stored, entityType, id, child);
                    }
                    else
                    {
                        SetField(stored, child);
                    }
                }
                // Only types with at least one selected record are marked, so an empty selection
                // writes nothing.
                m_ChangedTypes.Add(entityType);
            }
        }
    }
}
