/*
 * Reads a UTF-8 file of queued event lines and returns its non-empty lines. By default it then
 * empties the file, so each line is handed out once. A missing file returns null without logging,
 * and other exceptions are logged through the optional callback instead of being thrown.
 */
using System;
using System.IO;
using System.Text;

using EventsIO.Interfaces;

namespace EventsIO
{
    public class EventsReader : IEventsReader
    {
        protected readonly Action<string> log;

        public EventsReader(Action<string> log = null)
        {
            this.log = log;
        }

        protected virtual void ReaderLog(string s)
        {
            log?.Invoke(s);
        }

        public virtual string[] ReadAll(string path, bool isClearFile = true)
        {
            string[] result = null;

            try
            {
                // Write access is requested only when clearing, because truncation needs it.
                // FileShare.Read lets other handles read but not write while this one is open.
                using (var fileStream = new FileStream(path, FileMode.Open, isClearFile ? FileAccess.ReadWrite : FileAccess.Read, FileShare.Read))
                using (var streamReader = new StreamReader(fileStream, Encoding.UTF8))
                {
                    var separ = new char[] { '\r', '\n' };
                    // Splitting on both CR and LF with empty entries removed handles either line
                    // ending and drops blank lines.
                    result = streamReader.ReadToEnd().Split(separ, StringSplitOptions.RemoveEmptyEntries);

                    if (isClearFile && result != null && result.Length >= 1)
                    {
                        ReaderLog($"read {result.Length} events");

                        // Truncating through the same handle keeps other writers out between the read and the truncate.
                        fileStream.SetLength(0);
                    }
                }
            }
            catch (FileNotFoundException)
            {

            }

            catch (Exception e)
            {
                ReaderLog($"read event error: {e}");
            }
            
            return result;
        }
    }
}
