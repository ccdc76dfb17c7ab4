namespace PostInstallationUpdateForHotFix
{
    /// <summary>
    /// Entry point; runs the post installation updates once, then the process exits.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ExecutePostInstallationUpdateForHotFix executePostInstallationUpdate = new ExecutePostInstallationUpdateForHotFix();
            executePostInstallationUpdate.ExcuteUpdates();
        }
    }
}
