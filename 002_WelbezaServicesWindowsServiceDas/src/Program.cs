/*
 * Reads one channel request XML file named on the command line, runs a calendar channel for it and
 * prints what the channel produced. RunChannel builds the standard parameters, a tenant cache and
 * the channel context from the request's attributes, sets every channel field and decrypts
 * AdditionalInfo when needed. Only then does it queue Execute on a thread-pool thread and wait.
 * Main walks the context's OutputData to produce console lines and an exit code.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;

namespace Welbeza.Services.WindowsService.DashboardGenerator
{
    /// <summary>
    /// The dashboard generator service's start: takes one channel request, sets the calendar channel
    /// going on a worker thread, waits for it and prints the channel's outputs.
    /// A request: &lt;ChannelRequest SessionID UserID TenantName Language DashboardID PageID ChannelID
    /// ChannelType UniqueID ChannelCanPersonalize&gt;&lt;CONFIGURATION&gt;…&lt;/CONFIGURATION&gt;
    /// &lt;AdditionalInfo&gt;…&lt;/AdditionalInfo&gt;&lt;/ChannelRequest&gt;; the AdditionalInfo may
    /// also come encrypted, as the browser sends it back.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            XmlDocument Request;
            ChannelContextData Context;

            // Exactly one argument, the request file path, is accepted; anything else prints the
            // usage line and exits with 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: Welbeza.Services.WindowsService.DashboardGenerator.exe <channel request XML file>");
                return 2;
            }
            Request = new XmlDocument();
            // A missing file or malformed XML throws here, and nothing in Main catches it.
            Request.Load(args[0]);

            Context = RunChannel(Request.DocumentElement);

            foreach (KeyValuePair<string, object> Output in Context.OutputData)
            {
                // XmlNode outputs print as their OuterXml; other values go through
                // Convert.ToString, which turns a null, such as an unset ChannelMessage, into an
                // empty string.
                Console.WriteLine(Output.Key + ": " + (Output.Value is XmlNode ? ((XmlNode)Output.Value).OuterXml : Convert.ToString(Output.Value)));
            }
            // The exit code is 1 only when the channel recorded an error, because Execute writes
            // the Error key only in that case; otherwise it is 0.
            return Context.OutputData.ContainsKey("Error") ? 1 : 0;
        }

        /// <summary>
        /// Runs the request's channel on a thread-pool thread and returns its context once the channel
        /// has finished.
        /// </summary>
        public static ChannelContextData RunChannel(XmlElement Request)
        {
            InputParameters Input = new InputParameters();
            CacheManager Cache;
            ChannelContextData Context;
            CalendarChannel Channel = new CalendarChannel();
            XmlNode AdditionalInfo;
            XmlDocument AdditionalInfoDoc;

            // XmlElement.GetAttribute returns an empty string for an absent attribute, so a
            // missing value reaches the parameters as empty, not null.
            Input.Standardparameters = new StandardParameters(Request.GetAttribute("SessionID"), Request.GetAttribute("UserID"), Request.GetAttribute("TenantName"), Request.GetAttribute("Language"));
            Cache = new CacheManager(Input.Standardparameters.TenantName);
            Context = new ChannelContextData(Input, 8, ref Cache);

            Channel.MyContextData = Context;
            Channel.ConfigurationNode = Request;
            Channel.DashboardID = Request.GetAttribute("DashboardID");
            Channel.PageID = Request.GetAttribute("PageID");
            Channel.ChannelID = Request.GetAttribute("ChannelID");
            Channel.ChannelType = Request.GetAttribute("ChannelType");
            Channel.UniqueID = Request.GetAttribute("UniqueID");
            // Upper-casing first makes the test case-insensitive: "true" and "True" both give
            // true, while a missing attribute gives false.
            Channel.ChannelCanPersonalize = Request.GetAttribute("ChannelCanPersonalize").ToUpper() == "TRUE";

            AdditionalInfo = Request.SelectSingleNode("AdditionalInfo");
            // AdditionalInfo with no child element but non-blank text is treated as encrypted, and
            // its decrypted text must itself be well-formed XML or LoadXml throws.
            if (AdditionalInfo != null && AdditionalInfo.SelectSingleNode("*") == null && AdditionalInfo.InnerText.Trim().Length > 0)
            {
                AdditionalInfoDoc = new XmlDocument();
                AdditionalInfoDoc.LoadXml(Welbeza.ALCommon.Decrypt(AdditionalInfo.InnerText.Trim()));
                AdditionalInfo = AdditionalInfoDoc.DocumentElement;
            }
            Channel.AdditionalInfoNode = AdditionalInfo;
            // Only the exact, case-sensitive text XMLDATA switches to XML rendition; anything else
            // leaves the channel on its HTML default.
            if (AdditionalInfo != null && AdditionalInfo.SelectSingleNode("Rendition") != null && AdditionalInfo.SelectSingleNode("Rendition").InnerText == "XMLDATA")
                Channel.ChannelRendition = ChannelBase.ChannelRenditionMode.XML;

            ThreadPool.QueueUserWorkItem(Channel.Execute);
            // Execute fills OutputData and then sets the context's WaitForMe in a finally block,
            // even when generation fails.
            Context.Wait();
            return Context;
        }
    }
}
