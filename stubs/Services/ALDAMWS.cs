// Stands in for the product's DAM web service (ALServices/ALDAMWS.asmx), a server that is not here.
// It runs in the IIS stand-in host (stubs/IisHost) and keeps its data in the entity store of the tenant that
// the ALServiceHeader names (framework Welbeza.Services.Engines.EntityStore):
//   SECTION          SECTIONID, NAME, PATH, PARENTSECTIONID, SORTORDER, OWNERID, SECURITYPOLICYID,
//                    DOWNLOADSECURITYPOLICYID, ISDELETED, CONFIGURATIONXML, CONFIGURATIONLEVEL;
//                    SECTION_SUBSECTION links to the child sections, SECTION_DIGITALASSET to the assets
//                    (a new section, and an asset's links to its section, are written by Section.AddSection and
//                    Section.AddAsset of stubs/Engines/DAMEngine.cs, which the DAM engine stand-in uses too)
//   DIGITALASSET     SECTION_DIGITALASSET links back to the sections that hold the asset
//   CART             CARTID, OWNERID (the user); CART_DIGITALASSET links to the assets in the cart
//   SECURITYPOLICY   SECURITYPOLICYID, NAME, POLICYDETAILS/SECURITYPOLICY/{OWNER_PERMISSION,
//                    EVERYONE_PERMISSION, G/GROUPID} with @BussinessAccessRightValue (0 none .. 5 full)
//   USER             USERID, ISADMIN (its groups: GROUP records that link it through GROUP_MEMBERUSER, and their parents)
// An empty return means success; any other return is error XML.
using System;
using System.Collections.Generic;
using System.Security;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using Welbeza.Services.Engines;
using Welbeza.Services.Engines.DAMEngine;

namespace Welbeza.StandInServices
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(Name = "ALDAMWSSoap", Namespace = "http://tempuri.org/")]
    public class ALDAMWS : WebService
    {
        public enum DAM_AssetDescriptorLevel { NOT_AT_ASSET_LEVEL, AT_ASSET_LEVEL }

        public enum DAM_SecurityPolicyLevel { SECTION, DOWNLOAD_URL_VALIDATION, ASSET }

        public ALServiceHeader ALServiceHeaderValue;

        private const int FullAccess = 5;

        #region Sections

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSection(ref string InputXml)
        {
            XmlDocument input = new XmlDocument();
            input.LoadXml(InputXml);
            XmlElement request = input.DocumentElement;
            string name = Field(request, "NAME");
            string parentID = Field(request, "PARENTSECTIONID");
            if (name.Length == 0)
                return Error("DAM_SECTION_NAMEREQUIRED", "The section has no name.");
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument sections = store.Load("SECTION");
                XmlElement parent = null;
                if (parentID.Length > 0)
                {
                    parent = EntityStore.FindRecord(sections, "SECTION", parentID);
                    if (parent == null)
                        return Error("DAM_SECTION_NOTFOUND", "Section " + parentID + " does not exist.");
                }
                foreach (XmlElement sibling in Children(sections, parentID))
                {
                    if (string.Equals(Field(sibling, "NAME"), name, StringComparison.OrdinalIgnoreCase))
                        return Error("DAM_SECTION_NAMEEXISTS", "A section named " + name + " exists already.");
                }
                string id = Field(Section.AddSection(store, sections, request, parent, UserID()), "SECTIONID");
                store.Save("SECTION", sections);

                XmlElement idNode = input.CreateElement("SECTIONID");
                idNode.InnerText = id;
                XmlNode oldID = request.SelectSingleNode("SECTIONID");
                if (oldID != null)
                    request.RemoveChild(oldID);
                request.InsertBefore(idNode, request.FirstChild);
                InputXml = input.OuterXml;
            }
            return "";
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateSection(string InputXml)
        {
            XmlDocument input = new XmlDocument();
            input.LoadXml(InputXml);
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument sections = store.Load("SECTION");
                foreach (XmlElement request in input.SelectNodes("descendant-or-self::SECTION[SECTIONID]"))
                {
                    XmlElement section = EntityStore.FindRecord(sections, "SECTION", Field(request, "SECTIONID"));
                    if (section == null)
                        return Error("DAM_SECTION_NOTFOUND", "Section " + Field(request, "SECTIONID") + " does not exist.");
                    CopyFields(request, section, "SECTIONID", "PATH", "PARENTSECTIONID");
                    if (request.SelectSingleNode("NAME") != null)
                        SetPath(sections, section);
                }
                store.Save("SECTION", sections);
            }
            return "";
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateSortOrder(string InputXml)
        {
            XmlDocument input = new XmlDocument();
            input.LoadXml(InputXml);
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument sections = store.Load("SECTION");
                foreach (XmlElement request in input.SelectNodes("//SECTION[SECTIONID]"))
                {
                    XmlElement section = EntityStore.FindRecord(sections, "SECTION", Field(request, "SECTIONID"));
                    if (section == null)
                        return Error("DAM_SECTION_NOTFOUND", "Section " + Field(request, "SECTIONID") + " does not exist.");
                    SetField(section, "SORTORDER", Field(request, "SORTORDER"));
                }
                store.Save("SECTION", sections);
            }
            return "";
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string SetSectionConfiguration(ulong SectionID, string ConfigurationXml, DAM_AssetDescriptorLevel Level)
        {
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument sections = store.Load("SECTION");
                XmlElement section = EntityStore.FindRecord(sections, "SECTION", SectionID.ToString());
                if (section == null)
                    return Error("DAM_SECTION_NOTFOUND", "Section " + SectionID + " does not exist.");
                SetField(section, "CONFIGURATIONXML", ConfigurationXml ?? "");
                SetField(section, "CONFIGURATIONLEVEL", Level.ToString());
                store.Save("SECTION", sections);
            }
            return "";
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string MarkSectionForDelete(string InputXml)
        {
            return SetDeleted(InputXml, "1");
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string RestoreSections(string InputXml)
        {
            return SetDeleted(InputXml, "0");
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteSections(string InputXml, string RecycleBinXml)
        {
            List<string> ids = IDs(InputXml, "SECTIONID");
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument sections = store.Load("SECTION");
                foreach (string id in ids)
                {
                    if (EntityStore.FindRecord(sections, "SECTION", id) == null)
                        return Error("DAM_SECTION_NOTFOUND", "Section " + id + " does not exist.");
                }
                List<string> removed = new List<string>();
                foreach (string id in ids)
                    RemoveSection(sections, id, removed);
                XmlDocument assets = store.Load("DIGITALASSET");
                foreach (XmlElement asset in assets.DocumentElement.SelectNodes("DIGITALASSET"))
                {
                    foreach (string id in removed)
                        RemoveLink(asset, "SECTION_DIGITALASSET", id);
                }
                store.Save("SECTION", sections);
                store.Save("DIGITALASSET", assets);
            }
            return "";
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string MoveSections(ulong TargetSectionID, string InputXml)
        {
            string targetID = TargetSectionID.ToString();
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument sections = store.Load("SECTION");
                XmlElement target = EntityStore.FindRecord(sections, "SECTION", targetID);
                if (target == null)
                    return Error("DAM_SECTION_NOTFOUND", "Section " + targetID + " does not exist.");
                foreach (string id in IDs(InputXml, "SECTIONID"))
                {
                    XmlElement section = EntityStore.FindRecord(sections, "SECTION", id);
                    if (section == null)
                        return Error("DAM_SECTION_NOTFOUND", "Section " + id + " does not exist.");
                    for (XmlElement ancestor = target; ancestor != null; ancestor = EntityStore.FindRecord(sections, "SECTION", Field(ancestor, "PARENTSECTIONID")))
                    {
                        if (Field(ancestor, "SECTIONID") == id)
                            return Error("DAM_SECTION_MOVEINTOITSELF", "A section cannot be moved into itself or its subsections.");
                    }
                    XmlElement oldParent = EntityStore.FindRecord(sections, "SECTION", Field(section, "PARENTSECTIONID"));
                    if (oldParent != null)
                        RemoveLink(oldParent, "SECTION_SUBSECTION", id);
                    Section.Link(target, "SECTION_SUBSECTION", "SECTION", id);
                    SetField(section, "PARENTSECTIONID", targetID);
                    SetPath(sections, section);
                }
                store.Save("SECTION", sections);
            }
            return "";
        }

        #endregion

        #region Carts

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string PasteFromCartForSection(ulong SectionID)
        {
            bool partial = false;
            int count = 0;
            return FromCart(SectionID, null, false, false, ref partial, ref count);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string PasteSelectedContentsFromCartForSection(ulong SectionID, ref string SelectedCartContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible)
        {
            int count = 0;
            return FromCart(SectionID, SelectedCartContentsXML, ValidationRequired, false, ref PartialCopyMovePossible, ref count);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string MoveFromCart(ulong TargetSectionID, ref int CartContentCount)
        {
            bool partial = false;
            return FromCart(TargetSectionID, null, false, true, ref partial, ref CartContentCount);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string SelectiveMoveFromCart(ulong TargetSectionID, ref string SelectedContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible, ref int CartContentCount)
        {
            return FromCart(TargetSectionID, SelectedContentsXML, ValidationRequired, true, ref PartialCopyMovePossible, ref CartContentCount);
        }

        // Links the user's cart assets (all, or the DIGITALASSETIDs of SelectedXml) to the section;
        // Move also takes them out of the cart. CartContentCount is what is left in the cart.
        // With ValidationRequired, selected assets that are not in the cart set PartialCopyMovePossible
        // and nothing changes.
        private string FromCart(ulong SectionID, string SelectedXml, bool ValidationRequired, bool Move, ref bool PartialCopyMovePossible, ref int CartContentCount)
        {
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument sections = store.Load("SECTION");
                XmlDocument carts = store.Load("CART");
                XmlElement section = EntityStore.FindRecord(sections, "SECTION", SectionID.ToString());
                if (section == null)
                    return Error("DAM_SECTION_NOTFOUND", "Section " + SectionID + " does not exist.");
                XmlElement cart = (XmlElement)carts.DocumentElement.SelectSingleNode("CART[OWNERID='" + UserID() + "']");
                if (cart == null)
                    return Error("DAM_CART_NOTFOUND", "The user has no cart.");
                List<string> inCart = new List<string>();
                foreach (XmlNode link in cart.SelectNodes("CART_DIGITALASSET"))
                    inCart.Add(link.InnerText.Trim());
                List<string> chosen = SelectedXml == null ? new List<string>(inCart) : IDs(SelectedXml, "DIGITALASSETID");
                PartialCopyMovePossible = false;
                foreach (string id in chosen)
                {
                    if (!inCart.Contains(id))
                        PartialCopyMovePossible = true;
                }
                if (PartialCopyMovePossible && ValidationRequired)
                    return "";
                XmlDocument assets = store.Load("DIGITALASSET");
                foreach (string id in chosen)
                {
                    if (!inCart.Contains(id))
                        continue;
                    Section.AddAsset(section, id, EntityStore.FindRecord(assets, "DIGITALASSET", id));
                    if (Move)
                        RemoveLink(cart, "CART_DIGITALASSET", id);
                }
                CartContentCount = cart.SelectNodes("CART_DIGITALASSET").Count;
                store.Save("SECTION", sections);
                store.Save("DIGITALASSET", assets);
                store.Save("CART", carts);
            }
            return "";
        }

        #endregion

        #region Access rights

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string SetAccessRights(ulong SectionID, string OwnerID, ulong SecurityPolicyID, DAM_SecurityPolicyLevel Level)
        {
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument sections = store.Load("SECTION");
                XmlElement section = EntityStore.FindRecord(sections, "SECTION", SectionID.ToString());
                if (section == null)
                    return Error("DAM_SECTION_NOTFOUND", "Section " + SectionID + " does not exist.");
                if (EntityStore.FindRecord(store.Load("SECURITYPOLICY"), "SECURITYPOLICY", SecurityPolicyID.ToString()) == null)
                    return Error("DAM_SECURITYPOLICY_NOTFOUND", "Security policy " + SecurityPolicyID + " does not exist.");
                if (Level == DAM_SecurityPolicyLevel.DOWNLOAD_URL_VALIDATION)
                {
                    SetField(section, "DOWNLOADSECURITYPOLICYID", SecurityPolicyID.ToString());
                }
                else
                {
                    SetField(section, "SECURITYPOLICYID", SecurityPolicyID.ToString());
                    if (!string.IsNullOrEmpty(OwnerID))
                        SetField(section, "OWNERID", OwnerID);
                }
                store.Save("SECTION", sections);
            }
            return "";
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetMaxAccessRight(ulong SectionID, ref string AccessRights)
        {
            return GetAccessRight(SectionID, false, ref AccessRights);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAccessRight(ulong SectionID, bool SkipAdminCheck, ref string AccessRights)
        {
            int right;
            string error = ComputeAccessRight(SectionID.ToString(), SkipAdminCheck, out right);
            if (error.Length == 0)
                AccessRights = right.ToString();
            return error;
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetMaxAccessRightEx(string SectionIDListXML, ref string AccessRightXML)
        {
            XmlDocument output = new XmlDocument();
            output.AppendChild(output.CreateElement("SECTIONCOLLECTION"));
            foreach (string id in IDs(SectionIDListXML, "SECTIONID"))
            {
                int right;
                string error = ComputeAccessRight(id, false, out right);
                if (error.Length > 0)
                    return error;
                XmlElement section = output.CreateElement("SECTION");
                SetField(section, "SECTIONID", id);
                SetField(section, "ACCESSRIGHT", right.ToString());
                output.DocumentElement.AppendChild(section);
            }
            AccessRightXML = output.OuterXml;
            return "";
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetMaxAccessRightBySectionPath(string SectionPath, ref string AccessRight, ref bool IsDeleted)
        {
            XmlElement section = null;
            foreach (XmlElement candidate in Store().Load("SECTION").DocumentElement.SelectNodes("SECTION"))
            {
                if (Field(candidate, "PATH") == SectionPath)
                    section = candidate;
            }
            if (section == null)
                return Error("DAM_SECTION_NOTFOUND", "Section " + SectionPath + " does not exist.");
            int right;
            string error = ComputeAccessRight(Field(section, "SECTIONID"), false, out right);
            if (error.Length == 0)
            {
                AccessRight = right.ToString();
                IsDeleted = Field(section, "ISDELETED") == "1";
            }
            return error;
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string IsAccessAllowed(ulong SectionID, string RequestedAccessRight, ref bool RequestedAccessRightGranted)
        {
            int requested = AccessRightValue(RequestedAccessRight);
            if (requested < 0)
                return Error("DAM_ACCESSRIGHT_UNKNOWN", "Unknown access right " + RequestedAccessRight + ".");
            int right;
            string error = ComputeAccessRight(SectionID.ToString(), false, out right);
            if (error.Length == 0)
                RequestedAccessRightGranted = right >= requested;
            return error;
        }

        // Access right names as the pages send them, or their numbers 0..5.
        private static int AccessRightValue(string Right)
        {
            int value;
            if (int.TryParse(Right, out value))
                return value >= 0 && value <= FullAccess ? value : -1;
            switch ((Right ?? "").Trim().ToUpper())
            {
                case "NONE": return 0;
                case "VIEW": case "READ": return 1;
                case "DOWNLOAD": return 2;
                case "EDIT": case "WRITE": return 3;
                case "DELETE": return 4;
                case "FULL": case "ADMIN": return FullAccess;
                default: return -1;
            }
        }

        // The highest right of the calling user on the section: full for an administrator (unless
        // SkipAdminCheck); else the best of the section's security policy for owner, everyone and
        // the user's groups; full when the section has no policy.
        private string ComputeAccessRight(string SectionID, bool SkipAdminCheck, out int Right)
        {
            Right = 0;
            EntityStore store = Store();
            XmlElement section = EntityStore.FindRecord(store.Load("SECTION"), "SECTION", SectionID);
            if (section == null)
                return Error("DAM_SECTION_NOTFOUND", "Section " + SectionID + " does not exist.");
            XmlElement user = EntityStore.FindRecord(store.Load("USER"), "USER", UserID());
            if (!SkipAdminCheck && user != null && Field(user, "ISADMIN") == "1")
            {
                Right = FullAccess;
                return "";
            }
            XmlElement policy = EntityStore.FindRecord(store.Load("SECURITYPOLICY"), "SECURITYPOLICY", Field(section, "SECURITYPOLICYID"));
            if (policy == null)
            {
                Right = FullAccess;
                return "";
            }
            Right = Math.Max(Right, PolicyValue(policy.SelectSingleNode("POLICYDETAILS/SECURITYPOLICY/EVERYONE_PERMISSION")));
            if (Field(section, "OWNERID") == UserID())
                Right = Math.Max(Right, PolicyValue(policy.SelectSingleNode("POLICYDETAILS/SECURITYPOLICY/OWNER_PERMISSION")));
            string groups;
            if (new Welbeza.Services.Engines.UGMEngine.GroupEngine(ALServiceHeaderValue.UserID, ALServiceHeaderValue.Language, ALServiceHeaderValue.TenantName).GetHierarchyForUser(UserID(), out groups) == null && groups != null)
            {
                XmlDocument hierarchy = new XmlDocument();
                hierarchy.LoadXml(groups);
                foreach (XmlNode group in hierarchy.SelectNodes("GROUPCOLLECTION/GROUP/GROUPID"))
                {
                    foreach (XmlNode groupRight in policy.SelectNodes("POLICYDETAILS/SECURITYPOLICY/*[GROUPID]"))
                    {
                        if (Field(groupRight, "GROUPID") == group.InnerText.Trim())
                            Right = Math.Max(Right, PolicyValue(groupRight));
                    }
                }
            }
            return "";
        }

        private static int PolicyValue(XmlNode Permission)
        {
            int value;
            XmlElement element = Permission as XmlElement;
            return element != null && int.TryParse(element.GetAttribute("BussinessAccessRightValue"), out value) ? value : 0;
        }

        #endregion

        #region Security policies

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSecurityPolicy(ref string InputXML)
        {
            XmlDocument input = new XmlDocument();
            input.LoadXml(InputXML);
            XmlElement request = input.DocumentElement;
            string name = Field(request, "NAME");
            if (name.Length == 0)
                return Error("DAM_SECURITYPOLICY_NAMEREQUIRED", "The security policy has no name.");
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument policies = store.Load("SECURITYPOLICY");
                foreach (XmlElement other in policies.DocumentElement.SelectNodes("SECURITYPOLICY"))
                {
                    if (string.Equals(Field(other, "NAME"), name, StringComparison.OrdinalIgnoreCase))
                        return Error("DAM_SECURITYPOLICY_NAMEEXISTS", "A security policy named " + name + " exists already.");
                }
                string id = store.NewID("SECURITYPOLICY", policies);
                XmlElement policy = policies.CreateElement("SECURITYPOLICY");
                SetField(policy, "SECURITYPOLICYID", id);
                CopyFields(request, policy, "SECURITYPOLICYID");
                policies.DocumentElement.AppendChild(policy);
                store.Save("SECURITYPOLICY", policies);
                XmlNode oldID = request.SelectSingleNode("SECURITYPOLICYID");
                if (oldID != null)
                    request.RemoveChild(oldID);
                XmlElement idNode = input.CreateElement("SECURITYPOLICYID");
                idNode.InnerText = id;
                request.InsertBefore(idNode, request.FirstChild);
                InputXML = input.OuterXml;
            }
            return "";
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateSecurityPolicy(string InputXML)
        {
            XmlDocument input = new XmlDocument();
            input.LoadXml(InputXML);
            XmlElement request = input.DocumentElement;
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument policies = store.Load("SECURITYPOLICY");
                XmlElement policy = EntityStore.FindRecord(policies, "SECURITYPOLICY", Field(request, "SECURITYPOLICYID"));
                if (policy == null)
                    return Error("DAM_SECURITYPOLICY_NOTFOUND", "Security policy " + Field(request, "SECURITYPOLICYID") + " does not exist.");
                CopyFields(request, policy, "SECURITYPOLICYID");
                store.Save("SECURITYPOLICY", policies);
            }
            return "";
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteSecurityPolicy(string InputXML)
        {
            List<string> ids = IDs(InputXML, "SECURITYPOLICYID");
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument policies = store.Load("SECURITYPOLICY");
                XmlDocument sections = store.Load("SECTION");
                foreach (string id in ids)
                {
                    if (EntityStore.FindRecord(policies, "SECURITYPOLICY", id) == null)
                        return Error("DAM_SECURITYPOLICY_NOTFOUND", "Security policy " + id + " does not exist.");
                    if (sections.DocumentElement.SelectSingleNode("SECTION[normalize-space(SECURITYPOLICYID)='" + id + "' or normalize-space(DOWNLOADSECURITYPOLICYID)='" + id + "']") != null)
                        return Error("DAM_SECURITYPOLICY_INUSE", "Security policy " + id + " is in use.");
                }
                foreach (string id in ids)
                    policies.DocumentElement.RemoveChild(EntityStore.FindRecord(policies, "SECURITYPOLICY", id));
                store.Save("SECURITYPOLICY", policies);
            }
            return "";
        }

        #endregion

        #region Helpers

        private EntityStore Store()
        {
            if (ALServiceHeaderValue == null || string.IsNullOrEmpty(ALServiceHeaderValue.TenantName))
                throw new SoapException("The ALServiceHeader with the tenant is missing.", SoapException.ClientFaultCode);
            return new EntityStore(ALServiceHeaderValue.TenantName);
        }

        private string UserID()
        {
            return ALServiceHeaderValue.UserID.ToString();
        }

        private static string Error(string Code, string Description)
        {
            return "<ERRORCOLLECTION><ERROR><ERRORCODE>" + SecurityElement.Escape(Code) + "</ERRORCODE><ERRORMESSAGE>"
                + SecurityElement.Escape(Description) + "</ERRORMESSAGE></ERROR></ERRORCOLLECTION>";
        }

        private static string Field(XmlNode Record, string Name)
        {
            XmlNode field = Record == null ? null : Record.SelectSingleNode(Name);
            return field == null ? "" : field.InnerText.Trim();
        }

        private static void SetField(XmlElement Record, string Name, string InnerXml)
        {
            XmlNode field = Record.SelectSingleNode(Name);
            if (field == null)
                field = Record.AppendChild(Record.OwnerDocument.CreateElement(Name));
            field.InnerXml = InnerXml;
        }

        // Sets each field element of Request on Record, but those named in Skipped.
        private static void CopyFields(XmlElement Request, XmlElement Record, params string[] Skipped)
        {
            foreach (XmlNode field in Request.ChildNodes)
            {
                if (field is XmlElement && Array.IndexOf(Skipped, field.Name) < 0)
                    SetField(Record, field.Name, field.InnerXml);
            }
        }

        private static void RemoveLink(XmlElement Record, string Relationship, string ID)
        {
            foreach (XmlNode link in Record.SelectNodes(Relationship))
            {
                if (link.InnerText.Trim() == ID)
                    Record.RemoveChild(link);
            }
        }

        // The text of every element named IdName in the XML.
        private static List<string> IDs(string Xml, string IdName)
        {
            List<string> ids = new List<string>();
            XmlDocument document = new XmlDocument();
            document.LoadXml(Xml);
            foreach (XmlNode id in document.SelectNodes("//" + IdName))
            {
                if (id.InnerText.Trim().Length > 0)
                    ids.Add(id.InnerText.Trim());
            }
            return ids;
        }

        private static List<XmlElement> Children(XmlDocument Sections, string ParentID)
        {
            List<XmlElement> children = new List<XmlElement>();
            foreach (XmlElement section in Sections.DocumentElement.SelectNodes("SECTION"))
            {
                if (Field(section, "PARENTSECTIONID") == ParentID)
                    children.Add(section);
            }
            return children;
        }

        // PATH of the section and of its subsections from the parent's PATH and the NAMEs.
        private static void SetPath(XmlDocument Sections, XmlElement Section)
        {
            XmlElement parent = EntityStore.FindRecord(Sections, "SECTION", Field(Section, "PARENTSECTIONID"));
            SetField(Section, "PATH", SecurityElement.Escape(Welbeza.Services.Engines.DAMEngine.Section.PathOf(parent, Field(Section, "NAME"))));
            foreach (XmlElement child in Children(Sections, Field(Section, "SECTIONID")))
                SetPath(Sections, child);
        }

        private static void RemoveSection(XmlDocument Sections, string ID, List<string> Removed)
        {
            XmlElement section = EntityStore.FindRecord(Sections, "SECTION", ID);
            if (section == null)
                return;
            Removed.Add(ID);
            foreach (XmlElement child in Children(Sections, ID))
                RemoveSection(Sections, Field(child, "SECTIONID"), Removed);
            XmlElement parent = EntityStore.FindRecord(Sections, "SECTION", Field(section, "PARENTSECTIONID"));
            if (parent != null)
                RemoveLink(parent, "SECTION_SUBSECTION", ID);
            Sections.DocumentElement.RemoveChild(section);
        }

        private string SetDeleted(string InputXml, string Deleted)
        {
            lock (EntityStore.Lock)
            {
                EntityStore store = Store();
                XmlDocument sections = store.Load("SECTION");
                foreach (string id in IDs(InputXml, "SECTIONID"))
                {
                    XmlElement section = EntityStore.FindRecord(sections, "SECTION", id);
                    if (section == null)
                        return Error("DAM_SECTION_NOTFOUND", "Section " + id + " does not exist.");
                    SetField(section, "ISDELETED", Deleted);
                }
                store.Save("SECTION", sections);
            }
            return "";
        }

        #endregion
    }
}
