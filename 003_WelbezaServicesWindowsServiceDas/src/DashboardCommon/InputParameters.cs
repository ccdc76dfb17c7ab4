namespace Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon
{
    /// <summary>
    /// The input of one channel run. Standardparameters is a field, so that callers can pass it by ref.
    /// </summary>
    public class InputParameters
    {
        public StandardParameters Standardparameters;
    }
}
