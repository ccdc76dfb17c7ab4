using System.Collections.Generic;

namespace Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon
{
    /// <summary>
    /// The keyed output of one channel run (HTML, ChannelMessage, ChannelFiles, Error ...).
    /// </summary>
    public class OutPutParameters : Dictionary<string, object>
    {
        public OutPutParameters(int Capacity)
            : base(Capacity)
        {
        }
    }
}
