/*
 * Lets callers take the next string from an enumerator, with defaultVal returned once the sequence
 * is exhausted.
 */
using System.Collections.Generic;

namespace brivavel.Services {
  public static class ExtensionHelper {
    public static string ReadStringOrDefault(this IEnumerator<string> e, string defaultVal = null) {
      return !e.MoveNext() ? defaultVal : e.Current;
    }
  }
}
