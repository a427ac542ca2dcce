/*
 * Keeps error messages in the order they were added, with a cursor over them. Callers add
 * messages, read the one at the cursor, move the cursor forward with Next, and reset both the list
 * and the cursor with ClearErrors.
 */
using HelperIO;
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Feature
{
  public class ErrorModel
  {
    private readonly List<string> errorsMsg = new List<string>();
    private int currentErrorIndex;

    public ErrorModel()
    {
      HelperLog.LogConsole("ErrorModel");
    }

    public void AddError(string msg)
    {
      errorsMsg.Add(msg);
    }

    public void ClearErrors()
    {
      errorsMsg.Clear();
      currentErrorIndex = 0;
    }

    public string GetCurrentError()
    {
      if (errorsMsg.Count > 0)
        return errorsMsg[currentErrorIndex];
      return string.Empty;
    }

    public int GetCount()
    {
      return errorsMsg.Count;
    }

    public int GetCurrentIndex()
    {
      // The index is reported one-based, so the first message shows as 1. An empty list still
      // reports 1.
      return currentErrorIndex + 1;
    }

    public void Next()
    {
      // The cursor stops at the last message and does not wrap. With an empty list, Count - 1 is
      // -1, so the cursor stays at 0.
      if (currentErrorIndex < errorsMsg.Count - 1) currentErrorIndex++;
    }
  }
}
