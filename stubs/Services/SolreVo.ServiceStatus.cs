// Stands in for the IsServiceRunning method of the product's infrastructure web service (ALServices/SolreVo.asmx),
// which tells whether a Windows service (e.g. the cataloger) runs on the service's machine. There are no Windows
// services here: the stand-in tells whether a process of that name runs on this machine.
using System.Diagnostics;
using System.Web.Services;

namespace Welbeza.StandInServices
{
    public partial class InfrastructureService
    {
        [WebMethod]
        public bool IsServiceRunning(string ServiceName)
        {
            if (string.IsNullOrEmpty(ServiceName))
                return false;
            Process[] processes = Process.GetProcessesByName(ServiceName);
            foreach (Process process in processes)
                process.Dispose();
            return processes.Length > 0;
        }
    }
}
