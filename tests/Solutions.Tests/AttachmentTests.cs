using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Solutions;
using Xunit;

namespace Solutions.Tests
{
    /// <summary>
    /// Joining the "Solutions" collection shares one SolutionsFixture (installation copy, registry,
    /// both hosts) across these tests, and xUnit runs a collection's tests one after another.
    /// </summary>
    [Collection("Solutions")]
    public class AttachmentTests
    {
        private readonly SolutionsFixture fixture;

        /// <summary>
        /// xUnit builds a new instance per test, so these statics are set again before every test,
        /// whatever an earlier test changed.
        /// </summary>
        public AttachmentTests(SolutionsFixture fixture)
        {
            this.fixture = fixture;
            Attachment.TenantName = "T1";
            Attachment.SessionID = "11";
            Attachment.UserID = "1";
            Attachment.Language = "en";
            Attachment.BinderFieldName = "F1";
            Attachment.DigitalAssetRelationShip = "TASK_DIGITALASSET";
        }

        private static XmlDocument Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        private static string[] Texts(XmlDocument document, string xpath)
        {
            // Texts are returned in document order, and an array with no items where nothing
            // matches, so Assert.Equal on arrays checks both order and count.
            return document.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        private static XPathNavigator Navigator(string xml, string xpath)
        {
            // Passing "/" yields the root, so callers see FILESYSTEM as a child; a path that
            // matches nothing gives null.
            return new XPathDocument(new StringReader(xml)).CreateNavigator().SelectSingleNode(xpath);
        }

        [Fact]
        public void UploadXmlJoinsTheFilesWithTheTenantUploadConfiguration()
        {
            string data = "<DATA><FILESYSTEM><BINDER><FIELDNAME>F1</FIELDNAME><FILE><NAME>a.doc</NAME></FILE><FILE><NAME>b.doc</NAME></FILE></BINDER></FILESYSTEM></DATA>";

            // "Attachments" names an upload instance in tenant T1's copied configuration, which
            // supplies the labels, error messages and target folder checked below.
            XmlDocument upload = Load(Attachment.PrepareUploadXML("T1", "Common", "", data, "Attachments", "11", "F1"));

            Assert.Equal("2", upload.SelectSingleNode("UploadComponent/@FILECOUNT").Value);
            Assert.Equal(new[] { "a.doc", "b.doc" }, Texts(upload, "UploadComponent/ValueList/FILESYSTEM/BINDER/FILE/NAME"));
            // ORDER is numbered from 1 in file order: a.doc gets 1, b.doc gets 2.
            Assert.Equal(new[] { "1", "2" }, Texts(upload, "UploadComponent/ValueList/FILESYSTEM/BINDER/FILE/ORDER"));
            // One TargetPath per file, each under the fixture's installation folder, and the
            // folder itself is created.
            Assert.Equal(new[] { fixture.InstallDir + @"T1\Upload\Attachments", fixture.InstallDir + @"T1\Upload\Attachments" }, Texts(upload, "UploadComponent/TargetPathList/TargetPath"));
            Assert.True(Directory.Exists(fixture.FullPath(@"T1\Upload\Attachments")));
            Assert.Equal(new[] { "Brief", "Artwork" }, Texts(upload, "UploadComponent/FileLabelList/FileLabel"));
            Assert.Equal("Select the artwork to upload.", upload.SelectSingleNode("UploadComponent/ErrorMessageList/ErrorMessage[@Order='2']").InnerText);
            Assert.Contains("<ACTION Name=\"Upload\" DisplayTextID=\"Upload_Label\" />", Attachment.GetActionBarXML("T1", "Common", "", "Attachments"));

            // An unknown instance with null data yields only an empty ValueList.
            Assert.Equal("<UploadComponent><ValueList /></UploadComponent>", Attachment.PrepareUploadXML("T1", "Common", "", null, "NoSuchInstance", "11", "F1"));
        }

        [Fact]
        public void SavedFilesKeepOnlyTheChangesAndDigitalAssetsBecomeRelations()
        {
            // Four files: one added (with ORDER and HTTPPATH), one unchanged, one new digital
            // asset 77 and one digital asset 78 to disassociate.
            string source = "<DATA><FILESYSTEM><BINDER><FIELDNAME>F1</FIELDNAME>" +
                            "<FILE Operation='Add'><NAME>a.doc</NAME><ORDER>1</ORDER><HTTPPATH>h</HTTPPATH></FILE><FILE><NAME>old.doc</NAME></FILE>" +
                            "<FILE Type='DigitalAsset' IsNew='True'><DIGITALASSETID>77</DIGITALASSETID></FILE>" +
                            "<FILE Type='DigitalAsset' Disassociate='True'><DIGITALASSETID>78</DIGITALASSETID></FILE></BINDER></FILESYSTEM></DATA>";

            string saved = Attachment.GetUploadedFiles(source, "F1", "Update");
            // The result is FILESYSTEM followed by relation elements, with no single root, so only
            // the FILESYSTEM part is cut out to be parsed.
            XmlDocument fileSystem = Load(saved.Substring(0, saved.IndexOf("</FILESYSTEM>") + "</FILESYSTEM>".Length));

            Assert.Equal("Update", fileSystem.SelectSingleNode("FILESYSTEM/BINDER/@Operation").Value);
            // Only the Add file remains; ORDER and HTTPPATH are dropped and FIELDNAME is added
            // after NAME.
            Assert.Equal("<FILE Operation=\"Add\"><NAME>a.doc</NAME><FIELDNAME>F1</FIELDNAME></FILE>", fileSystem.SelectSingleNode("FILESYSTEM/BINDER/FILE").OuterXml);
            Assert.Single(fileSystem.SelectNodes("//FILE"));
            // Digital assets leave the FILESYSTEM and become relation elements named by
            // DigitalAssetRelationShip; 78 carries DISASSOCIATE.
            Assert.EndsWith("</FILESYSTEM><TASK_DIGITALASSET TYPE='RELATION'>77</TASK_DIGITALASSET><TASK_DIGITALASSET DISASSOCIATE='TRUE' TYPE='RELATION'>78</TASK_DIGITALASSET>", saved);

            XmlDocument node = Load(Attachment.GetFilesystemNode(source, "F1"));
            // Unlike the saved output, all four files stay and only ORDER and HTTPPATH go.
            Assert.Equal(4, node.SelectNodes("FILESYSTEM/BINDER/FILE").Count);
            Assert.Empty(node.SelectNodes("//ORDER | //HTTPPATH"));
            // With no FILESYSTEM there is nothing to save, so null comes back.
            Assert.Null(Attachment.GetUploadedFiles("<DATA/>", "F1", "Update"));
        }

        [Fact]
        public void FilesystemNodeKeepsOnlyTheBinderOrFilesOfTheField()
        {
            // Files grouped by BINDER, with the field name on the binder.
            string binders = "<DATA><FILESYSTEM><BINDER><FIELDNAME>F1</FIELDNAME><FILE><NAME>a.doc</NAME></FILE></BINDER>" +
                             "<BINDER><FIELDNAME>F2</FIELDNAME><FILE><NAME>b.doc</NAME></FILE></BINDER></FILESYSTEM></DATA>";
            // Flat files, each with its own FIELDNAME.
            string files = "<DATA><FILESYSTEM><FILE><NAME>a.doc</NAME><FIELDNAME>F1</FIELDNAME><ORDER>1</ORDER></FILE>" +
                           "<FILE><NAME>b.doc</NAME><FIELDNAME>F2</FIELDNAME></FILE></FILESYSTEM></DATA>";

            Assert.Equal(new[] { "a.doc" }, Texts(Load(Attachment.GetFilesystemNode(binders, "F1")), "//FILE/NAME"));
            // The F2 file and ORDER are dropped, and no BINDER is added around the flat file.
            Assert.Equal("<FILESYSTEM><FILE><NAME>a.doc</NAME><FIELDNAME>F1</FIELDNAME></FILE></FILESYSTEM>", Attachment.GetFilesystemNode(files, "F1"));
        }

        [Fact]
        public void ReferencedAssetsAndUsersAreLookedUpThroughTheSearchService()
        {
            XPathNavigator fileSystem = Navigator("<FILESYSTEM><BINDER><FIELDNAME>F1</FIELDNAME><FILE><NAME>zeta.txt</NAME><DISPLAYNAME>zeta.txt</DISPLAYNAME></FILE></BINDER></FILESYSTEM>", "/");
            // Assets 1 and 2 exist in the fixture's store with JPG and PDF renditions; asset 3 is
            // never referenced.
            XPathNavigator references = Navigator("<REFERENCES><DIGITALASSET><DIGITALASSETID>1</DIGITALASSETID></DIGITALASSET><DIGITALASSET><DIGITALASSETID>2</DIGITALASSETID></DIGITALASSET></REFERENCES>", "REFERENCES");
            string binder = null;

            // The referenced IDs come back as a parenthesised list, in reference order.
            Assert.Equal("(1,2)", Attachment.PrepareInputXMLWithAssetReferences(fileSystem, references, ref binder));

            XmlDocument binderDocument = Load(binder);
            // Expected: Catalogue (asset 2), then Logo (asset 1), then the file; this follows the
            // names in ascending order, not the reference order.
            Assert.Equal(new[] { "Catalogue", "Logo", "zeta.txt" }, Texts(binderDocument, "FILESYSTEM/BINDER/FILE/NAME"));
            Assert.Equal(new[] { "DigitalAsset", "DigitalAsset", "File" }, Texts(binderDocument, "FILESYSTEM/BINDER/FILE/@Type"));
            // The union returns thumbnails in document order: PDF for Catalogue, JPG for Logo,
            // then the icon for the .txt file.
            Assert.Equal(new[] { "/T1/App_Themes/Default/Images/small_AcroExch.gif", "/T1/App_Themes/Default/Images/small_PShopJPG.gif", "/T1/App_Themes/Default/Images/small_NotePad.gif" },
                Texts(binderDocument, "FILESYSTEM/BINDER/FILE/DIGITALASSET_CURRENTTHUMBNAILRENDITION/THUMBNAILFILE | FILESYSTEM/BINDER/FILE/THUMBNAILFILE"));
            // User 1 in the store is Ann, B, Smith, joined by single spaces.
            Assert.Equal("Ann B Smith", Attachment.GetUserName("1"));
        }

        [Fact]
        public void WithoutReferencedAssetsTheBinderKeepsItsFilesAndThumbnailsFollowTheFormat()
        {
            XPathNavigator fileSystem = Navigator("<FILESYSTEM><BINDER><FIELDNAME>F1</FIELDNAME><FILE><NAME>b</NAME><DISPLAYNAME>b.DOCX</DISPLAYNAME></FILE></BINDER></FILESYSTEM>", "/");
            string binder = null;

            // No references gives null, but the binder is still written out.
            Assert.Null(Attachment.PrepareInputXMLWithAssetReferences(fileSystem, Navigator("<REFERENCES/>", "REFERENCES"), ref binder));
            // The format comes from the DISPLAYNAME extension, here DOCX.
            Assert.Equal(new[] { "/T1/App_Themes/Default/Images/small_Icon_DOCX.gif" }, Texts(Load(binder), "FILESYSTEM/BINDER/FILE/THUMBNAILFILE"));
            Assert.Equal("/T1/App_Themes/Default/Images/attachment.gif", Attachment.GetDefaultThumbnailAccordingToFileFormat("xyz"));
            Assert.Equal("/T1/App_Themes/Default/Images/small_Default_AssetThumbnail.gif", Attachment.GetDefaultThumbnailAccordingToFileFormat(""));
        }

        [Fact]
        public void AnotherRequestSettingItsTenantLeavesThisRequestsTenant()
        {
            // The other thread must end (Join) before the check, so its write of T2 has happened
            // when T1 is still expected here.
            Thread otherRequest = new Thread(() => Attachment.TenantName = "T2");
            otherRequest.Start();
            otherRequest.Join();

            Assert.Equal("/T1/App_Themes/Default/Images/attachment.gif", Attachment.GetDefaultThumbnailAccordingToFileFormat("xyz"));
        }
    }
}
