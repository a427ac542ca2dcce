/*
 * Copies one stream into another in buffer-sized chunks and, after each write, awaits an optional
 * progress callback with the running byte total.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using HelperIO.Progress;

namespace HelperIO
{
    public static class StreamExtenstion
    {
        public static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IAsyncProgress<long> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (!source.CanRead)
                throw new ArgumentException("has to be readable", "source");
            if (destination == null)
                throw new ArgumentNullException("destination");
            if (!destination.CanWrite)
                throw new ArgumentException("has to be writable", "destination");
            // All arguments are checked first, so bad input fails before any byte is read.
            if (bufferSize < 0)
                throw new ArgumentOutOfRangeException("bufferSize");

            var buffer = new byte[bufferSize];
            long totalBytesRead = 0;
            int bytesRead;
            // ReadAsync returns 0 only at the end of the source; a shorter read is still written
            // in full, because the write count is bytesRead and not the buffer length.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalBytesRead += bytesRead;

                // The reported value is cumulative: with a 4096-byte buffer and full reads of a
                // 10000-byte source, progress receives 4096, then 8192, then 10000.
                if (progress != null)
                    await progress.AsyncReport(totalBytesRead);
            }
        }
    }
}
