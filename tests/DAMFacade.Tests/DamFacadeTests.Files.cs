/*
 * Builds a digital asset through the DAM engine from an uploaded file, then checks that the DAM
 * facade can get the file back and catalog it. UploadAsset writes the bytes into the tenant's
 * upload folder and points the Original rendition's FILE PATH at that file. It also ties the asset
 * to a section. Both tests start from it, and the catalog test then passes the asset and section
 * to the catalog job and reads the job folder.
 */
using System.IO;
using System.Xml;
using Welbeza.Solutions.Facade.DAMFacade;
using Xunit;

namespace DAMFacade.Tests
{
    /// <summary>
    /// Assets made the way the workbench makes them (the DAM engine's CreateDigitalAsset of an upload), read back and
    /// cataloged by the DAM facade with the shipped types.
    /// </summary>
    public partial class DamFacadeTests
    {
        // Asset car.jpg, uploaded with the given bytes, in section Cars; gives the asset's DIGITALASSETID.
        private string UploadAsset(string SectionID, string Bytes)
        {
            // Written first so the file named in PATH below exists when CreateDigitalAsset runs;
            // the tests later expect these same bytes back.
            fixture.Write(@"T1\Upload\car.jpg", Bytes);
            string asset = "<DIGITALASSET><NAME>car.jpg</NAME><DESCRIPTION>Red car</DESCRIPTION><DIGITALASSET_CONTENTREVISION TYPE='RELATION'><CONTENTREVISION><VERSIONNUMBER>1</VERSIONNUMBER>"
                + "<CONTENTREVISION_RENDITION TYPE='RELATION'><ASSETRENDITION><NAME>car.jpg</NAME><RENDITIONTYPE>Original</RENDITIONTYPE><FILEFORMAT>JPG</FILEFORMAT><FILENAME>car.jpg</FILENAME><FILESYSTEM><FILE>"
                + "<FIELDNAME>ACTUALFILE</FIELDNAME><NAME>car.jpg</NAME><DISPLAYNAME>car.jpg</DISPLAYNAME><PATH>" + fixture.FullPath(@"T1\Upload\car.jpg") + "</PATH></FILE></FILESYSTEM>"
                + "</ASSETRENDITION></CONTENTREVISION_RENDITION></CONTENTREVISION></DIGITALASSET_CONTENTREVISION><SECTION_DIGITALASSET TYPE='RELATION' PARENTID='TRUE'>" + SectionID + "</SECTION_DIGITALASSET></DIGITALASSET>";
            // A null return means the engine accepted the asset. CreateDigitalAsset also rewrites
            // asset through ref, and the DIGITALASSETID read next comes from that rewritten XML;
            // the XML built above has none.
            Assert.Null(new Welbeza.Services.Engines.DAMEngine.DigitalAsset(1, L, T).CreateDigitalAsset(false, ref asset));
            return Load(asset).SelectSingleNode("DIGITALASSET/DIGITALASSETID").InnerText;
        }

        [Fact]
        public void FileOfAnUploadedAssetIsGotBackByItsObjectID()
        {
            UploadAsset(CreateSection(new DAM_SectionFacad(S, U, T, L), "Cars", null), "car bytes");
            // The stored rendition is read rather than the XML sent in, so that FILE carries the
            // OBJECTID the store gave it; the second call sets that OBJECTID to 404 and expects an
            // empty path.
            XmlNode fileSystem = fixture.ReadStore("ASSETRENDITION").SelectSingleNode("//ASSETRENDITION[RENDITIONTYPE='Original']/FILESYSTEM");
            DAM_CheckIn checkIn = new DAM_CheckIn(S, U, T, L);

            // A clone is passed, so whatever the call does to its argument leaves fileSystem as
            // the store gave it for the 404 case below.
            string file = checkIn.GetFileAsynch(fileSystem.CloneNode(true), "Original", "car.jpg");

            Assert.Equal("car bytes", File.ReadAllText(file));
            fileSystem.SelectSingleNode("FILE/OBJECTID").InnerText = "404";
            Assert.Equal("", checkIn.GetFileAsynch(fileSystem, "Original", "car.jpg"));
        }

        [Fact]
        public void CatalogJobOfAnUploadedAssetWithTheShippedTypesReachesTheMountPoint()
        {
            string section = CreateSection(new DAM_SectionFacad(S, U, T, L), "Cars", null);
            string asset = UploadAsset(section, "car bytes");

            // The result is used as the job's folder: the original is looked for under Originals,
            // and the asset XML in AssetInfo, nested as ASSETINFO/SECTION/DIGITALASSET.
            string job = CatalogAndWaitForJob(asset, section, null);

            Assert.NotNull(job);
            Assert.Equal("car bytes", File.ReadAllText(Path.Combine(job, "Originals", "car.jpg")));
            Assert.Equal("Red car", Load(File.ReadAllText(Path.Combine(job, "AssetInfo"))).SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET/DESCRIPTION").InnerText);
        }
    }
}
