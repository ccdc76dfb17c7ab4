using System;
using System.Text;
using System.Xml;
using Welbeza.Services.Engines;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.TMSFacade
{
    /// <summary>
    /// Type management: the type definitions are TYPE records of the tenant's entity store,
    ///   &lt;TYPE&gt;&lt;TYPEID/&gt;&lt;TYPENAME&gt;DIGITALASSET&lt;/TYPENAME&gt;&lt;OBJECTTYPE&gt;ENTITY&lt;/OBJECTTYPE&gt;&lt;PRIMARYKEY&gt;DIGITALASSETID&lt;/PRIMARYKEY&gt;
    ///     &lt;FIELDCOLLECTION&gt;&lt;FIELD&gt;{FIELDNAME,DISPLAYNAME,FIELDTYPE,OBJECTTYPE,ISPRIMARYKEY,ISNAMEDHIERARCHY,TABLENAME,FIELDUITYPE}&lt;/FIELD&gt;&lt;/FIELDCOLLECTION&gt;
    ///     &lt;RELATIONSHIPTYPECOLLECTION&gt;&lt;RELATIONSHIPTYPE&gt;{RELATIONSHIPNAME,RELATIONSHIPDISPLAYNAME,CONTAINSTYPENAME,CONTAINSOBJECTTYPE}&lt;/RELATIONSHIPTYPE&gt;&lt;/RELATIONSHIPTYPECOLLECTION&gt;
    ///   &lt;/TYPE&gt;
    /// </summary>
    public class TMFacade : BaseFacade
    {
        public TMFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        private XmlElement FindType(string ObjectType, string TypeName)
        {
            foreach (XmlElement Type in new EntityStore(TenantName).Load("TYPE").DocumentElement.SelectNodes("TYPE"))
            {
                XmlNode NameNode = Type.SelectSingleNode("TYPENAME");
                XmlNode ObjectTypeNode = Type.SelectSingleNode("OBJECTTYPE");
                if (NameNode != null && NameNode.InnerText == TypeName
                    && (string.IsNullOrEmpty(ObjectType) || ObjectTypeNode == null || ObjectTypeNode.InnerText == ObjectType))
                {
                    return Type;
                }
            }
            return null;
        }

        private static string FieldText(XmlNode Record, string FieldName)
        {
            XmlNode Field = Record.SelectSingleNode(FieldName);
            return Field == null ? "" : Field.InnerText;
        }

        // The related types of TypeName whose kind is RelatedObjectType (e.g. FACET).
        private XmlNodeList GetRelationshipTypes(XmlElement Type, string RelatedObjectType)
        {
            return Type.SelectNodes("RELATIONSHIPTYPECOLLECTION/RELATIONSHIPTYPE[CONTAINSOBJECTTYPE='" + RelatedObjectType + "']");
        }

        /// <summary>
        /// The definition of type TypeName (TYPE with its FIELDCOLLECTION) in TypeInfo. Returns null,
        /// or error XML when there is no such type.
        /// </summary>
        public string GetTypeInfobyName(string ObjectType, string TypeName, ref string TypeInfo)
        {
            XmlElement Type = FindType(ObjectType, TypeName);
            if (Type == null)
            {
                return ALSolutionCommon.PrepareErrorXML("Type " + TypeName + " not found.");
            }
            TypeInfo = Type.OuterXml;
            return null;
        }

        /// <summary>
        /// The facet types that TypeName holds, as FACETCOLLECTION/RELATIONSHIPTYPE/{RELATIONSHIPNAME,
        /// RELATIONSHIPDISPLAYNAME,CONTAINSTYPENAME}.
        /// </summary>
        public string GetAssociatedObjectTypes(string ObjectType, string TypeName, ref string AssociatedTypes)
        {
            XmlElement Type = FindType(ObjectType, TypeName);
            StringBuilder Output = new StringBuilder("<FACETCOLLECTION>");
            if (Type == null)
            {
                return ALSolutionCommon.PrepareErrorXML("Type " + TypeName + " not found.");
            }
            foreach (XmlNode Relationship in GetRelationshipTypes(Type, "FACET"))
            {
                Output.Append(Relationship.OuterXml);
            }
            AssociatedTypes = Output.Append("</FACETCOLLECTION>").ToString();
            return null;
        }

        /// <summary>
        /// The schema of the related types of kind RelatedObjectType (Direction DESCENDENT: the types
        /// TypeName holds) as TYPEINFOCOLLECTION/TYPE[@RelationshipName]/{TYPENAME,PRIMARYKEY,FIELDCOLLECTION},
        /// each with its own related types in RELATEDFACETTYPECOLLECTION/TYPE.
        /// </summary>
        public string GetAssociatedSchemaByName(string ObjectType, string TypeName, string RelatedObjectType, string Direction, ref string Schema)
        {
            return GetRelatedTypes(ObjectType, TypeName, RelatedObjectType, true, "TYPEINFOCOLLECTION", ref Schema);
        }

        /// <summary>
        /// The related types of kind RelatedObjectType without their fields, as
        /// TYPE/RELATEDFACETTYPECOLLECTION/TYPE[@RelationshipName]/{TYPENAME,PRIMARYKEY}, each with its own
        /// related types in RELATEDFACETTYPECOLLECTION/TYPE.
        /// </summary>
        public string GetAssociatedAdditionalFacets(string ObjectType, string TypeName, string RelatedObjectType, ref string Facets)
        {
            string Collection = null;
            string Error = GetRelatedTypes(ObjectType, TypeName, RelatedObjectType, false, "RELATEDFACETTYPECOLLECTION", ref Collection);
            if (Error == null)
            {
                Facets = "<TYPE>" + Collection + "</TYPE>";
            }
            return Error;
        }

        private string GetRelatedTypes(string ObjectType, string TypeName, string RelatedObjectType, bool WithFields, string CollectionName, ref string Output)
        {
            XmlElement Type = FindType(ObjectType, TypeName);
            XmlDocument OutputDoc = new XmlDocument();
            if (Type == null)
            {
                return ALSolutionCommon.PrepareErrorXML("Type " + TypeName + " not found.");
            }
            OutputDoc.AppendChild(OutputDoc.CreateElement(CollectionName));
            AppendRelatedTypes(OutputDoc.DocumentElement, Type, RelatedObjectType, WithFields, TypeName);
            Output = OutputDoc.OuterXml;
            return null;
        }

        // Appends the related types of Type under Collection, each with its own related types in
        // RELATEDFACETTYPECOLLECTION; a type already on the path (Path: the type names from the top) is not opened again.
        private void AppendRelatedTypes(XmlElement Collection, XmlElement Type, string RelatedObjectType, bool WithFields, string Path)
        {
            XmlDocument OutputDoc = Collection.OwnerDocument;
            foreach (XmlNode Relationship in GetRelationshipTypes(Type, RelatedObjectType))
            {
                string RelatedName = FieldText(Relationship, "CONTAINSTYPENAME");
                XmlElement RelatedType = FindType(RelatedObjectType, RelatedName);
                XmlElement Item = OutputDoc.CreateElement("TYPE");
                Item.SetAttribute("RelationshipName", FieldText(Relationship, "RELATIONSHIPNAME"));
                Item.AppendChild(OutputDoc.CreateElement("TYPENAME")).InnerText = RelatedName;
                Item.AppendChild(OutputDoc.CreateElement("PRIMARYKEY")).InnerText = RelatedType == null ? "" : FieldText(RelatedType, "PRIMARYKEY");
                if (WithFields && RelatedType != null && RelatedType.SelectSingleNode("FIELDCOLLECTION") != null)
                {
                    Item.AppendChild(OutputDoc.ImportNode(RelatedType.SelectSingleNode("FIELDCOLLECTION"), true));
                }
                Collection.AppendChild(Item);
                if (RelatedType != null && Array.IndexOf(Path.Split('/'), RelatedName) < 0
                    && GetRelationshipTypes(RelatedType, RelatedObjectType).Count > 0)
                {
                    AppendRelatedTypes((XmlElement)Item.AppendChild(OutputDoc.CreateElement("RELATEDFACETTYPECOLLECTION")),
                        RelatedType, RelatedObjectType, WithFields, Path + "/" + RelatedName);
                }
            }
        }
    }
}
