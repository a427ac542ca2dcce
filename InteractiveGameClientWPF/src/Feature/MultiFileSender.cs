/*
 * Forwards each call to two wrapped senders, in the order they were passed in. Each sender's call
 * is wrapped in its own try, and a failure is logged with the sender's index, so one failing
 * sender doesn't stop the other from receiving the call. Start, stop and dispose are forwarded
 * only to senders that implement ISenderStarter or IDisposable; the `as` casts skip the rest. The
 * connection checks always report true, whatever the wrapped senders report.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature.EventSender.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature
{
  public class MultiFileSender : IEventSender, ISenderStarter, IDisposable
  {
    protected bool isDisposed = false;

    /// <summary>
    /// Holds exactly sender1 at index 0 and sender2 at index 1; those indexes appear in the log
    /// messages.
    /// </summary>
    private readonly List<IEventSender> senders = new List<IEventSender>();

    /// <summary>
    /// Nulls are accepted. A null sender makes SendEvent throw NullReferenceException, which is
    /// caught and logged, and the `as` casts turn it into a skipped call.
    /// </summary>
    public MultiFileSender(IEventSender sender1, IEventSender sender2)
    {
      senders.Add(sender1);
      senders.Add(sender2);
    }

    public void SendEvent(RawEventData rawData, string encodedEventData, IGameInfo gameInfo)
    {
      for (int i = 0; i < senders.Count; i++) {
        try {
          senders[i].SendEvent(rawData, encodedEventData, gameInfo);
        }
        catch (Exception ex) {
          HelperLog.LogWithConsole($"SendEvent sender {i} error: {ex}");
        }
      }
    }

    public Task<bool> IsConnected() { return Task.FromResult(true); }

    public bool IsConnected_Sync() { return true; }

    public void StartSender(bool forceRestart)
    {
      for (int i = 0; i < senders.Count; i++) {
        try {
          (senders[i] as ISenderStarter)?.StartSender(forceRestart);
        }
        catch (Exception ex) {
          HelperLog.LogWithConsole($"StartSender sender {i} error: {ex}");
        }
      }
    }

    public void StopSender()
    {
      for (int i = 0; i < senders.Count; i++) {
        try {
          (senders[i] as ISenderStarter)?.StopSender();
        }
        catch (Exception ex) {
          HelperLog.LogWithConsole($"StopSender sender {i} error: {ex}");
        }
      }
    }

    /// <summary>
    /// Disposes the wrapped senders only on an explicit Dispose and only once; the finalizer path
    /// touches nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!this.isDisposed) {
        this.isDisposed = true;
        if (disposing) {
          for (int i = 0; i < senders.Count; i++) {
            try {
              (senders[i] as IDisposable)?.Dispose();
            }
            catch (Exception ex) {
              HelperLog.LogWithConsole($"Dispose sender {i} error: {ex}");
            }
          }
        }
      }
    }

    public void Dispose()
    {
      // Не изменяйте этот код. Разместите код очистки выше в методе void Dispose(bool disposing).
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~MultiFileSender()
    {
      // Не изменяйте этот код. Разместите код очистки выше в методе void Dispose(bool disposing).
      this.Dispose(false);
    }
  }
}
