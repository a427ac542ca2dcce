/*
 * Extends the base plugin contract with an asynchronous, cancellable initialization step.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalterix
{
    public interface IAsyncInitPlugin : IBasePlugin
    {
        Task Init(CancellationToken token);
    }
}
