/*
 * Lets a reporter await each progress update it sends.
 */
using System.Threading.Tasks;

namespace HelperIO.Progress
{
    public interface IAsyncProgress<T>
    {
        Task AsyncReport(T param);
    }
}
