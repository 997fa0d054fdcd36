/*
 * Declares DisposeAsync returning ValueTask, so a disposal that finishes synchronously needs no
 * Task allocation.
 */
using System.Threading.Tasks;
namespace Dasync.Collections
{
    public interface IAsyncDisposable
    {
        ValueTask DisposeAsync();
    }
}
