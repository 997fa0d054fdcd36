// Stand-in for the MetroLog.Maui package (not served here): the controller of MetroLog's log
// page. Shaking the phone to open the page needs an accelerometer, which is not here, so
// IsShakeEnabled is only kept; the compressed logs come from the registered ILogCompressor.
using System.IO;
using System.Threading.Tasks;
using MetroLog.Operators;

namespace MetroLog.Maui
{
    public class LogController
    {
        public bool IsShakeEnabled { get; set; }

        /// <summary>A zip of the log files, or null when no log compressor is registered.</summary>
        public Task<MemoryStream> GetCompressedLogs()
        {
            if (LogOperatorRetriever.Instance.TryGetOperator(out ILogCompressor compressor))
                return compressor.GetCompressedLogs();

            return Task.FromResult<MemoryStream>(null);
        }
    }
}
