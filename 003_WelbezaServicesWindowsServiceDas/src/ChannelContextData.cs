/*
 * Bundles one channel's input, output buffer, cache manager and optional pre/post plugin callbacks
 * with an event that is created unsignaled, so a caller can block in Wait until the event is set.
 */
using System.Threading;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    public class ChannelContextData
    {
        public readonly InputParameters InputData;
        public CacheManager Cachemanger;
        internal ManualResetEvent WaitForMe;
        public OutPutParameters OutputData;
        public PluginFunction PreExecutefunction;
        public PluginFunction PostExecutefunction;

        public ChannelContextData(InputParameters Inputdata, int OutputParameterCapacity, ref CacheManager Cachemanger)
        {
            InputData = Inputdata;
            OutputData = new OutPutParameters(OutputParameterCapacity);
            // Starting unsignaled means Wait blocks until code with internal access sets
            // WaitForMe.
            WaitForMe = new ManualResetEvent(false);
            this.Cachemanger = Cachemanger;
        }
        public ChannelContextData(InputParameters Inputdata, int OutputParameterCapacity, ref CacheManager Cachemanger,ref OutPutParameters OutPutdata)
        {
            InputData = Inputdata;
            OutputData = new OutPutParameters(OutputParameterCapacity);
            WaitForMe = new ManualResetEvent(false);
            this.Cachemanger = Cachemanger;
            // OutputData ends up holding the caller's OutPutdata instead of the newly built
            // buffer.
            OutputData = OutPutdata;
        }
        /// <summary>
        /// Both callback fields stay null unless assigned.
        /// </summary>
        public delegate void PluginFunction(object Context);
        public void Wait()
        {
            // Blocks with no timeout; once set, a manual-reset event lets every later call return
            // at once until it is reset.
            WaitForMe.WaitOne();
        }
    }
}
