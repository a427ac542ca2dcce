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

        /// <summary>
        /// Returns the file's non-empty lines, or null if it is missing or cannot be read. The file
        /// is emptied only when something was read.
        /// </summary>
        public virtual string[] ReadAll(string path, bool isClearFile = true)
        {
            string[] result = null;

            try
            {
                using (var streamReader = new StreamReader(path, Encoding.UTF8))
                {
                    var separ = new char[] { '\r', '\n' };
                    result = streamReader.ReadToEnd().Split(separ, StringSplitOptions.RemoveEmptyEntries);
                }

                if (isClearFile && result != null && result.Length >= 1)
                {
                    ReaderLog($"read {result.Length} events");

                    // Opening a StreamWriter truncates the file to zero length.
                    using (var streamWriter = new StreamWriter(path)) { }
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
