/*
 * Each enumerator must implement both Dispose and DisposeAsync. The generic Current hides the
 * object-typed one.
 */
using System;
using System.Threading.Tasks;
namespace Dasync.Collections
{
    public interface IAsyncEnumerator : IDisposable, IAsyncDisposable
    {
        object Current { get; }
        ValueTask<bool> MoveNextAsync();
    }

    public interface IAsyncEnumerator<out T> : IAsyncEnumerator
    {
        new T Current { get; }
    }
}
