/*
 * Encodes events as tagged binary frames and sends them through a SocketManager created for a
 * fixed local endpoint. The first SendEvent on an instance sends a bind frame before the event.
 * Each value is written as a two-byte type tag from SocketCodes followed by its bytes. GetEnd
 * wraps a body with a start marker, the total length and an end marker.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.EventSender.Data;
using HelperIO;

namespace InteractiveGameClientWPF.Feature.WitcherSender
{
    // byte codes of data type in socket message
    public class SocketCodes
    {
        /// <summary>
        /// Written first by GetEnd; Tail is written last.
        /// </summary>
        public static byte[] Head = {0xDE, 0xAD};
        public static byte[] Tail = {0xBE, 0xEF};
        public static byte[] Int16 = {0x81, 0x16};
        public static byte[] Int32 = {0x81, 0x32};
        public static byte[] StringUtf8 = {0xAC, 0x08};
        public static byte[] StringUtf16 = {0x9C, 0x16};
    }

    public class NetSender : IEventSender
    {
        #region Fields

        

        private readonly SocketManager socketManager;
        private bool isInit;
        #endregion
        #region Methods

        public NetSender()
        {
            socketManager = new SocketManager("127.0.0.1", 37001);
        }

        public void SendEvent(RawEventData rawData, string encodedEventData, IGameInfo gameInfo)
        {

            // isInit is set whether SocketSend returns true or false, so a bind that returned
            // false is not sent again by this instance.
            if (!isInit)
            {
                // Worked size: "BIND" encodes to 2 tag + 2 length tag + 2 length + 4 text = 10
                // bytes, and "Remote" to 12 bytes, so the 22-byte body gets a frame length of 28.
                byte[] bind = GetDataFromStringUtf8("BIND").Concat(GetDataFromStringUtf8("Remote"));
                bind = GetEnd(bind);
                socketManager.SocketSend(bind);
                isInit = true;
            }

            var data = 
                GetDataFromStringUtf8("Remote") // source
                .Concat(GetDataFromInt32(0x12345678))
                .Concat(GetDataFromInt32(0x81160008))
                .Concat(GetDataFromStringUtf8(encodedEventData));

            data = GetEnd(data);
            if (socketManager.SocketSend(data))
                HelperLog.LogWithConsole("WitcherNetSender: event successful send, msg " + encodedEventData);
            else
                HelperLog.LogWithConsole("WitcherNetSender: event fail send, msg " + encodedEventData);
            
        }

        /// <summary>
        /// Is connection alive, isAlive
        /// </summary>
        public virtual Task<bool> IsConnected()
        {
            // Always completes with true without checking the socket.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Is connection alive, isAlive
        /// </summary>
        public virtual bool IsConnected_Sync()
        {
            return true;
        }

        private byte[] GetDataFromStringUtf8(string s)
        {
            // Writes the UTF-8 byte count, not the character count. The count is cast to short, so
            // counts above 32767 wrap.
            return SocketCodes.StringUtf8.Concat(GetDataFromInt16((short) Encoding.UTF8.GetByteCount(s))).Concat(Encoding.UTF8.GetBytes(s));
        }

        private byte[] GetDataFromInt16(short n)
        {
            // The bytes are reversed from BitConverter order, which gives big-endian output on a
            // little-endian machine.
            return SocketCodes.Int16.Concat(BitConverter.GetBytes(n).Reverse().ToArray());
        }

        private byte[] GetDataFromInt32(int n)
        {
            return SocketCodes.Int32.Concat(BitConverter.GetBytes(n).Reverse().ToArray());
        }

        /// <summary>
        /// Lets uint literals, such as the one passed in SendEvent, be sent with the same bit
        /// pattern as an int.
        /// </summary>
        private byte[] GetDataFromInt32(uint n)
        {
            return GetDataFromInt32((int) n);
        }

        private byte[] GetEnd(byte[] data)
        {
            // The +6 counts the two-byte start marker, the two-byte length itself and the two-byte
            // end marker, so the length covers the whole frame. The length is written without a
            // type tag.
            return SocketCodes.Head.Concat(BitConverter.GetBytes((short)(data.Length + 6)).Reverse().ToArray()).Concat(data).Concat(SocketCodes.Tail);
        }
        #endregion

    }
}
