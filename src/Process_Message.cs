using System;
using System.Net.Sockets;
using System.Text;

namespace TalveRel
{
    /// <summary>
    /// Messages to the payment host at Define_Global.g_HOST_IP and g_HOST_PORT over TCP.
    /// A request is sent as a 4-digit length and the message; the host answers with a 4-digit
    /// length, its 4-character response code and the reply, which goes out through the out
    /// argument. Every method returns 0 when the response code is "0000", 8888 when the host
    /// refused, and -1 (connect), -2 (send) or -3 (no reply) when the host could not be reached.
    /// An approval message is its 4-character type ("0100", "0400", "0200", "0420"), its
    /// 6-character message code, the 8-character terminal number, then the caller's request
    /// message and each further field, the fields separated by FS; its reply carries the response
    /// code again at 18 to 21. The K messages are the code, the terminal number and FS-separated
    /// fields.
    /// </summary>
    public class Process_Message
    {
        private const char FS = '\u001c';

        /// <summary>
        /// After an approval, the reversal record that msg_042099 sends to take it back.
        /// </summary>
        public string incomplit_proc = string.Empty;

        private static string terminal()
        {
            return Define_Global.g_TERMINAL_NUMBER.PadRight(8).Substring(0, 8);
        }

        // PIN and account buffers come padded with NUL: only what precedes the NULs is sent.
        private static string unpad(string buffer)
        {
            return buffer.Split('\0')[0];
        }

        /// <summary>
        /// Terminal key: msg is "K920" and the terminal number. The reply is "K920" and the
        /// 16-character key.
        /// </summary>
        public int msg_K920(string msg, int count, out string reply)
        {
            return send(msg + FS + count, out reply);
        }

        /// <summary>
        /// Cash IC host request. The reply (at least 152 characters, the amount at 140 to 151) is
        /// what the reader gets for the cash IC read.
        /// </summary>
        public int msg_01005B(string inputmsg, string key, out string reply)
        {
            return approval("01005B", "01005B", inputmsg, out reply, key);
        }

        /// <summary>
        /// PIN check of the cash IC session that hostReply (the 01005B reply) opened. The reply is
        /// "K150", the account count NN and NN 16-character accounts.
        /// </summary>
        public int msg_K150(string hostReply, string pinBlock, out string reply)
        {
            return send("K150" + terminal() + FS + hostReply + FS + unpad(pinBlock), out reply);
        }

        /// <summary>
        /// Chooses the account by its index in the K150 list.
        /// </summary>
        public int msg_K170(string index, out string reply)
        {
            return send("K170" + terminal() + FS + unpad(index), out reply);
        }

        public int msg_010050_040050(string inputmsg, string k150Reply, string key, out string reply)
        {
            return approval("010050", "040050", inputmsg, out reply, k150Reply, key);
        }

        public int msg_010010_040010(string inputmsg, string cardData, out string reply)
        {
            return approval("010010", "040010", inputmsg, out reply, cardData);
        }

        public int msg_010017_040017(string inputmsg, string cardData, string pinBlock, out string reply)
        {
            return approval("010017", "040017", inputmsg, out reply, cardData, unpad(pinBlock));
        }

        public int msg_01001C_01001D(string inputmsg, string cardData, out string reply)
        {
            return approval("01001C", "01001D", inputmsg, out reply, cardData);
        }

        public int msg_020040_042040(string inputmsg, string cardData, out string reply)
        {
            return approval("020040", "042040", inputmsg, out reply, cardData);
        }

        /// <summary>
        /// Sends a reversal record kept from incomplit_proc.
        /// </summary>
        public int msg_042099(string record)
        {
            string reply;
            return send(record, out reply);
        }

        /// <summary>
        /// Sends approveCode for an approval request ("0100" at 0 to 3) and cancelCode for a
        /// cancellation ("0400").
        /// </summary>
        private int approval(string approveCode, string cancelCode, string inputmsg, out string reply, params string[] fields)
        {
            string code = inputmsg.Substring(0, 4) == "0400" ? cancelCode : approveCode;
            int rc = send(code.Substring(0, 3) + "0" + code + terminal() + inputmsg + FS + string.Join(FS.ToString(), fields), out reply);
            if (rc == 0)
            {
                incomplit_proc = "0420042099" + terminal() + reply;
            }
            return rc;
        }

        private int send(string msg, out string reply)
        {
            reply = string.Empty;
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    client.Connect(Define_Global.g_HOST_IP, Convert.ToInt32(Define_Global.g_HOST_PORT));
                }
                catch (SocketException)
                {
                    return -1;
                }
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 30000;
                byte[] request = Encoding.ASCII.GetBytes(Encoding.ASCII.GetByteCount(msg).ToString("D4") + msg);
                try
                {
                    stream.Write(request, 0, request.Length);
                }
                catch (Exception)
                {
                    return -2;
                }
                try
                {
                    int length = Convert.ToInt32(Encoding.ASCII.GetString(read(stream, 4)));
                    string text = Encoding.ASCII.GetString(read(stream, length));
                    reply = text.Substring(4);
                    return text.Substring(0, 4) == "0000" ? 0 : 8888;
                }
                catch (Exception)
                {
                    return -3;
                }
            }
        }

        private static byte[] read(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    throw new SocketException();
                }
                done += n;
            }
            return buffer;
        }
    }
}
