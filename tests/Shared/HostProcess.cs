/*
 * Runs a copy of a site folder in a separate host process so tests can make real HTTP requests to
 * it. The constructor copies the site into a fresh temporary run folder, adds the listed
 * assemblies to its bin folder, picks a loopback port and starts IisHost.exe under mono. It then
 * blocks until the host's standard output reports that it is serving, after which BaseUrl
 * addresses the virtual path on that port. Send is a static helper for any HttpWebRequest sent to
 * BaseUrl. Dispose kills the process and deletes the run folder, so each instance owns its folder
 * and port for its lifetime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Welbeza.Tests.Shared
{
    /// <summary>
    /// Starts the IIS stand-in (stubs/IisHost, IisHost.exe beside the test assembly through a ProjectReference) as a
    /// child process that serves a copy of a site folder on a free port of 127.0.0.1, and stops it on Dispose.
    /// The given assemblies (file names beside the test assembly, or full paths) are copied into the copy's bin/.
    /// </summary>
    public sealed class HostProcess : IDisposable
    {
        /// <summary>
        /// The child host: its standard output is read only during startup, and its standard error
        /// is copied to the test console for as long as it runs.
        /// </summary>
        private readonly Process process;

        /// <summary>
        /// RunFolder holds the site copy and the tmp folder that the host uses as TMPDIR, so
        /// deleting it removes everything the host wrote there.
        /// </summary>
        public string RunFolder { get; }
        public string SiteFolder { get; }
        public int Port { get; }
        public string BaseUrl { get; }

        public HostProcess(string siteFolder, string virtualPath, IDictionary<string, string> environment, params string[] binAssemblies)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The "N" format gives 32 hex digits without hyphens, so every instance gets its own
            // run folder even when several run at once.
            RunFolder = Path.Combine(Path.GetTempPath(), "iishost-" + Guid.NewGuid().ToString("N"));
            SiteFolder = Path.Combine(RunFolder, "site");
            CopyFolder(siteFolder, SiteFolder);
            Directory.CreateDirectory(Path.Combine(SiteFolder, "bin"));
            Directory.CreateDirectory(Path.Combine(RunFolder, "tmp"));
            foreach (string assembly in binAssemblies)
            {
                // Path.Combine returns the second argument unchanged when it is rooted, so full
                // paths pass through and bare file names resolve against the test assembly's
                // folder.
                string source = Path.Combine(baseDirectory, assembly);
                // Overwrite is on, so an assembly already present in the copied site's bin folder
                // is replaced.
                File.Copy(source, Path.Combine(SiteFolder, "bin", Path.GetFileName(source)), true);
            }

            // Binding to port 0 makes the operating system choose a free port; the listener is
            // stopped at once so the host can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Normalises the path: null, "" and "/" all give "/", and "app/" gives "/app".
            virtualPath = "/" + (virtualPath ?? "").Trim('/');
            BaseUrl = "http://127.0.0.1:" + Port + virtualPath.TrimEnd('/') + "/";

            // Paths are quoted so they survive spaces; the host receives the exe path, the site
            // folder, the port and the virtual path.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono",
                "\"" + Path.Combine(baseDirectory, "IisHost.exe") + "\" \"" + SiteFolder + "\" " + Port + " " + virtualPath);
            // Redirecting the streams and setting EnvironmentVariables both require
            // UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            // These fixed variables are set before the caller's, so an entry in environment with
            // the same key overrides them.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["MONO_MANAGED_WATCHER"] = "disabled";
            startInfo.EnvironmentVariables["TMPDIR"] = Path.Combine(RunFolder, "tmp");
            if (environment != null)
                foreach (KeyValuePair<string, string> variable in environment)
                    startInfo.EnvironmentVariables[variable.Key] = variable.Value;
            process = Process.Start(startInfo);
            // The handler is attached before BeginErrorReadLine so no line is lost, and reading
            // standard error asynchronously keeps a full error pipe from stalling the host while
            // standard output is read synchronously below.
            process.ErrorDataReceived += delegate (object sender, DataReceivedEventArgs e) { if (e.Data != null) Console.Error.WriteLine(e.Data); };
            process.BeginErrorReadLine();

            // The host prints "Serving ..." once it listens.
            string line;
            // Skips output lines until one starts with "Serving"; a null line means standard
            // output closed before that line arrived.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Serving"))
            {
            }
            if (line == null)
                throw new InvalidOperationException("IisHost did not start for " + siteFolder);
        }

        public HostProcess(string siteFolder, params string[] binAssemblies) : this(siteFolder, "/", null, binAssemblies)
        {
        }

        /// <summary>
        /// Sends the request, as a POST of the body when one is given, and reads the answer, error statuses included.
        /// </summary>
        public static int Send(HttpWebRequest Request, string Body, string ContentType, out WebHeaderCollection Headers, out string Text)
        {
            // 120000 ms is two minutes, for both the response and the request stream.
            Request.Timeout = 120000;
            // Redirects are not followed, so callers see the 302 status and its Location header
            // themselves.
            Request.AllowAutoRedirect = false;
            if (Body != null)
            {
                Request.Method = "POST";
                Request.ContentType = ContentType;
                byte[] data = System.Text.Encoding.UTF8.GetBytes(Body);
                using (Stream stream = Request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)Request.GetResponse();
            }
            catch (WebException exception) when (exception.Response != null)
            {
                response = (HttpWebResponse)exception.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                Headers = response.Headers;
                Text = reader.ReadToEnd();
                return (int)response.StatusCode;
            }
        }

        public void Dispose()
        {
            try
            {
                // Kill is skipped for a host that has already exited, and WaitForExit then waits
                // at most 10 seconds.
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit(10000);
            }
            finally
            {
                // Runs even if Kill or WaitForExit throws; deletion errors from files still in use
                // are swallowed so Dispose never fails a test.
                process.Dispose();
                try { Directory.Delete(RunFolder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Recursive copy that overwrites existing files; the target is created first, so empty
        /// subfolders are copied too.
        /// </summary>
        public static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (string folder in Directory.GetDirectories(source))
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
        }
    }
}
