using System.IO;
using System.Xml;
using Welbeza.Solutions.Facade.DAMFacade;
using Xunit;

namespace DAMFacade.Tests
{
    // Nested facet types in the catalog job, search within results and the Browse search beside the cart.
    public partial class DamFacadeTests
    {
        [Fact]
        public void CatalogJobBringsTheFacetsOfTheAssetsFacets()
        {
            // The TYPE store is replaced after seeding so that DIGITALASSET reaches PHOTO, and
            // PHOTO reaches EXIF, through relationship types whose CONTAINSOBJECTTYPE is FACET;
            // the job has to follow both hops to put MAKE into AssetInfo.
            SeedCatalogedAsset(false);
            // An administrator's EXIF facet type under PHOTO, and the photo's EXIF record.
            fixture.WriteStore("TYPE", "<TYPECOLLECTION><TYPE><TYPEID>1</TYPEID><TYPENAME>DIGITALASSET</TYPENAME><OBJECTTYPE>ENTITY</OBJECTTYPE><PRIMARYKEY>DIGITALASSETID</PRIMARYKEY>"
                + "<RELATIONSHIPTYPECOLLECTION><RELATIONSHIPTYPE><RELATIONSHIPNAME>DIGITALASSET_PHOTO</RELATIONSHIPNAME><CONTAINSTYPENAME>PHOTO</CONTAINSTYPENAME>"
                + "<CONTAINSOBJECTTYPE>FACET</CONTAINSOBJECTTYPE></RELATIONSHIPTYPE></RELATIONSHIPTYPECOLLECTION></TYPE>"
                + "<TYPE><TYPEID>3</TYPEID><TYPENAME>PHOTO</TYPENAME><OBJECTTYPE>FACET</OBJECTTYPE><PRIMARYKEY>PHOTOID</PRIMARYKEY>"
                + "<RELATIONSHIPTYPECOLLECTION><RELATIONSHIPTYPE><RELATIONSHIPNAME>PHOTO_EXIF</RELATIONSHIPNAME><CONTAINSTYPENAME>EXIF</CONTAINSTYPENAME>"
                + "<CONTAINSOBJECTTYPE>FACET</CONTAINSOBJECTTYPE></RELATIONSHIPTYPE></RELATIONSHIPTYPECOLLECTION></TYPE>"
                + "<TYPE><TYPEID>4</TYPEID><TYPENAME>EXIF</TYPENAME><OBJECTTYPE>FACET</OBJECTTYPE><PRIMARYKEY>EXIFID</PRIMARYKEY></TYPE></TYPECOLLECTION>");
            // PHOTO 4 links to EXIF 6 through its PHOTO_EXIF relation value, which must match
            // EXIFID in the EXIF store written next.
            fixture.WriteStore("PHOTO", "<PHOTOCOLLECTION><PHOTO><PHOTOID>4</PHOTOID><WIDTH>10</WIDTH>"
                + "<PHOTO_EXIF TYPE=\"RELATION\" OBJECT=\"EXIF\">6</PHOTO_EXIF></PHOTO></PHOTOCOLLECTION>");
            fixture.WriteStore("EXIF", "<EXIFCOLLECTION><EXIF><EXIFID>6</EXIFID><MAKE>Canon</MAKE></EXIF></EXIFCOLLECTION>");

            // Asset 9 in section 3, in the same argument order, asset then section, as the other
            // catalog test.
            string job = CatalogAndWaitForJob("9", "3", null);

            Assert.NotNull(job);
            XmlNode photo = Load(File.ReadAllText(Path.Combine(job, "AssetInfo"))).SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET/DIGITALASSET_PHOTO/PHOTO");
            Assert.Equal("10", photo.SelectSingleNode("WIDTH").InnerText);
            // The ?. turns a missing nested EXIF into a plain mismatch with null rather than a
            // NullReferenceException, so the failure reads as a missing facet.
            Assert.Equal("Canon", photo.SelectSingleNode("PHOTO_EXIF/EXIF/MAKE")?.InnerText);
        }

        [Fact]
        public void SearchWithinTheLastResultFindsItsAssets()
        {
            // Assets 1 and 2 are saved as the session's last result; the search built from this
            // file is expected to return exactly those two.
            fixture.Write(@"Temp\100\LastSearchResult.xml", "<SEARCHOUTPUTXML><DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>1</DIGITALASSETID></DIGITALASSET>"
                + "<DIGITALASSET><DIGITALASSETID>2</DIGITALASSETID></DIGITALASSET></DIGITALASSETCOLLECTION></SEARCHOUTPUTXML>");
            AdvancedSearch search = new AdvancedSearch(S, U, T, L, "DAM", "AdvSearch");
            string request = null, output = null;

            // Null means success. request is filled through ref with the search input built from
            // the configuration and the saved result, and is then sent unchanged to DoSearch.
            Assert.Null(search.GetAdvancedSearchInputXMLforLastSearchResult(fixture.FullPath(@"T1\DAM\Configuration\XML\SearchConfiguration.xml"),
                fixture.FullPath(@"Temp\100\LastSearchResult.xml"), ref request));
            Welbeza.WebServices.ALSearchWS.Search service = new Welbeza.WebServices.ALSearchWS.Search();
            // The address comes from the facade's own lookup of ALSearchWS, the same lookup
            // BrowseNames uses.
            service.Url = search.GetWebServiceURL("ALSearchWS");
            string error = service.DoSearch(request, ref output);

            Assert.True(string.IsNullOrEmpty(error), error);
            XmlNodeList names = Load(output).SelectNodes("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET/NAME");
            Assert.Equal(2, names.Count);
            // By the cart test, banner.png is asset 2 and logo.png asset 1, so the expected order
            // does not follow the order of the IDs in the saved result.
            Assert.Equal("banner.png", names[0].InnerText);
            Assert.Equal("logo.png", names[1].InnerText);
        }

        [Fact]
        public void BrowseSearchLeavesOutTheAssetsInTheCart()
        {
            DAM_SectionFacad sections = new DAM_SectionFacad(S, U, T, L);
            string library = CreateSection(sections, "Library", null);
            // Cart 5, owned by user 1 as in the SESSIONINFO of BrowseNames, holds assets 1 and 2
            // before the move.
            fixture.WriteStore("CART", "<CARTCOLLECTION><CART><CARTID>5</CARTID><OWNERID>1</OWNERID>"
                + "<CART_DIGITALASSET TYPE=\"RELATION\" OBJECT=\"DIGITALASSET\">1</CART_DIGITALASSET>"
                + "<CART_DIGITALASSET TYPE=\"RELATION\" OBJECT=\"DIGITALASSET\">2</CART_DIGITALASSET></CART></CARTCOLLECTION>");
            // The user moves banner.png from the cart into Library and pastes logo.png there too, which stays in the cart.
            string banner = "<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>2</DIGITALASSETID></DIGITALASSET></DIGITALASSETCOLLECTION>";
            bool partial = false;
            int left;
            // Empty text means success for these two calls, unlike the null of the search calls;
            // partial and left are filled but not checked.
            Assert.Equal("", sections.MoveFromCart(library, ref banner, false, ref partial, out left));
            Assert.Equal("", sections.PasteFromCart(library));
            XmlDocument config = new XmlDocument();
            config.Load(fixture.FullPath(@"T1\DAM\Configuration\XML\DAM_AssetListWidget\NSearchConfiguration.xml"));
            // Set before the search XML is prepared; both expected arrays below assume NAME
            // ascending, which puts banner.png ahead of logo.png.
            sections.SortArguments.SortOrder = "ASC";
            sections.SortArguments.SortColumn = "NAME";
            string browse = config.SelectSingleNode("NSearchConfiguration/Configuration[@Name='Get_Section_Assets']/SEARCH").OuterXml;
            sections.PrepareNSearchXML("SECTIONID", library, true, ref browse);
            // Strings are immutable, so when SetCartIDAttribute replaces marked through ref,
            // browse still holds the search without the cart.
            string marked = browse;
            sections.CartID = "5";
            sections.SetCartIDAttribute(ref marked);

            // Without the cart the section shows both assets. With cart 5 marked, logo.png, still
            // in the cart after the paste, is left out, while banner.png, moved out of the cart,
            // stays.
            Assert.Equal(new[] { "banner.png", "logo.png" }, BrowseNames(sections, browse));
            Assert.Equal(new[] { "banner.png" }, BrowseNames(sections, marked));
        }

        private static string[] BrowseNames(DAM_SectionFacad sections, string search)
        {
            Welbeza.WebServices.ALSearchWS.Search service = new Welbeza.WebServices.ALSearchWS.Search();
            service.Url = sections.GetWebServiceURL("ALSearchWS");
            string output = null;
            // The SEARCH elements go inside SEARCHCOLLECTION next to a SESSIONINFO for tenant T1,
            // user 1 and session 100. Any non-empty return is error text and fails the test, with
            // that text as the message.
            string error = service.GetHierarchialDataEx("<INPUTXML><SESSIONINFO TenantName='T1' Language='en-US' UserID='1' SessionID='100'/><SEARCHCOLLECTION>"
                + search + "</SEARCHCOLLECTION></INPUTXML>", ref output);
            Assert.True(string.IsNullOrEmpty(error), error);
            // Names are kept in the order the service returns them, so callers compare them
            // against an ordered array.
            XmlNodeList names = Load(output).SelectNodes("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET/NAME");
            string[] result = new string[names.Count];
            for (int i = 0; i < names.Count; i++)
                result[i] = names[i].InnerText;
            return result;
        }
    }
}
