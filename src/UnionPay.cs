/*
 * Runs a UnionPay card payment from a request string: it reads the card through
 * Process_CardReader, retries with a second read mode when the reader answers K004, gets a PIN
 * block from the native SvkPos library and builds and sends the approval through Process_Message.
 * The result text is left in outputMSG_form and the return code in rc_form, which callers read
 * with GetoutputMessage and Getrc. When Define_Global marks a kiosk with internal signing,
 * Unionpay_Approval only reads the card, keeps the read data in cardData_KIOSK and answers S000. A
 * later call to Unionpay_Approval_KIOSK (PIN pad) or Unionpay_Approval_KIOSK_INTERNAL_SIGN (no
 * PIN) then sends the approval and wipes the stored card data. Define_Global flags such as
 * isCardRead_Possible and isSignCancel_Possible are shared with other code and gate or report each
 * stage.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using System.Runtime.InteropServices;

namespace TalveRel
{
    public partial class UnionPay : Form
    {

        /// <summary>
        /// Native PIN entry for a given amount; the callers here pass a 3073-byte output buffer,
        /// treat a negative return as failure and decode the whole buffer as the PIN block.
        /// </summary>
        [DllImport("SvkPos.dll")]
        public static extern int svkGetPin(int input_amt, int type, byte[] output_msg);
        /// <summary>
        /// Kiosk variant: takes the raw digits typed on the on-screen keypad with their byte length
        /// and writes the result into out_data, which the caller sizes at 3073 bytes.
        /// </summary>
        [DllImport("SvkPos.dll")]
        public static extern int svkGetPinKIOSK(int type, int passwd_raw_len, byte[] passwd_raw_data, byte[] out_data);

        bool isPossible = true;
        /// <summary>
        /// Request message used by every approval method here; set by the one-argument constructor
        /// or SetInputMessage.
        /// </summary>
        string InputMSG_form = string.Empty;
        /// <summary>
        /// Final result text of the last approval step (S000 while a kiosk read waits for the next
        /// step), returned by GetoutputMessage.
        /// </summary>
        string outputMSG_form = string.Empty;
        /// <summary>
        /// Stays -1 until one of the two KIOSK methods assigns it; Unionpay_Approval itself never
        /// sets it.
        /// </summary>
        int rc_form = -1;

        /// <summary>
        /// Writes only when Define_Global.g_LOG_FLAG is "Y".
        /// </summary>
        Process_Log log = new Process_Log();

        /// <summary>
        /// timer_Sign is started when kiosk card data has been stored and stopped when
        /// Unionpay_Approval_KIOSK_INTERNAL_SIGN runs; timer_End is started once that approval
        /// finishes.
        /// </summary>
        System.Timers.Timer timer_Sign = new System.Timers.Timer();
        System.Timers.Timer timer_End = new System.Timers.Timer();

        /// <summary>
        /// Filled from Process_Message.incomplit_proc after a successful approval, and consumed by
        /// incomplite_data.
        /// </summary>
        public string incomplite_credit = "";

        /// <summary>
        /// Returns 0 without contacting anything when no incomplete transaction was recorded;
        /// otherwise returns whatever msg_042099 returns for the stored value.
        /// </summary>
        public int incomplite_data()
        {
            int rc = 0;
            Process_Message Process_Message = new Process_Message();
            if (incomplite_credit != "")
            {
                rc = Process_Message.msg_042099(incomplite_credit);
            }
            return rc;
        }

        public void ADDText(string Text)
        {
            Text = Text + "\r\n";


        }

        /// <summary>
        /// Read this after the constructor or an approval method; it holds the last assigned
        /// result, or an empty string if nothing was assigned.
        /// </summary>
        public string GetoutputMessage()
        {
            return outputMSG_form;
        }

        /// <summary>
        /// Returns -1 if only Unionpay_Approval has run, since only the KIOSK methods assign
        /// rc_form.
        /// </summary>
        public int Getrc()
        {
            return rc_form;
        }

        /// <summary>
        /// Card read result kept between the kiosk read and the later approval call; both KIOSK
        /// approval methods erase it and reset it to empty after sending, and an empty value is
        /// what lets Unionpay_Approval read a new card.
        /// </summary>
        string cardData_KIOSK = string.Empty;

        public UnionPay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the whole approval inside the constructor; its return value is discarded, so
        /// callers must use GetoutputMessage afterwards to learn the outcome.
        /// </summary>
        public UnionPay(string input)
        {

            InitializeComponent();

            InputMSG_form = input;

            Unionpay_Approval(InputMSG_form);
        }

        /// <summary>
        /// Works on the request held in InputMSG_form. It returns the PIN or message return code
        /// (70 for a blocked read, 0 when a kiosk read is parked for the next step) and sets
        /// outputMSG_form to the result code text.
        /// </summary>
        public int Unionpay_Approval(string inputmsg)
        {
            string inputmsg2 = InputMSG_form;
            string Screen_String = string.Empty;
            string Screen_String_code = string.Empty;
            string Screen_String_temp = string.Empty;
            bool isExternal = false;


            int security_pin_rc = 0;

            // Output buffer for svkGetPin; its full 3073 bytes are later decoded into the PIN
            // block string.
            byte[] rawData = new byte[3073];
            Array.Clear(rawData, 0, rawData.Length);


            Common_Function Common_Function = new Common_Function();
            Process_CardReader Process_CardReader = new Process_CardReader();
            Process_Security Process_Security = new Process_Security();
            Process_Message Process_Message = new Process_Message();

            // The global flag is cleared on entry, so a second call while it is still false does
            // nothing: it returns 0 and leaves outputMSG_form unchanged.
            if (Define_Global.isCardRead_Possible == true)
            {

                Define_Global.isCardRead_Possible = false;

                // The amount is read from characters 34 to 45, so requests shorter than 102
                // characters skip all reading and leave outputMSG_form empty with return code 0.
                if (inputmsg2.Length >= 102)
                {
                    if (Define_Global.g_LOG_FLAG == "Y")
                    {
                        log.write_file_string(1, "IC카드리딩시작");
                    }

                    /* K-KIOSK 여부 확인 */
                    if (Define_Global.g_IS_KIOSK == "Y" && Define_Global.g_INTERNAL_SIGN == "Y")
                    {
                        // A kiosk reads a new card only when no card data is already stored; with
                        // stored data Screen_String stays empty and none of the result handling
                        // below applies.
                        if (cardData_KIOSK.Length <= 0)
                        {
                            ADDText("K081");
                            ADDText("IC 카드 리딩 시작");
                            if (Define_Global.g_LOG_FLAG == "Y")
                            {
                                log.write_file_string(1, "IC카드리딩시작");
                            }

                            Define_Global.isSignCancel_Possible = true;
                            // Mode "1" is the first read attempt; mode "4" is used below after the
                            // reader answers K004.
                            Screen_String = Process_CardReader.port1_proc_cardread(inputmsg2, "1");

                            string Screen_String_cardReaderStyle = string.Empty;
                            string serviceCode = string.Empty;
                            string Screen_String_field = string.Empty;

                            // A short answer (0051, K998, 0041) has no fields to parse.
                            if (Screen_String.Length > 22)
                            {
                                int fid = 0;
                                int tid = 0;
                                //UO1
                                fid = Screen_String.IndexOf("\u001C", 0);
                                // Fields are separated by the FS character U+001C, and fid and tid
                                // alternate as the start and end separators. For example, with
                                // separators at 4, 9 and 11, the reader style is Substring(10,
                                // 11-1-9), the single character at index 10. The service code is
                                // the field between the seventh and eighth separators. A missing
                                // separator makes IndexOf return -1 and Substring throw.
                                Screen_String_field = Screen_String.Substring(1, fid - 1);
                                tid = Screen_String.IndexOf("\u001C", (fid + 1));
                                Screen_String_field = Screen_String.Substring(fid + 1, tid - 1 - fid);
                                //UO3
                                fid = Screen_String.IndexOf("\u001C", (tid + 1));
                                Screen_String_cardReaderStyle = Screen_String.Substring(tid + 1, fid - 1 - tid);

                                //UO4
                                tid = Screen_String.IndexOf("\u001C", (fid + 1));
                                Screen_String_field = Screen_String.Substring(fid + 1, tid - 1 - fid);
                                //U05
                                fid = Screen_String.IndexOf("\u001C", (tid + 1));
                                Screen_String_field = Screen_String.Substring(tid + 1, fid - 1 - tid);
                                //UO6
                                tid = Screen_String.IndexOf("\u001C", (fid + 1));
                                Screen_String_field = Screen_String.Substring(fid + 1, tid - 1 - fid);
                                //U07
                                fid = Screen_String.IndexOf("\u001C", (tid + 1));
                                Screen_String_field = Screen_String.Substring(tid + 1, fid - 1 - tid);
                                //FallBack Flag
                                tid = Screen_String.IndexOf("\u001C", (fid + 1));
                                serviceCode = Screen_String.Substring(fid + 1, tid - 1 - fid);




                                //Fall-Back check
                                if (Screen_String_cardReaderStyle == "M")
                                {
                                    // In magnetic-stripe service codes a first digit of 2 or 6
                                    // marks a card that carries a chip, so a stripe read of such a
                                    // card is refused with return code 70 before any PIN is asked.
                                    if (serviceCode.Substring(0,1) == "2" || serviceCode.Substring(0,1) == "6")
                                    {

                                        Process_Security.erase_memory_string(Screen_String);
                                        Process_Security.erase_memory_string(cardData_KIOSK);
                                        security_pin_rc = 70;
                                        return security_pin_rc;
                                    }
                                }
                            }

                            // A reply longer than 22 characters with "0000" at offset 10 is a good
                            // read. The kiosk keeps it for the later approval step and reports
                            // S000 instead of asking for a PIN now.
                            if ((Screen_String.Length > 22) && (Screen_String.Substring(10, 4) == "0000"))
                            {
                                cardData_KIOSK = Screen_String;
                                Screen_String = string.Empty;
                                Process_Security.erase_memory_string(Screen_String);

                                ADDText("S000");
                                ADDText("외부 서명 입력 : " + Define_Global.g_SIGN_TIMEOUT_FLAG + " 초");
                                outputMSG_form = "S000";

                                Screen_String_code = "S000";
                                Define_Global.isSignCancel_Possible = true;
                                isExternal = true;
                                // isExternal makes the common handling below skip this reply; the
                                // caller is expected to finish with one of the KIOSK approval
                                // methods.
                                timer_Sign.Start();
                            }

                        }
                    }
                    else
                    {
                        // Outside kiosk internal-sign mode the card is read directly and handled
                        // by the block below in the same call.
                        Screen_String = Process_CardReader.port1_proc_cardread(inputmsg2, "1");
                    }

                    // Offsets 5 and 10 each hold a four-character code; the length test keeps both
                    // substrings in range.
                    if ((Screen_String.Length > 22) && (isExternal == false))
                    {
                        if ((Screen_String.Substring(10, 4) == "0000"))
                        {
                            // K990 at offset 5 ends the transaction with code K990 and no PIN or
                            // approval message.
                            if (Screen_String.Substring(5, 4) == "K990")
                            {
                                if (Screen_String.Substring(10, 4) == "0000")
                                {
                                    Screen_String_code = "K990";
                                }
                                else
                                {
                                    Screen_String_code = Screen_String.Substring(10, 4);
                                }
                            }
                            else
                            {
                                // Example: characters 34–45 "       15000" trim to "15000" and
                                // convert to 15000. A non-numeric field makes Convert.ToInt32
                                // throw.
                                string amountText = inputmsg2.Substring(34, 12);
                                amountText = amountText.Trim();

                                int amount = Convert.ToInt32(amountText);

                                security_pin_rc = svkGetPin(amount, 1, rawData);
                

                                // On PIN failure its code is reported, and the reader is
                                // re-initialised and the card ejected before returning, so the next
                                // attempt starts with no card inside.
                                Screen_String_temp = Common_Function.LeftZero_return(security_pin_rc);
                                if (security_pin_rc < 0)
                                {
                                    ADDText(Screen_String_temp);
                                    ADDText("PIN 코드 오류");
                                    Screen_String_code = Screen_String_temp;

                                    Process_CardReader.init_serial();
                                    Process_CardReader.eject_serial();
                                }
                                else
                                {
                                    // Every byte of the buffer, including unused zero bytes,
                                    // becomes part of this string, decoded with the system default
                                    // encoding.
                                    string PinBlocked = System.Text.Encoding.Default.GetString(rawData);

                                    // Return code 8888 keeps the message text alone as the result.
                                    // Any other non-negative code is formatted by LeftZero_return
                                    // and prefixed to that text.
                                    security_pin_rc = Process_Message.msg_010017_040017(inputmsg2, Screen_String, PinBlocked, out Screen_String_code);

                                    Screen_String_temp = Common_Function.LeftZero_return(security_pin_rc);

                                    if (security_pin_rc < 0)
                                    {
                                        ADDText(Screen_String_temp);
                                        Screen_String_code = Screen_String_temp;
                                    }
                                    else if (security_pin_rc == 8888)
                                    {
                                        ADDText(Screen_String_code);
                                    }
                                    else
                                    {
                                        if (Screen_String_code.Substring(18, 4) != "0000")
                                        {
                                        }
                                        // Recorded so incomplite_data can later send it through
                                        // msg_042099.
                                        incomplite_credit = Process_Message.incomplit_proc;
                                        // The combined result, for example the formatted return
                                        // code followed by the response text, becomes
                                        // outputMSG_form at the end of the method.
                                        Screen_String_code = Screen_String_temp + Screen_String_code;
                                    }
                                }
                                
                            }
                        }
                        else if (Screen_String.Substring(10, 4) == "K004")
                        {
                            Define_Global.isCardRead_Possible = false;
                            if (Define_Global.g_LOG_FLAG == "Y")
                            {
                                log.write_file_string(1, "MS카드리딩시작(FALL-BACK)");
                            }

                            /* K-KIOSK 여부 확인 */
                            if (Define_Global.g_IS_KIOSK == "Y" && Define_Global.g_INTERNAL_SIGN == "Y")
                            {
                                // Kiosk fall-back: with no stored card data the card is read again
                                // in mode "4"; a good read is stored and the method returns 0 at
                                // once with outputMSG_form set to S000.
                                if (cardData_KIOSK.Length <= 0)
                                {
                                    if (Define_Global.g_LOG_FLAG == "Y")
                                    {
                                        log.write_file_string(1, "MS카드리딩시작(FALL-BACK)");
                                    }

                                    Screen_String = Process_CardReader.port1_proc_cardread(inputmsg2, "4");

                                    if (Screen_String.Length > 22 && Screen_String.Substring(10, 4) == "0000")
                                    {
                                        cardData_KIOSK = Screen_String;
                                        Screen_String = string.Empty;
                                        Process_Security.erase_memory_string(Screen_String);
                                        Define_Global.isSignCancel_Possible = true;
                                        isExternal = true;
                                        timer_Sign.Start();
                                        outputMSG_form = "S000";
                                        // Returning here skips the final assignment of
                                        // outputMSG_form, which is why S000 is written to it just
                                        // above.
                                        return 0;
                                    }
                                }
                                else
                                {
                                    // With card data already stored, the mode "4" read result is
                                    // processed in this call instead of being parked.
                                    Screen_String = Process_CardReader.port1_proc_cardread(inputmsg2, "4");
                                }


                                // Kiosk fall-back approval sends msg_010010_040010, which takes no
                                // PIN block, unlike the chip path.
                                if ((Screen_String.Length > 22) && (isExternal == false))
                                {
                                    if ((Screen_String.Substring(10, 4) == "0000"))
                                    {
                                        if (Screen_String.Substring(5, 4) == "K990")
                                        {
                                            if (Screen_String.Substring(10, 4) == "0000")
                                            {
                                                Screen_String_code = "K990";
                                            }
                                            else
                                            {
                                                Screen_String_code = Screen_String.Substring(10, 4);
                                            }
                                        }
                                        else
                                        {
                                            
                                            security_pin_rc = Process_Message.msg_010010_040010(inputmsg2, Screen_String, out Screen_String_code);

                                            Screen_String_temp = Common_Function.LeftZero_return(security_pin_rc);

                                            // A negative code replaces the result with the
                                            // formatted code alone; 8888 leaves the message text
                                            // from msg_010010_040010 as the result.
                                            if (security_pin_rc < 0)
                                            {
                                                Screen_String_code = Screen_String_temp;
                                            }
                                            else if (security_pin_rc != 8888)
                                            {
                                                if (Screen_String_code.Substring(18, 4) != "0000")
                                                {
                                                }
                                                incomplite_credit = Process_Message.incomplit_proc;
                                                Screen_String_code = Screen_String_temp + Screen_String_code;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A failed read reports its four-character reader code
                                        // from offset 10 as the result.
                                        Screen_String_code = Screen_String.Substring(10, 4);
                                    }
                                }
                                else if(isExternal == false)
                                {
                                    // K997 marks a fall-back reply too short to hold the offset-10
                                    // code.
                                    Screen_String_code = "K997";
                                }
                            
                            }
                            else
                            {
                                ADDText("K004");
                                ADDText("MS 카드 리딩 시작");

                                // Non-kiosk fall-back read; its reply goes through the same PIN
                                // and msg_010017_040017 handling as the chip path.
                                Screen_String = Process_CardReader.port1_proc_cardread(inputmsg2, "4");
                            }

                            // Handles the fall-back reply held in Screen_String: K990 ends the
                            // transaction, "0000" leads to PIN entry and approval, any other code
                            // is reported as is, and a short reply gives K997.
                            if ((Screen_String.Length > 22) && (isExternal == false))
                            {
                                if ((Screen_String.Substring(10, 4) == "0000"))
                                {
                                    if (Screen_String.Substring(5, 4) == "K990")
                                    {
                                        if (Screen_String.Substring(10, 4) == "0000")
                                        {
                                            ADDText("K990");
                                            ADDText("사용자 강제 종료");
                                            Screen_String_code = "K990";
                                        }
                                        else
                                        {
                                            Screen_String_code = Screen_String.Substring(10, 4);
                                        }
                                    }
                                    else
                                    {
                                        string amountText = inputmsg2.Substring(34, 12);
                                        amountText = amountText.Trim();

                                        int amount = Convert.ToInt32(amountText);

                                        // Same amount field and PIN entry as the chip path; a
                                        // negative code re-initialises the reader and ejects the
                                        // card before returning.
                                        security_pin_rc = svkGetPin(amount, 1, rawData);


                                        Screen_String_temp = Common_Function.LeftZero_return(security_pin_rc);
                                        if (security_pin_rc < 0)
                                        {
                                            ADDText(Screen_String_temp);
                                            ADDText("PIN 코드 오류");
                                            Screen_String_code = Screen_String_temp;

                                            Process_CardReader.init_serial();
                                            Process_CardReader.eject_serial();
                                        }
                                        else
                                        {
                                            // The whole 3073-byte buffer is decoded, as in the
                                            // chip path.
                                            string PinBlocked = System.Text.Encoding.Default.GetString(rawData);

                                            security_pin_rc = Process_Message.msg_010017_040017(inputmsg2, Screen_String, PinBlocked, out Screen_String_code);

                                            Screen_String_temp = Common_Function.LeftZero_return(security_pin_rc);

                                            if (security_pin_rc < 0)
                                            {
                                                ADDText(Screen_String_temp);
                                                Screen_String_code = Screen_String_temp;
                                            }
                                            else if (security_pin_rc == 8888)
                                            {
                                                ADDText(Screen_String_code);
                                            }
                                            else
                                            {
                                                if (Screen_String_code.Substring(18, 4) != "0000")
                                                {
                                                }
                                                incomplite_credit = Process_Message.incomplit_proc;
                                                Screen_String_code = Screen_String_temp + Screen_String_code;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The reader's own result code at offset 10 becomes the
                                    // transaction result.
                                    ADDText(Screen_String.Substring(10, 4));
                                    Screen_String_code = Screen_String.Substring(10, 4);
                                }
                            }
                            else
                            {
                                if (isExternal == false)
                                {
                                    
                                    ADDText("K997");
                                    Screen_String_code = "K997";
                                }
                            }
                        }
                    }
                }

                // Not reached by the early return in the kiosk fall-back. For a parked kiosk read
                // this writes S000 again.
                outputMSG_form = Screen_String_code;
            }

            // Holds 0 when no PIN or approval step ran, 70 for the service-code block, or the last
            // return code from svkGetPin or the approval message.
            return security_pin_rc;
        }

        /// <summary>
        /// Second kiosk step after a parked read: it asks for the PIN on the on-screen keypad and
        /// sends msg_010017_040017 with the stored cardData_KIOSK. The card data is cleared only
        /// when the approval message was sent.
        /// </summary>
        public int Unionpay_Approval_KIOSK()
        {
            Process_CardReader Process_CardReader = new Process_CardReader();

            // The request must still be in InputMSG_form from the first step, or be set again with
            // SetInputMessage, before this call.
            string inputmsg2 = InputMSG_form;

            string Screen_String_code = string.Empty;
            string Screen_String = string.Empty;
            string Screen_String_temp = string.Empty;

            int security_pin_rc = 0;

            Common_Function Common_Function = new Common_Function();
            Process_Security Process_Security = new Process_Security();
            Process_Message Process_Message = new Process_Message();

            byte[] rawData = null;
            byte[] rawData1 = new byte[3073];

            string password_out = "";

            // No length check here: a request shorter than 46 characters makes Substring throw.
            string amountText = inputmsg2.Substring(34, 12);
            amountText = amountText.Trim();

            // The converted value is not kept, but a non-numeric amount field still makes this
            // throw before the keypad opens.
            Convert.ToInt32(amountText);

            if (Define_Global.g_IS_KIOSK == "Y")
            {
                // The keypad is modal, so this call blocks until the user confirms or closes it.
                NumKeyPad PINPAD = new NumKeyPad();
                DialogResult PINPAD_result = PINPAD.ShowDialog();

                if (PINPAD_result == DialogResult.OK)
                {
                    rawData = System.Text.Encoding.Default.GetBytes(PINPAD.password.ToString());
                    // rawData carries the typed digits with their byte length; the native call
                    // writes the PIN block into rawData1, which is then decoded as a whole.
                    security_pin_rc = svkGetPinKIOSK(1, rawData.Length, rawData, rawData1);

                    password_out = System.Text.Encoding.Default.GetString(rawData1);
                }

                else if (PINPAD_result == DialogResult.Cancel)
                {
                    // Cancel and any other dialog result both set -4, code K990 and rc_form 4,
                    // then re-initialise the reader and eject the card.
                    security_pin_rc = -4;


                    ADDText("K990");
                    ADDText("사용자 강제 종료");

                    Screen_String_code = "K990";
                    rc_form = 4;
                    Process_CardReader.init_serial();
                    Process_CardReader.eject_serial();

                }
                else
                {
                    security_pin_rc = -4;

                    Screen_String_code = "K990";
                    rc_form = 4;

                    Process_CardReader.init_serial();
                    Process_CardReader.eject_serial();

                }
            }

            // Any negative code, from the keypad or from svkGetPinKIOSK, ends here. The reader is
            // reset and the card ejected, while outputMSG_form and cardData_KIOSK are left as they
            // were.
            if (security_pin_rc < 0)
            {
                ADDText(Screen_String_temp);
                ADDText("PIN 코드 오류");
                Screen_String_code = Screen_String_temp;
                Process_CardReader.init_serial();
                Process_CardReader.eject_serial();
            }
            else
            {
                // When g_IS_KIOSK is not "Y" no keypad is shown, the code stays 0 and this call
                // runs with an empty password_out.
                security_pin_rc = Process_Message.msg_010017_040017(inputmsg2, cardData_KIOSK, password_out, out Screen_String_code);

                Screen_String_temp = Common_Function.LeftZero_return(security_pin_rc);

                if (security_pin_rc < 0)
                {
                    ADDText(Screen_String_temp);
                    Screen_String_code = Screen_String_temp;
                }
                else if (security_pin_rc == 8888)
                {
                    ADDText(Screen_String_code);
                }
                else
                {
                    if (Screen_String_code.Substring(18, 4) != "0000")
                    {
                    }
                    incomplite_credit = Process_Message.incomplit_proc;
                    ADDText(Screen_String_temp + Screen_String_code);
                    Screen_String_code = Screen_String_temp + Screen_String_code;
                }

                // The stored card data is erased and emptied whatever the approval outcome, so the
                // next Unionpay_Approval reads a new card.
                Process_Security.erase_memory_string(cardData_KIOSK);
                cardData_KIOSK = string.Empty;

                isPossible = true;

                // Clearing this flag ends the window opened when the card data was stored.
                Define_Global.isSignCancel_Possible = false;
                // outputMSG_form and rc_form are both set on this path, so GetoutputMessage and
                // Getrc agree after it.
                outputMSG_form = Screen_String_code;
                rc_form = security_pin_rc;
            }

            return security_pin_rc;
        }

        /// <summary>
        /// Second kiosk step when the transaction needs a signature instead of a PIN: it sends
        /// msg_010010_040010 with the stored card data and then wipes that data.
        /// </summary>
        public int Unionpay_Approval_KIOSK_INTERNAL_SIGN()
        {
            string Screen_String_code = string.Empty;
            string Screen_String = string.Empty;
            string Screen_String_temp = string.Empty;

            int security_pin_rc = 0;

            Common_Function Common_Function = new Common_Function();
            Process_Security Process_Security = new Process_Security();
            Process_Message Process_Message = new Process_Message();

            // Stops the timer started when the card data was parked, before the approval message
            // is sent.
            timer_Sign.Stop();

            ADDText("S100");
            ADDText("외부 서명 입력 완료");

            // Uses the card data stored by Unionpay_Approval or SetCCKIOSKText; if it is empty,
            // msg_010010_040010 receives an empty card string.
            security_pin_rc = Process_Message.msg_010010_040010(InputMSG_form, cardData_KIOSK, out Screen_String_code);
            Screen_String_temp = Common_Function.LeftZero_return(security_pin_rc);

            if (security_pin_rc < 0)
            {
                ADDText(Screen_String_temp);
                Screen_String_code = Screen_String_temp;
            }
            else if (security_pin_rc == 8888)
            {
                ADDText(Screen_String_code);
            }
            else
            {
                if (Screen_String_code.Substring(18, 4) != "0000")
                {
                }
                incomplite_credit = Process_Message.incomplit_proc;
                ADDText(Screen_String_temp + Screen_String_code);
                Screen_String_code = Screen_String_temp + Screen_String_code;
            }

            // The card data is wiped after every outcome here, including a negative return code.
            Process_Security.erase_memory_string(cardData_KIOSK);
            cardData_KIOSK = string.Empty;

            isPossible = true;

            Define_Global.isSignCancel_Possible = false;
            outputMSG_form = Screen_String_code;
            rc_form = security_pin_rc;
            // Started only after outputMSG_form and rc_form hold the final result.
            timer_End.Start();

            return security_pin_rc;
        }

        /// <summary>
        /// Sets the stored card data directly, so the KIOSK approval methods can run without a card
        /// read in Unionpay_Approval.
        /// </summary>
        public void SetCCKIOSKText(string Text)
        {
            cardData_KIOSK = Text;
        }

        /// <summary>
        /// Replaces the request read by Unionpay_Approval and both KIOSK methods; its amount must
        /// sit at characters 34 to 45.
        /// </summary>
        public void SetInputMessage(string InputText)
        {
            InputMSG_form = InputText;
        }
    }
}
