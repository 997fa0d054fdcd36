/*
 * Synchronously waits for MetroLog's compressed logs and returns their bytes, or an empty array
 * when no compressor is registered.
 */
namespace CyneZa.Utils;

public static class LogsHelper
{
    public static byte[] GetLogs()
    {
        if (MetroLog.Operators.LogOperatorRetriever.Instance.TryGetOperator(out MetroLog.Operators.ILogCompressor compressor))
        {
            var task = compressor.GetCompressedLogs();
            task.Wait();
            return task.Result.ToArray();
        }
        return [];
    }
}
