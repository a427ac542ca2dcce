/*
 * Adapts an async callback to IAsyncProgress, turning any exception it throws into a message for
 * the error callback instead of letting it reach the caller.
 */
using System;
using System.Threading.Tasks;

namespace HelperIO.Progress
{
    public class AsyncProgress<T> : IAsyncProgress<T>
    {
        private readonly Func<T, Task> onReport;
        private readonly Action<string> onError;

        public AsyncProgress(Func<T, Task> onReport, Action<string> onError)
        {
            this.onReport = onReport;
            this.onError = onError;
        }

        public async Task AsyncReport(T param)
        {
            try
            {
                // With a null callback, each report completes at once and does nothing.
                if (onReport != null)
                {
                    await onReport(param);
                }
            }
            catch (Exception e)
            {
                onError?.Invoke($"AsyncProgress error: {e}");
            }
        }
    }
}
