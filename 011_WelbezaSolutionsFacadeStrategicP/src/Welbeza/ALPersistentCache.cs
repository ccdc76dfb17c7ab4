using System;
using System.IO;
using System.Text;

namespace Welbeza
{
    /// <summary>
    /// Per-session data that outlives a request: one file per key under
    /// &lt;installation&gt;Temp\PersistentCache\&lt;tenant&gt;\&lt;session&gt;\.
    /// </summary>
    public static class ALPersistentCache
    {
        private static readonly object CacheLock = new object();

        private static string GetCacheFilePath(string TenantName, string SessionID, string KeyName)
        {
            StringBuilder fileName = new StringBuilder(KeyName.Length);
            foreach (char character in KeyName)
            {
                fileName.Append(Array.IndexOf(Path.GetInvalidFileNameChars(), character) >= 0 || character == '\\' ? '_' : character);
            }
            return Path.Combine(Path.Combine(Path.Combine(Path.Combine(ALCommon.GetInstallationDir(), "Temp"), "PersistentCache"), Path.Combine(TenantName, SessionID)), fileName.ToString() + ".cache");
        }

        /// <summary>
        /// The data kept under KeyName for the session, or null when nothing is kept.
        /// </summary>
        public static string Get(string TenantName, string SessionID, string KeyName)
        {
            string filePath = GetCacheFilePath(TenantName, SessionID, KeyName);
            lock (CacheLock)
            {
                return File.Exists(filePath) ? File.ReadAllText(filePath, Encoding.UTF8) : null;
            }
        }

        /// <summary>
        /// Keeps Data under KeyName for the session, replacing what was kept before.
        /// </summary>
        public static void Add(string TenantName, string SessionID, string KeyName, string Data)
        {
            string filePath = GetCacheFilePath(TenantName, SessionID, KeyName);
            lock (CacheLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, Data ?? "", Encoding.UTF8);
            }
        }

        public static void Remove(string TenantName, string SessionID, string KeyName)
        {
            string filePath = GetCacheFilePath(TenantName, SessionID, KeyName);
            lock (CacheLock)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }
    }
}
