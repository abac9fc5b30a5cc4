using System;
using System.IO.Ports;
using System.Text;

namespace TalveRel
{
    /// <summary>
    /// The card reader on the serial port Define_Global.g_READER_PORT. A request is framed as STX,
    /// 4-digit length, command and data, ETX, and a check byte that XORs every byte from the length
    /// to ETX; the reader answers in the same frame. A reply is returned from STX to the end of its
    /// data, and a 4-character reply ("0051" cancelled, "YYYY" not understood) as those 4
    /// characters. "K998": no answer within g_READER_TIMEOUT seconds; "0041": the port cannot be
    /// opened; "0033": the request cannot be written; "": the reply fails its check. The port is
    /// closed after each exchange.
    /// </summary>
    public class Process_CardReader
    {
        private const char STX = '\u0002';

        private const char ETX = '\u0003';

        private const char FS = '\u001c';

        /// <summary>
        /// K120 card read: mode "1" reads the chip, "4" the magnetic stripe. The amount of the
        /// request (34 to 45) goes with it.
        /// </summary>
        public string port1_proc_cardread(string msg, string mode)
        {
            return exchange("K120" + mode + FS + msg.Substring(34, 12) + FS);
        }

        /// <summary>
        /// K140 cash IC read with the host's 01005B reply.
        /// </summary>
        public string port1_proc_cashIC_read(string hostReply, string mode)
        {
            return exchange("K140" + mode + FS + hostReply + FS);
        }

        public string init_serial()
        {
            return exchange("K100");
        }

        public string eject_serial()
        {
            return exchange("K130");
        }

        public string status_serial()
        {
            return exchange("K160");
        }

        private static byte check(byte[] bytes, int start, int end)
        {
            byte lrc = 0;
            for (int i = start; i < end; i++)
            {
                lrc ^= bytes[i];
            }
            return lrc;
        }

        private string exchange(string request)
        {
            SerialPort port = new SerialPort(Define_Global.g_READER_PORT, 115200, Parity.None, 8, StopBits.One);
            try
            {
                port.Open();
            }
            catch (Exception)
            {
                return "0041";
            }
            try
            {
                byte[] frame = Encoding.ASCII.GetBytes(STX + request.Length.ToString("D4") + request + ETX + " ");
                frame[frame.Length - 1] = check(frame, 1, frame.Length - 1);
                try
                {
                    port.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                    return "0033";
                }
                // STX, then the 4-digit length, then that many bytes, ETX and the check byte.
                DateTime deadline = DateTime.Now.AddSeconds(Convert.ToInt32(Define_Global.g_READER_TIMEOUT));
                port.ReadTimeout = 200;
                byte[] reply = new byte[5];
                int count = 0;
                while (count < reply.Length)
                {
                    int b;
                    try
                    {
                        b = port.ReadByte();
                    }
                    catch (TimeoutException)
                    {
                        if (DateTime.Now > deadline)
                        {
                            return "K998";
                        }
                        continue;
                    }
                    if (count == 0 && b != STX)
                    {
                        continue;
                    }
                    reply[count++] = (byte)b;
                    if (count == 5)
                    {
                        int length;
                        if (!int.TryParse(Encoding.ASCII.GetString(reply, 1, 4), out length))
                        {
                            return string.Empty;
                        }
                        Array.Resize(ref reply, 5 + length + 2);
                    }
                }
                if (reply[reply.Length - 2] != ETX || reply[reply.Length - 1] != check(reply, 1, reply.Length - 1))
                {
                    return string.Empty;
                }
                string text = Encoding.ASCII.GetString(reply, 0, reply.Length - 2);
                return text.Length == 9 ? text.Substring(5) : text;
            }
            finally
            {
                port.Close();
            }
        }
    }
}
