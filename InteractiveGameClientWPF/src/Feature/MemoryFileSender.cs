/*
 * Sends event and parameter messages to another process through a named memory-mapped file,
 * guarded by a named mutex that both sides lock. Each message is a one-byte code, a 4-byte length,
 * the UTF-8 bytes, and then a '\0' terminator; fileSize keeps the offset of that terminator so the
 * next message overwrites it and follows on. GetWritePos restarts at offset 0 when the mapping's
 * first character is '\0' or can't be read, and otherwise appends at fileSize. InternalStartSender
 * creates the file and mutex lazily on each send. Any failure calls StopSender, which drops both,
 * so the next send creates them again.
 */
using InteractiveGameClientWPF.Feature.EventSender.Data;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
  public class MemoryFileSender : IEventSender, ISenderStarter, IParametersSender, IDisposable
  {
    /// <summary>
    /// Characters that UTF-8 can't encode, such as a lone surrogate, become "_" instead of
    /// throwing.
    /// </summary>
    static readonly Encoding utf8Encoder = Encoding.GetEncoding("UTF-8",
                                 new EncoderReplacementFallback("_"),
                                 new DecoderReplacementFallback("_"));

    /// <summary>
    /// All three codes are ASCII, so with the UTF-8 writer each one takes exactly one byte.
    /// </summary>
    const char CODE_EOF = '\0';
    const char CODE_EVENT_MSG = '1';
    const char CODE_PARAMETERS_MSG = '2';

    MemoryMappedFile file;
    readonly string fileName;
    readonly int fileCapacity;
    /// <summary>
    /// Byte offset just past the last written message, where its '\0' sits; it is 0 after the file
    /// is created or the sender is stopped.
    /// </summary>
    long fileSize;

    Mutex mutex;
    readonly string mutexName;

    protected bool isDisposed = false;

    /// <summary>
    /// Only stores the names and capacity; nothing is opened until StartSender or the first send.
    /// </summary>
    public MemoryFileSender(string eventsFileName = "chaostricks_events_file", string eventsMutexName = "chaostricks_events_mutex", int fileCapacity = 10000)
    {
      this.fileName = eventsFileName;
      this.mutexName = eventsMutexName;
      this.fileCapacity = fileCapacity;
    }

    public void SendEvent(RawEventData rawData, string encodedEventData, IGameInfo gameInfo)
    {
      SendMessage(CODE_EVENT_MSG, encodedEventData);
    }

    public void SendParameters(string data)
    {
      SendMessage(CODE_PARAMETERS_MSG, data);
    }

    void SendMessage(char code, string msg)
    {
      string logPrefix = $"MemoryFileSender->SendMessage_{code}";
      try {
        // Creates the file and mutex lazily, so a send after StopSender creates or reopens the file
        // with fileSize 0.
        InternalStartSender(logPrefix);
        const int waitMutexTimeoutMs = 10000;
        // If the other side holds the mutex for more than 10 s, the message is dropped and the
        // sender is torn down; the next send will recreate it.
        if (!mutex.WaitOne(waitMutexTimeoutMs)) {
          HelperLog.LogWithConsole(logPrefix + " error: too long waiting. Force stop sender. Msg " + msg + " is skipped.");
          StopSender();
          return;
        }
        try {
          using (MemoryMappedViewStream view = file.CreateViewStream()) {

            // A fresh view starts at position 0, so GetWritePos peeks at the very first character
            // of the mapping.
            view.Seek(GetWritePos(view), SeekOrigin.Begin);

            BinaryWriter bin = new BinaryWriter(view, utf8Encoder);

            // Layout example: msg "ab" at offset 0 writes '1' at 0, length 2 as little-endian int
            // at 1–4, 'a','b' at 5–6, so fileSize becomes 7 and '\0' lands at 7. A message that
            // doesn't fit the mapping makes the writes throw, and the outer catch drops it.
            byte[] msgBytes = utf8Encoder.GetBytes(msg);
            bin.Write(code);
            bin.Write(msgBytes.Length);
            bin.Write(utf8Encoder.GetBytes(msg));
            // Captured before the terminator is written, so the next append starts on the
            // terminator and replaces it.
            fileSize = view.Position;
            bin.Write(CODE_EOF);
            // The writer is never disposed, so Flush is what pushes its bytes into the view before
            // the view closes and the mutex is released.
            bin.Flush();
          }
        }
        finally {
          mutex.ReleaseMutex();
        }

      }
      catch (Exception ex) {
        // Any failure, including a message too large for the capacity, is logged and resets file,
        // mutex and fileSize.
        HelperLog.LogWithConsole($"{logPrefix}: {ex}. Force stop sender. Msg {msg} is skipped");
        StopSender();
      }
    }

    /// <summary>
    /// PeekChar reads without advancing, so the stream stays at offset 0 for the Seek that follows.
    /// A first character of -1 (end of stream) or '\0' means the mapping holds no pending messages,
    /// and writing starts again at 0.
    /// </summary>
    long GetWritePos(MemoryMappedViewStream view)
    {
      try {
        BinaryReader reader = new BinaryReader(view);
        int peek = reader.PeekChar();
        if (peek == -1 || peek == CODE_EOF) {
          return 0;
        }
        else {
          return fileSize;
        }
      }
      catch (EndOfStreamException) {
        return 0;
      }
    }

    /// <summary>
    /// Always reports connected; it does not check whether the other process has the mapping open.
    /// </summary>
    public Task<bool> IsConnected() { return Task.FromResult(true); }

    public bool IsConnected_Sync() { return true; }

    /// <summary>
    /// With forceRestart the current handles are dropped first, so fresh ones are opened. A failure
    /// to open is logged and leaves both fields null.
    /// </summary>
    public void StartSender(bool forceRestart)
    {
      if (forceRestart) {
        StopSender();
      }
      try {
        InternalStartSender("MemoryFileSender->StartSender");
      }
      catch (Exception ex) {
        HelperLog.LogWithConsole($"MemoryFileSender->StartSender error: {ex}");
        StopSender();
      }
    }

    /// <summary>
    /// Idempotent: it creates only whichever of file and mutex is still null, and resets fileSize
    /// only when the file is newly created.
    /// </summary>
    private void InternalStartSender(string logPrefix)
    {
      if (file == null) {
        // CreateOrOpen reuses a mapping with this name that the game side still holds open.
        file = MemoryMappedFile.CreateOrOpen(fileName, fileCapacity);
        fileSize = 0;
        HelperLog.LogWithConsole(logPrefix + " memory file is created");
      }
      else {
        HelperLog.LogWithConsole(logPrefix + " memory file is already created");
      }
      if (mutex == null) {
        // initiallyOwned is false, so creating the mutex doesn't lock it; createdNew logs whether
        // this process or another one made it first.
        mutex = new Mutex(false, mutexName, out bool createdNew);
        HelperLog.LogWithConsole($"{logPrefix} mutex is created: {createdNew}");
      }
      else {
        HelperLog.LogWithConsole(logPrefix + " mutex is already created");
      }
    }

    /// <summary>
    /// Each handle is released in its own try, so a mutex error still lets the file be released.
    /// Fields are nulled so later sends recreate them.
    /// </summary>
    public void StopSender()
    {
      fileSize = 0;
      try {
        if (mutex != null) {
          mutex.Dispose();
          mutex = null;
        }
      }
      catch (Exception ex) {
        HelperLog.LogWithConsole($"MemoryFileSender->StopSender mutex error: {ex}");
      }
      try {
        if (file != null) {
          file.Dispose();
          file = null;
        }
      }
      catch (Exception ex) {
        HelperLog.LogWithConsole($"MemoryFileSender->StopSender file error: {ex}");
      }
    }

    /// <summary>
    /// The finalizer path (disposing false) releases nothing; only an explicit Dispose stops the
    /// sender, and a second call does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!this.isDisposed) {
        this.isDisposed = true;
        if (disposing) {
          StopSender();
        }
      }
    }

    public void Dispose()
    {
      // Не изменяйте этот код. Разместите код очистки выше в методе void Dispose(bool disposing).
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~MemoryFileSender()
    {
      // Не изменяйте этот код. Разместите код очистки выше в методе void Dispose(bool disposing).
      this.Dispose(false);
    }
  }
}
