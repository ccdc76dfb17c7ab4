/*
 * Checks the workbench jobs that copy DAM documents: a template's vault copied into a new
 * template's vault, and the assets held by a brief's components copied into a new deliverable's
 * vault. Document creates a section path and a digital asset the way the workbench does, backed by
 * an uploaded file whose text is its name plus " content". FileOf follows an asset's current
 * revision to its rendition and the path in the file store. SectionAssets lists the asset links of
 * a section found by PATH. The tests then compare source and copy: same names and content, but new
 * IDs and distinct files.
 */
using System.IO;
using System.Xml;
using Welbeza.Services.Engines.DAMEngine;
using Xunit;

namespace MarketingWorkBench.Tests
{
    // The workbench's jobs that copy documents through the DAM engine.
    public partial class WorkBenchJobTests
    {
        // A document with its file put in a DAM section as the workbench puts one (PrepareInputXMLForDigitalAsset); gives
        // its DIGITALASSETID. The document and its rendition are named Title, or else as the file.
        private string Document(string SectionPath, string Name, string Title = null)
        {
            // CreateSectionsOnPath returns the section ID through ref; Trade fairs is used twice
            // below, so an existing path must be accepted.
            ulong section = 0;
            // The file's text is its name plus " content", which the copy tests compare against.
            fixture.Write(@"T1\Upload\" + Name, Name + " content");
            Assert.Null(new Section(9, "en-US", "T1").CreateSectionsOnPath(SectionPath, ref section));
            // One revision, version 1, with one Original rendition that points at the uploaded
            // file by full path; SECTION_DIGITALASSET with PARENTID links the asset to the section
            // just made.
            string document = "<DIGITALASSET><NAME>" + (Title ?? Name) + "</NAME><MARKEDASDELETED>0</MARKEDASDELETED><DIGITALASSET_CONTENTREVISION TYPE='RELATION'><CONTENTREVISION><VERSIONNUMBER>1</VERSIONNUMBER>"
                + "<CONTENTREVISION_RENDITION TYPE='RELATION'><ASSETRENDITION><NAME>" + (Title ?? Name) + "</NAME><RENDITIONTYPE>Original</RENDITIONTYPE><FILENAME>" + Name + "</FILENAME><FILESYSTEM><FILE>"
                + "<FIELDNAME>ACTUALFILE</FIELDNAME><NAME>" + Name + "</NAME><DISPLAYNAME>" + Name + "</DISPLAYNAME><PATH>" + fixture.FullPath(@"T1\Upload\" + Name) + "</PATH></FILE></FILESYSTEM>"
                + "</ASSETRENDITION></CONTENTREVISION_RENDITION></CONTENTREVISION></DIGITALASSET_CONTENTREVISION><SECTION_DIGITALASSET TYPE='RELATION' PARENTID='TRUE'>" + section + "</SECTION_DIGITALASSET></DIGITALASSET>";
            // The ref XML comes back with the new DIGITALASSETID.
            Assert.Null(new DigitalAsset(9, "en-US", "T1").CreateDigitalAsset(false, ref document));
            return Load(document).SelectSingleNode("DIGITALASSET/DIGITALASSETID").InnerText;
        }

        // The file store's path of the file of an asset's current revision.
        private string FileOf(string AssetID)
        {
            // Follows the asset's DIGITALASSET_CURRENTREVISION to its CONTENTREVISION, then the
            // first CONTENTREVISION_RENDITION to its ASSETRENDITION; only the first rendition and
            // file are read.
            XmlNode revision = Stored("CONTENTREVISION", Stored("DIGITALASSET", AssetID).SelectSingleNode("DIGITALASSET_CURRENTREVISION").InnerText);
            XmlNode rendition = Stored("ASSETRENDITION", revision.SelectSingleNode("CONTENTREVISION_RENDITION").InnerText);
            // The stored PATH is relative, so it is joined to T1\FileStore; two assets sharing one
            // file would give equal paths.
            return fixture.FullPath(@"T1\FileStore\" + rendition.SelectSingleNode("FILESYSTEM/FILE/PATH").InnerText);
        }

        // The assets of the section of that PATH.
        private XmlNodeList SectionAssets(string SectionPath)
        {
            // Matches a SECTION under any root by exact PATH; the path is quoted with single
            // quotes inside the XPath, so it must not contain one. Results follow document order.
            return Load(fixture.Read("SECTION")).SelectNodes("*/SECTION[PATH='" + SectionPath + "']/SECTION_DIGITALASSET");
        }

        [Fact]
        public void CopyTemplateDocuments_CopiesTheTemplateVaultsDocumentsIntoTheNewTemplatesVault()
        {
            // The source document sits in template 42's vault; copy then tracks the newest copy
            // along the chain.
            string copy = Document(@"Template Vault\42", "floorplan.pdf");

            // Each argument joins a source and a target template ID with $AL$: 42 to 43, then 43
            // to 44, which copies the copy, then 77 to 78, which has no source vault.
            Assert.Null(Engine().CopyTemplateDocuments("42$AL$43"));
            Assert.Null(Engine().CopyTemplateDocuments("43$AL$44"));
            Assert.Null(Engine().CopyTemplateDocuments("77$AL$78"));

            XmlDocument sections = Load(fixture.Read("SECTION"));
            // Every copy reuses the one Template Vault section instead of creating it again.
            Assert.Equal(1, sections.SelectNodes("*/SECTION[NAME='Template Vault']").Count);
            // With no vault for 77, no section for 78 is made, and the call still succeeds.
            Assert.Null(sections.SelectSingleNode("*/SECTION[NAME='78']"));
            foreach (string template in new[] { "43", "44" })
            {
                // Trace: round one compares 42's document with 43's copy, and round two compares
                // 43's copy with 44's.
                string source = copy;
                copy = SectionAssets(@"Template Vault\" + template)[0].InnerText;
                Assert.NotEqual(source, copy);
                Assert.Equal("floorplan.pdf", Stored("DIGITALASSET", copy).SelectSingleNode("NAME").InnerText);
                // Each copy gets its own file in the store, holding the same content.
                Assert.NotEqual(FileOf(source), FileOf(copy));
                Assert.Equal("floorplan.pdf content", File.ReadAllText(FileOf(copy)));
            }
        }

        [Fact]
        public void CopyTemplateDocuments_OfADocumentNamedOtherThanItsFile_KeepsTheFilesName()
        {
            // The title differs from the file name: the asset and its rendition are named "Stand
            // plan" while the file is stand.pdf.
            Document(@"Template Vault\45", "stand.pdf", "Stand plan");

            Assert.Null(Engine().CopyTemplateDocuments("45$AL$46"));

            XmlNode revision = Stored("CONTENTREVISION", Stored("DIGITALASSET", SectionAssets(@"Template Vault\46")[0].InnerText).SelectSingleNode("DIGITALASSET_CURRENTREVISION").InnerText);
            // The copied rendition's FILENAME keeps the file's name, not the title.
            Assert.Equal("stand.pdf", Stored("ASSETRENDITION", revision.SelectSingleNode("CONTENTREVISION_RENDITION").InnerText).SelectSingleNode("FILENAME").InnerText);
        }

        [Fact]
        public void CreateDeliverables_OfABriefWhoseComponentHoldsAssets_CopiesThemIntoTheDeliverablesVault()
        {
            // Declares the DIGITALASSET_COMPONENT relationship so that components can hold assets.
            Seed("RELATIONSHIPS", "<RELATIONSHIP NAME='DIGITALASSET_COMPONENT' FROM='DIGITALASSET' OBJECT='COMPONENT'/>");
            // Package 8 with process K7: a COMPONENT facet on DELIVERABLE_COMPONENT and a single
            // activity K7A1 of duration 480.
            fixture.Write(@"T1\ProcessDefinitions\StandPackage.xml", "<PACKAGE><PACKAGEDEFINITIONID>8</PACKAGEDEFINITIONID><NAME>STAND PACKAGE</NAME><PACKAGE_PROCESS><WORKFLOWPROCESS><WORKFLOWPROCESSID>K7</WORKFLOWPROCESSID>"
                + "<PROCESSNAME>Stand kit</PROCESSNAME><CURRENTVERSION>Yes</CURRENTVERSION><PROCESS_COMPONENTFACET><FACET><FACETTYPENAME>COMPONENT</FACETTYPENAME><RELATIONSHIPNAME>DELIVERABLE_COMPONENT</RELATIONSHIPNAME></FACET>"
                + "</PROCESS_COMPONENTFACET><PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>K7A1</ACTIVITYID><ACTIVITYNAME>Build</ACTIVITYNAME><DURATION>480</DURATION></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS></PACKAGE_PROCESS></PACKAGE>");
            // Both sources go into the same section, in this order.
            string[] sources = { Document(@"Brand Library\Trade fairs", "floorplan.pdf"), Document(@"Brand Library\Trade fairs", "signage.pdf") };
            // The brief orders the stand kit, whose component holds both documents, and a banner whose component holds none.
            string ordered = "<WORKFLOWPROCESS><PROCESSNAME>{0}</PROCESSNAME><PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><PACKAGEDEFINITIONID>8</PACKAGEDEFINITIONID><PROCESSDEFINITIONID>K7</PROCESSDEFINITIONID>"
                + "</WORKFLOWPROCESSINFO></PROCESS_INFORMATION><DELIVERABLE_COMPONENT TYPE='RELATION'><COMPONENT><NAME>{1}</NAME>{2}</COMPONENT></DELIVERABLE_COMPONENT></WORKFLOWPROCESS>";
            // {0} is the deliverable's name, {1} its component's name and {2} the asset links; the
            // stand kit links both sources and the banner none.
            string brief = "<BRIEF><NAME>Autumn trade fair</NAME><BRIEFINITIATOR TYPE='RELATION'>9</BRIEFINITIATOR><BRIEF_DELIVERABLE TYPE='RELATION'>"
                + string.Format(ordered, "Stand kit for hall 4", "Hall 4 stand", "<DIGITALASSET_COMPONENT TYPE='RELATION' PARENTID='TRUE'>" + sources[0] + "</DIGITALASSET_COMPONENT><DIGITALASSET_COMPONENT TYPE='RELATION' PARENTID='TRUE'>"
                + sources[1] + "</DIGITALASSET_COMPONENT>") + string.Format(ordered, "Banner", "Hall 4 banner", "") + "</BRIEF_DELIVERABLE></BRIEF>";
            Assert.Null(Engine().CreateBrief(ref brief));
            string project = "<WORKFLOWPROCESS><PROCESSNAME>Fair</PROCESSNAME></WORKFLOWPROCESS>", returned;
            // The brief's deliverables are created into this project.
            Assert.Null(Engine().CreateProject("1", "P1", false, ref project));
            string projectID = Load(project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // A snapshot of the sources' stored XML, to show afterwards that copying left them
            // untouched.
            string before = Stored("DIGITALASSET", sources[0]).OuterXml + Stored("DIGITALASSET", sources[1]).OuterXml;

            // Accepting the brief with CREATEDELIVERABLES creates a project deliverable for each
            // ordered one, without a baseline.
            Assert.Null(Engine().UpdateBriefDeliverablesAndStatus(Load(brief).SelectSingleNode("BRIEF/BRIEFID").InnerText, projectID, "Accepted", "CREATEDELIVERABLES",
                WithoutBaseline, out returned));

            // Two PROJECT_DELIVERABLE links; the test relies on brief order, with index 0 the
            // stand kit and index 1 the banner.
            XmlNodeList deliverables = Stored("WORKFLOWPROCESS", projectID).SelectNodes("PROJECT_DELIVERABLE");
            Assert.Equal(2, deliverables.Count);
            // The banner's component holds no assets, so no vault section is made for it.
            Assert.Null(Load(fixture.Read("SECTION")).SelectSingleNode("*/SECTION[PATH='MWB Vault\\" + deliverables[1].InnerText + "']"));
            // The copies are expected under this path exactly as spelled, in the same order as the
            // sources.
            XmlNodeList copies = SectionAssets(@"MWB Vault\" + deliverables[0].InnerText + @"\Compoents\9");
            Assert.Equal(2, copies.Count);
            for (int index = 0; index < 2; index++)
            {
                XmlNode source = Stored("DIGITALASSET", sources[index]), copy = Stored("DIGITALASSET", copies[index].InnerText);
                Assert.Equal(source.SelectSingleNode("NAME").InnerText, copy.SelectSingleNode("NAME").InnerText);
                Assert.NotEqual(FileOf(sources[index]), FileOf(copies[index].InnerText));
                Assert.Equal(File.ReadAllText(FileOf(sources[index])), File.ReadAllText(FileOf(copies[index].InnerText)));
                // The copy belongs to a component of the new deliverable, not to the ordered one.
                XmlNode component = copy.SelectSingleNode("DIGITALASSET_COMPONENT");
                // Exactly one component link, and it must differ from the source's component.
                Assert.Equal(1, copy.SelectNodes("DIGITALASSET_COMPONENT").Count);
                Assert.NotEqual(source.SelectSingleNode("DIGITALASSET_COMPONENT").InnerText, component.InnerText);
                Assert.Equal("Hall 4 stand", Stored("COMPONENT", component.InnerText).SelectSingleNode("NAME").InnerText);
                // The sources stay in their original section at the same positions.
                Assert.Equal(sources[index], SectionAssets(@"Brand Library\Trade fairs")[index].InnerText);
            }
            // The sources' stored XML must read exactly as before the copy.
            Assert.Equal(before, Stored("DIGITALASSET", sources[0]).OuterXml + Stored("DIGITALASSET", sources[1]).OuterXml);
        }
    }
}
