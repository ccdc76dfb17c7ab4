namespace Welbeza
{
    /// <summary>
    /// Values of the installation's registry keys (under HKEY_LOCAL_MACHINE).
    /// </summary>
    public partial class RegistrySettings
    {
        /// <summary>A value of a key under HKEY_LOCAL_MACHINE as text; null when the key or value is missing.</summary>
        public static string ReadValue(string KeyPath, string ValueName)
        {
            return ALCommon.ReadRegistryValue(KeyPath, ValueName);
        }
    }
}
