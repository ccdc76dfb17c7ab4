using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Welbeza.Diagnostic
{
    /// <summary>
    /// The error log of the installation: one line per error, appended to
    /// &lt;install&gt;Logs\&lt;Tenant&gt;\Errors.log as "time TAB error text (XML on one line)".
    /// </summary>
    public partial class ExceptionTracing
    {
        private static readonly object LogLock = new object();

        /// <summary>Appends the error (XML or text) of a tenant to the error log.</summary>
        public static void LogError(string TenantName, string ErrorXML)
        {
            string folder = ALCommon.GetInstallationDir() + "Logs\\" + (string.IsNullOrEmpty(TenantName) ? "Common" : TenantName) + "\\";
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}{2}", DateTime.Now,
                                        (ErrorXML ?? string.Empty).Replace("\r", " ").Replace("\n", " "), Environment.NewLine);
            lock (LogLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(folder + "Errors.log", line, Encoding.UTF8);
            }
        }
    }
}
