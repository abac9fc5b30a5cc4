/*
 * Builds command frames: EB_common pads a command string to at least six ASCII bytes, writes a
 * code into byte 5, computes CRC16_8005 over those bytes and wraps them as 0x02, command, two CRC
 * bytes, 0x03. ReadCNS and CheckTrans build frames with codes 0xd3 and 0xd4.
 */
using System;
using System.Data;
using System.IO.Ports;
using System.Net.Sockets;
using static TalveRel.Define_Global;
using System.Text;
using System.Windows.Forms;

namespace TalveRel
{
    class EbDongle
    {
        public byte[] ReadCNS()
        {
            string text = "\x0000\x0002\u0005\u0000";
            byte[] RK_CNS_1 = EB_common(0xd3, text);      // KEY 읽기
            return RK_CNS_1;
        }
        public void CheckTrans()
        {
            string text = "\x0000\x0000";
            byte[] ENQ1 = EB_common(0xd4, text);    // 모두 정상 처리 했는지 확인
        }
        public void SetTerminalID()
        {
        }
        public void SetTerminalTime()
        {

            string Currentyyyymmddhhmmss = DateTime.Now.ToString("yyyyMMddHHmmss");
            string text = Currentyyyymmddhhmmss + "CRC\u0003";
        }
        public void CancelPolling()
        {
        }
        public void Purchase()
        {
        }
        public void PurchaseAgain()
        {
        }
        public void buzzer()
        {
        }
        public void PurcharseMulti()
        {
        }
        /*\
		=================================================================
			EB Dongle 공통 처리 - 
		=================================================================
		\*/
        public byte[] EB_common(byte code, String command)
        {
            // The command takes at least 6 bytes, its code at byte 5.
            byte[] command_byte = Tobytes(command.PadRight(6, '\0'));
            // A 4-character command pads to 6 bytes, giving a 1 + 6 + 3 = 10 byte frame; a longer
            // command keeps its length and loses byte 5 to the code.
            command_byte[5] = code;

            Common_Function cf = new Common_Function();
            ushort crc = cf.CRC16_8005(command_byte);


            byte[] msg_byte = new byte[30];
            msg_byte[0] = 0x02;
            // Only element 0 of the 30-byte array is copied, so the result is 1 plus the command
            // length.
            msg_byte = BMerge(msg_byte, command_byte, 1, command_byte.Length);

            byte[] crc_byte = new byte[10];
            // On a little-endian machine GetBytes puts the low CRC byte at [0] and the high byte
            // at [1], so the high byte goes first in the frame.
            crc_byte[1] = BitConverter.GetBytes(LoByte(crc))[0];
            crc_byte[0] = BitConverter.GetBytes(LoByte(crc))[1];
            crc_byte[2] = 0x03;

            msg_byte = BMerge(msg_byte, crc_byte, msg_byte.Length, 3);

            return msg_byte;
        }

        public static byte[] Tobytes(string arg) // 문자열 바이트 배열로 변환
        {
            return new ASCIIEncoding().GetBytes(arg);
        }

        /// <summary>
        /// Throws if either length exceeds its array.
        /// </summary>
        public static byte[] BMerge(byte[] arg1, byte[] arg2, int arg1_len, int arg2_len)
        {
            byte[] returnByte = new byte[arg1_len + arg2_len];
            for (int loop_index = 0; loop_index < arg1_len; loop_index++)
            {
                returnByte[loop_index] = arg1[loop_index];
            }
            for (int loop_index = 0; loop_index < arg2_len; loop_index++)
            {
                returnByte[arg1_len + loop_index] = arg2[loop_index];
            }
            return returnByte;
        }

        static public int LoByte(ushort x)
        {
            // Keeps all 16 bits: 0x1234 gives 0x1234.
            return (x & 0x0000ffff);
        }
        static public int HiByte(ushort x)
        {
            // 0x1234 gives 0x12.
            return ((x >> 8) & 0x00ff);
        }


    }
}
