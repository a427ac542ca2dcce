/*
 * Turns raw bytes into a protobuf PushFrame, then turns a frame's payload into a Response,
 * decompressing the payload with gzip first when it starts with the gzip header. Each decode step
 * returns an OptionValue carrying a descriptive error text instead of throwing, so a failure at
 * any stage comes back as a value. DecodeFrame's result is the input that DecodeMessage expects.
 */
using InteractiveGameClientWPF.Utility;
using ProtoBuf;
using System;
using System.IO;
using System.IO.Compression;
using TikTokLiveSharp.Models.Protobuf.Messages;

namespace InteractiveGameClientWPF.Feature.Popup.TikTokBrowser.TikTokDecoder
{
    internal static class Decoder
    {
        internal static OptionValue<PushFrame> DecodeFrame(byte[] data)
        {
            if (data == null)
                return OptionValue<PushFrame>.Error($"DecodeFrame: data is null");

            try
            {
                PushFrame webcastPushFrame = ProtoBuf.Serializer.Deserialize<PushFrame>(new MemoryStream(data));
                if (webcastPushFrame == null)
                        return OptionValue<PushFrame>.Error($"DecodeFrame: deserialized PushFrame is null");

                return OptionValue<PushFrame>.Value(webcastPushFrame);

            }
            catch (Exception ex)
            {
                return OptionValue<PushFrame>.Error($"DecodeFrame: deserializing PushFrame error {ex}");
            }
        }

        internal static OptionValue<Response> DecodeMessage(PushFrame frame)
        {
            if (frame == null)
                return OptionValue<Response>.Error($"DecodeMessage: frame is null");
     
            // Only frames whose encoding is exactly "pb" are decoded. Any other string, including
            // null, is rejected before decompression.
            if (frame.PayloadEncoding != "pb")
                    return OptionValue<Response>.Error($"DecodeMessage: PayloadEncoding is not pb");

            if (frame.Payload == null)
                return OptionValue<Response>.Error($"DecodeMessage: decode PushFrame null");

            MemoryStream ms;
            try
            {
                ms = UnpackGZIP(frame.Payload);
                // The stream is rewound because a decompressed stream is left at its end after
                // CopyTo, and deserializing from there would start past the data.
                ms.Seek(0, SeekOrigin.Begin);
            }
            catch (Exception ex)
            {
                return OptionValue<Response>.Error($"DecodeMessage: unzip PushFrame error {ex}");
            }

            try
            {
                var deserializeData = ProtoBuf.Serializer.Deserialize<Response>(ms);
                if (deserializeData == null)
                    return OptionValue<Response>.Error($"DecodeMessage: deserialized response is null");

                return OptionValue<Response>.Value(deserializeData);
            }
            catch (Exception ex)
            {
                return OptionValue<Response>.Error($"DecodeMessage: deserializing response error {ex}");
            }
        }

        internal static MemoryStream UnpackGZIP(byte[] data)
        {
            // Matches the gzip magic bytes 1F 8B followed by compression method 08. The Length > 2
            // test guards the data[2] index. Data without that header is wrapped and returned
            // unchanged.
            if (data.Length > 2 && data[0] == 0x1F && data[1] == 0x8B && data[2] == 0x08)
            {
                using (MemoryStream compressedStream = new MemoryStream(data))
                using (GZipStream gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                {
                    // This stream is created outside the using blocks, so it outlives the disposed
                    // gzip and source streams. It is returned positioned at its end.
                    MemoryStream decompressedStream = new MemoryStream();
                    gzipStream.CopyTo(decompressedStream);
                    return decompressedStream;
                }
            }
            return new MemoryStream(data);
        }
    }
}
