// Stand-in for the MetroLog.Net6 package (not served here): the registry of log operators. The
// streaming file logger registers itself here as the ILogCompressor that zips its log files.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MetroLog.Operators
{
    public interface ILogOperator
    {
    }

    public interface ILogCompressor : ILogOperator
    {
        Task<MemoryStream> GetCompressedLogs();
    }

    public interface ILogOperatorRetriever
    {
        bool TryGetOperator<TOperator>(out TOperator logOperator) where TOperator : ILogOperator;
    }

    public class LogOperatorRetriever : ILogOperatorRetriever
    {
        readonly List<ILogOperator> _operators = new();

        public static LogOperatorRetriever Instance { get; } = new();

        internal void AddOperator(ILogOperator logOperator)
        {
            lock (_operators)
                _operators.Add(logOperator);
        }

        public bool TryGetOperator<TOperator>(out TOperator logOperator) where TOperator : ILogOperator
        {
            lock (_operators)
                logOperator = _operators.OfType<TOperator>().FirstOrDefault();
            return logOperator is not null;
        }
    }
}
