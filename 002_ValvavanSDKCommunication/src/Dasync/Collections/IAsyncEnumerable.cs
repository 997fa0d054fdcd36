/*
 * The generic interface hides the base method with new, so a caller holding only IAsyncEnumerable
 * gets an untyped enumerator. Out T allows covariance.
 */
using System.Threading;
namespace Dasync.Collections
{
    public interface IAsyncEnumerable
    {
        IAsyncEnumerator GetAsyncEnumerator(CancellationToken cancellationToken = default);
    }

    public interface IAsyncEnumerable<out T> : IAsyncEnumerable
    {
        new IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default);
    }
}
