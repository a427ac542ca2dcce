using System;
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Extension
{
    public static class ByteArraysExtension
    {
        /// <summary>
        /// Concatenate this byte array with needAdd
        /// </summary>
        /// <returns>concatenate byte array</returns>
        public static byte[] Concat(this byte[] source, byte[] needAdd)
        {
            // Both arrays must be non-null; the length is the sum, e.g. 3 + 2 gives 5 bytes with
            // needAdd starting at index 3.
            var bytes = new byte[source.Length + needAdd.Length];
            source.CopyTo(bytes, 0);
            needAdd.CopyTo(bytes, source.Length);
            return bytes;
        }
    }
}
