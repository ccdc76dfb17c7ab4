using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Xml;
using Welbeza;
using Welbeza.Solutions;
using Welbeza.Tests.Shared;
using Xunit;

namespace Framework.Tests
{
    // An installation folder of its own holding a copy of the shipped tenant T1 (install/T1, copied beside the tests); the
    // emulated registry points at it.
    public class InstallationFixture : TestInstallation
    {
        public InstallationFixture() : base("framework-tests")
        {
            CopyInstall("T1");
        }
    }

    public class FrameworkTests : IClassFixture<InstallationFixture>
    {
        private readonly InstallationFixture fixture;

        public FrameworkTests(InstallationFixture fixture)
        {
            this.fixture = fixture;
        }

        // Dates arrive as day, month, year and leave in the tenant's DATEFIELDFORMAT; the '/' of a tenant
        // pattern stays a '/' whatever the culture's date separator is.
        [Fact]
        public void DatesAndNumbersFollowTheTenantFormats()
        {
            string cultureName = null;
            string formatPath = ALCommon.GetFormatDetails("T1", ref cultureName);
            Assert.Equal("en-US", cultureName);
            Assert.True(File.Exists(formatPath));

            Assert.Equal("05/03/2024", ALCommon.FormatDateField(formatPath, "05", "03", "2024", new CultureInfo("de-DE")));
            Assert.Equal("2024/03/05", ALCommon.FormatDateTimeField(formatPath, "5", "3", "2024", "", "", "", new CultureInfo("de-DE"), "yyyy/MM/dd"));
            Assert.Equal("05/03/2024 14:07:09", ALCommon.FormatDateTimeField(formatPath, "5", "3", "2024", "14", "7", "9", new CultureInfo(cultureName), null));
            Assert.Equal("1,234.50", ALCommon.FormatFloatField(formatPath, "1234.5", null));
            Assert.Equal("-1,234,567.00", ALCommon.FormatCurrencyField(formatPath, "-1234567", new CultureInfo(cultureName)));

            Localization tenantFormats = new Localization("T1");
            string number = "1234567.125";
            tenantFormats.ConvertStdNumberToDisplayFormat(ref number);
            Assert.Equal("1,234,567.125", number);
            tenantFormats.ConvertDisplayNumberToStdFormat(ref number);
            Assert.Equal("1234567.125", number);
        }

        // A value with both quote kinds can only be matched through concat().
        [Fact]
        public void XpathLiteralsMatchValuesWithAnyQuotes()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<USERS><USER>plain</USER><USER>O'Neil</USER><USER>say \"hi\"</USER><USER>it's \"x\"</USER></USERS>");
            foreach (XmlNode user in document.DocumentElement.ChildNodes)
            {
                XmlNode found = document.SelectSingleNode("USERS/USER[.=" + ALXmlUtil.GetXpathValueString(user.InnerText) + "]");
                Assert.Same(user, found);
            }
            Assert.Equal("concat('it',\"'\",'s \"x\"')", ALXmlUtil.GetXpathValueString("it's \"x\""));
        }

        // Values put into XML are escaped and come back unchanged; an escaped entity text survives too.
        [Fact]
        public void SpecialCharactersRoundTrip()
        {
            string original = "a & <b> \"c\" 'd' &amp;";
            string escaped = ALSpecialCharHandling.TrimAndReplaceSpecialChars("  " + original + " ");
            XmlDocument document = new XmlDocument();
            document.LoadXml("<V A=\"" + escaped + "\">" + escaped + "</V>");
            Assert.Equal(original, document.DocumentElement.InnerText);
            Assert.Equal(original, document.DocumentElement.GetAttribute("A"));
            Assert.Equal(original, ALSpecialCharHandling.DecodeSpecialCharacters(escaped));
        }

        // What a page gets encrypted (also in the URL-safe form) decrypts to the same text.
        [Fact]
        public void EncryptedParametersDecryptToTheOriginal()
        {
            string parameters = "<AdditionalInfo><Params><STARTDATE>2024/03/01</STARTDATE></Params></AdditionalInfo>?a=1&b=ü";
            string encrypted = ALCommon.Encrypt(parameters);
            Assert.NotEqual(parameters, encrypted);
            Assert.Equal(parameters, ALCommon.Decrypt(encrypted));

            string urlSafe = new ALCommon().EncryptURL(parameters);
            Assert.Equal(Uri.EscapeDataString(urlSafe), urlSafe);
            Assert.Equal(parameters, new ALSolutionCommon().DecryptURL(urlSafe));
        }

        // Tenant settings are found from the root or below it; resource texts fill their $tokens$ and a
        // missing key falls back to the given default, or to the key.
        [Fact]
        public void TenantSettingsAndResourceStrings()
        {
            string startOfWeek = null;
            Assert.Null(new ALCommon().GetTenantSetting("T1", "STARTDAYOFWEEK", ref startOfWeek));
            Assert.Equal("Monday", startOfWeek);
            XmlNode separator = null;
            ALCommon.GetTenantSettingNode("T1", "CONFIGURATION/SEPARATOR/MULTISELECTSEPARATOR", ref separator);
            Assert.Equal("$AL$", separator.SelectSingleNode("SEPARATORVALUE").InnerText);
            string missing = null;
            Assert.NotNull(new ALCommon().GetTenantSetting("T1", "NOSUCHSETTING", ref missing));
            Assert.Null(missing);

            StringDictionary tokens = new StringDictionary();
            tokens.Add("ObjectName", "Brief 7");
            Assert.Equal("Copy of Brief 7", Localization.GetStringByPath("ALResource", "T1", "en-US", "CopyOf_Object", tokens));
            Assert.Equal("Feb", Localization.GetString("ALResource", "T1", "NoSuchKey_Shared", "Feb"));
            Assert.Equal("NoSuchKey_Shared", Localization.GetStringByPath("ALResource", "T1", "en-US", "NoSuchKey_Shared"));
        }
    }
}
