/*
 * Converts WebP image bytes to PNG bytes through a native library loaded from bin\webp_to_png.dll
 * with the cdecl convention. The native side returns a pointer and a length, which are copied into
 * a new managed array; null or empty input returns an empty array without calling the library.
 */
using System;
using System.Runtime.InteropServices;

namespace InteractiveGameClientWPF.Utility
{
    public static class ImageUtility
    {
        private const string RUST_LIB = "bin\\webp_to_png.dll";

        [DllImport(RUST_LIB, CallingConvention = CallingConvention.Cdecl)]
        private static extern void convert_webp_to_png([In] byte[] input, int len, out IntPtr result, out int lenRes);

        public static byte[] ConvertWebpToPng(byte[] webpImage)
        {
            if (webpImage == null || webpImage.Length == 0)
                return new byte[0];

            convert_webp_to_png(webpImage, webpImage.Length, out var result, out var lenRes);

            byte[] res = new byte[lenRes];
            Marshal.Copy(result, res, 0, res.Length);

            return res;
        }
    }
}
