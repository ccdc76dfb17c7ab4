// Stands in for IIS: serves a site folder as an ASP.NET application on http://127.0.0.1:<port>/<virtualPath>
// (HttpListener bridged into System.Web's HttpRuntime).
// Usage: mono IisHost.exe <siteFolder> <port> [virtualPath, default /]
// It copies its own assembly into <siteFolder>/bin, where ASP.NET's AppDomain loads it from.
// Set TMPDIR to a folder of the run: ASP.NET keeps its shadow copies there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace IisHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string siteFolder = Path.GetFullPath(args[0]);
            string virtualPath = args.Length > 2 ? "/" + args[2].Trim('/') : "/";
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "disabled");
            Directory.CreateDirectory(Path.Combine(siteFolder, "bin"));
            string location = typeof(Program).Assembly.Location;
            File.Copy(location, Path.Combine(siteFolder, "bin", Path.GetFileName(location)), true);
            Listener listener = (Listener)ApplicationHost.CreateApplicationHost(typeof(Listener), virtualPath, siteFolder);
            listener.Run(int.Parse(args[1]), virtualPath);
        }
    }

    // Lives in the application's AppDomain: takes the requests from HttpListener and hands them to HttpRuntime.
    public class Listener : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        public void Run(int port, string virtualPath)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + virtualPath.TrimEnd('/') + "/");
            listener.Start();
            Console.WriteLine("Serving " + HttpRuntime.AppDomainAppPath + " on http://127.0.0.1:" + port + virtualPath);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { new WorkerRequest(context, virtualPath).Process(); });
            }
        }
    }

    public class WorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly byte[] body;
        private readonly MemoryStream output = new MemoryStream();
        private readonly ManualResetEvent ended = new ManualResetEvent(false);

        public WorkerRequest(HttpListenerContext context, string virtualPath)
            : base(Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Substring(virtualPath.TrimEnd('/').Length).TrimStart('/'),
                   context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
            MemoryStream bodyStream = new MemoryStream();
            context.Request.InputStream.CopyTo(bodyStream);
            body = bodyStream.ToArray();
        }

        public void Process()
        {
            try
            {
                HttpRuntime.ProcessRequest(this);
                ended.WaitOne();
                context.Response.ContentLength64 = output.Length;
                output.WriteTo(context.Response.OutputStream);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }

        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        public override string GetRawUrl() { return context.Request.RawUrl; }
        public override string GetRemoteAddress() { return context.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return context.Request.LocalEndPoint.Port; }
        public override string GetServerName() { return context.Request.Url.Host; }
        public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> headers = new List<string[]>();
            foreach (string name in context.Request.Headers.AllKeys)
                if (GetKnownRequestHeaderIndex(name) < 0)
                    headers.Add(new string[] { name, context.Request.Headers[name] });
            return headers.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return body; }
        public override int GetPreloadedEntityBodyLength() { return body.Length; }
        public override int GetTotalEntityBodyLength() { return body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                context.Response.ContentType = value;
            else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) && !name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)
                     && !name.Equals("Connection", StringComparison.OrdinalIgnoreCase) && !name.Equals("Keep-Alive", StringComparison.OrdinalIgnoreCase))
                context.Response.AppendHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            byte[] data = File.ReadAllBytes(filename);
            output.Write(data, (int)offset, length < 0 ? data.Length - (int)offset : (int)length);
        }
        /// <summary>
        /// Flushes send nothing here: all the page's output stays in the memory stream until
        /// EndOfRequest and goes out at once with a Content-Length, unlike IIS, which sends flushed
        /// output on to the client as it comes.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { ended.Set(); }
    }
}
