/*
 * Shows a borderless, round-cornered window and runs one cash IC card approval inside it as soon
 * as it is constructed. The approval first asks for a terminal key with a K920 message and sends
 * the 01005B host request. It then reads the card through the serial reader and classifies the
 * read by codes at fixed offsets. For card types 3 and 4 it collects a PIN, from the on-screen
 * keypad in kiosk mode or from the native svkGetPin otherwise, and exchanges K150, K170 and the
 * final approval message. Progress lines go to MSGBox, and the result is kept in outputMSG_form
 * and rc_form for callers to read through the getters. Once the result is set, a one-second timer
 * closes the window, so callers must read the result before then.
 */
namespace TalveRel
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Timers;
    using System.Windows.Forms;

    /// <summary>
    /// The window both drives the approval and holds its outcome. Getrc and GetoutputMessage expose
    /// the code and message of the last approval or of a Cancel click.
    /// </summary>
    public class CashCard : Form
    {
        /// <summary>
        /// Raised only by the Cancel button, with the button itself as the argument.
        /// </summary>
        public event FormSendDataHandler FormSendEvent;

        /// <summary>
        /// The constructor does not return until the whole approval has finished, including the
        /// host exchanges, the card read and any PIN dialogs. By then timer_End is already running,
        /// so the caller has about one second before the form closes itself.
        /// </summary>
        public CashCard(string inputmsg)
        {
            InitializeComponent();

            // Making Round Type
            this.Region = Region.FromHrgn(CreateRoundRectRgn(0, 0, Width, Height, 20, 20));

            // Image Setting
            pictureBox_Logo.Image = Properties.Resources.Logo;

            // Back color Setting
            pictureBox_Logo.BackColor = Color.White;
            label_Card.BackColor = Color.White;
            label_CardMonth.BackColor = Color.White;
            label_Amount.BackColor = Color.White;
            label_Month.BackColor = Color.White;
            button_OK.BackColor = Color.White;
            button_Cancel.BackColor = Color.White;

            // One tick of 1000 ms, so Close runs about one second after any path in
            // CashCard_Approval starts the timer.
            timer_End.Interval = 1000;
            timer_End.Elapsed += timer_End_Elapsed;
            timer_End.SynchronizingObject = this;

            // Show creates the window handle before the approval runs; the timer's Elapsed is
            // marshalled through this form and needs that handle. The form then stays minimized,
            // behind other windows and out of the taskbar, while wait_form and NumKeyPad appear on
            // their own.
            Show();
            TopMost = false;
            SendToBack();
            WindowState = FormWindowState.Minimized;
            ShowInTaskbar = false;

            // Must be set before the next line, because CashCard_Approval reads its input from
            // InputMSG_form rather than from a parameter.
            InputMSG_form = inputmsg;
            // Keeps the constructor's approval result so Getrc can report it.
            rc_form = CashCard_Approval();
        }

        /// <summary>
        /// Draws a 10-pixel DodgerBlue solid border on all four sides, since the form has no system
        /// frame.
        /// </summary>
        private void CashCard_Paint(object sender, PaintEventArgs e) => ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.DodgerBlue, 10, ButtonBorderStyle.Solid, Color.DodgerBlue, 10, ButtonBorderStyle.Solid, Color.DodgerBlue, 10, ButtonBorderStyle.Solid, Color.DodgerBlue, 10, ButtonBorderStyle.Solid);

        /// <summary>
        /// Drags the borderless window. mCurrentPosition holds the negated press point, so the form
        /// moves by the pointer's offset from that point. For example, a press at (30,40) stores
        /// (-30,-40), and a move event at (35,42) shifts the form by (5,2).
        /// </summary>
        private void CashCard_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseMove Event
            if (e.Button == MouseButtons.Left)
                Location = new Point(Location.X + (mCurrentPosition.X + e.X), Location.Y + (mCurrentPosition.Y + e.Y));
        }

        /// <summary>
        /// Remembers where inside the form the left button went down, negated, for
        /// CashCard_MouseMove.
        /// </summary>
        private void CashCard_MouseDown(object sender, MouseEventArgs e)
        {
            // MouseDown Event
            if (e.Button == MouseButtons.Left)
                mCurrentPosition = new Point(-e.X, -e.Y);
        }

        /// <summary>
        /// Only later approvals see this value, such as one started by the OK button. The
        /// constructor has already consumed its own input.
        /// </summary>
        public void SetInputMessage(string InputText) => InputMSG_form = InputText;

        /// <summary>
        /// Returns the response text stored by the last approval or by a Cancel click ("S054").
        /// </summary>
        public string GetoutputMessage() => outputMSG_form;

        /// <summary>
        /// Returns the code stored by the last approval or by a Cancel click (54).
        /// </summary>
        public int Getrc() => rc_form;

        /// <summary>
        /// Elapsed is raised on the window's thread, because timer_End's SynchronizingObject is the
        /// window.
        /// </summary>
        private void timer_End_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer repeats by default. Without this Stop, Elapsed would fire again
            // every second and call Close on a closed form.
            timer_End.Stop();

            Close();
        }

        /// <summary>
        /// Every exit starts timer_End and ejects the card, and the returned code equals rc_form.
        /// The K920 code in rc carries through to the end when no later step replaces it. For
        /// example, input that is not 102 characters returns the K920 code with an empty output
        /// message.
        /// </summary>
        public int CashCard_Approval()
        {
            string input_proc_cashIC = InputMSG_form;
            string responseMsg = string.Empty;
            string cardReadData = string.Empty;
            string rcText = string.Empty;
            int rc = 0;
            Common_Function function = new Common_Function();
            Process_CardReader reader = new Process_CardReader();
            Process_Security security = new Process_Security();
            Process_Message message = new Process_Message();
            string signInfo = string.Empty;
            // The K920 exchange always runs, even when the card-read flag below sends the method
            // straight to the K082 branch.
            rc = message.msg_K920("K920" + Define_Global.g_TERMINAL_NUMBER, 1, out signInfo);
            // The terminal key is the 16 characters after a 4-character prefix of the K920 reply.
            // Without it the host request below fails or is refused, and that ends the approval.
            string terminalKey = rc == 0 ? signInfo.Substring(4, 16) : string.Empty;
            // Define_Global.isCardRead_Possible gates the whole card path. It is cleared here and
            // nothing in this method sets it back, so a later call takes the K082 branch unless
            // other code sets the flag again.
            if (Define_Global.isCardRead_Possible)
            {
                Define_Global.isCardRead_Possible = false;
                // Only a 102-character input starts a card transaction. Any other length skips
                // straight to the card-data wipe with an empty response.
                if (input_proc_cashIC.Length == 102)
                {
                    ADDText("K081");
                    ADDText("IC 카드 리딩 시작");
                    log.write_file_string(1, "IC카드리딩시작");
                    string pProc_Cash_IC = input_proc_cashIC;
                    // The wait form is shown only for the duration of the 01005B host call and is
                    // closed right after it.
                    wait_form form = new wait_form();
                    form.Show();
                    form.BringToFront();
                    rc = message.msg_01005B(input_proc_cashIC, terminalKey, out responseMsg);
                    rcText = function.LeftZero_return(rc);
                    form.Close();
                    if (rc < 0)
                    {
                        ADDText(rcText);
                        ADDText("IC 카드 거래 실패");
                        outputMSG_form = rcText;
                        rc_form = rc;
                        // This early return skips the card-data wipe at the end of the method;
                        // no card has been read yet.
                        timer_End.Start();
                        // On both early returns the card is ejected, but the serial port is not
                        // re-initialised, unlike the PIN failure paths.
                        reader.eject_serial();
                        return rc;
                    }
                    // 8888: the host refused, and its reply is the result.
                    if (rc == 8888)
                    {
                        ADDText(responseMsg);
                        ADDText("IC 카드 거래 실패");
                        outputMSG_form = responseMsg;
                        rc_form = rc;
                        timer_End.Start();
                        reader.eject_serial();
                        return rc;
                    }
                    // From here on, the host reply is the working message. The card read and the
                    // amount at offset 140 both come from it, so the reply must hold at least 152
                    // characters.
                    pProc_Cash_IC = responseMsg;
                    cardReadData = reader.port1_proc_cashIC_read(pProc_Cash_IC, "1");
                    string cardType = "";
                    byte[] bytes = null;
                    // First pass over the read. An empty read, a "0051" read, or one that starts
                    // with "YYYY" is a read failure (rc 997).
                    if (cardReadData == "0051" || (cardReadData == "" || (cardReadData.Substring(0, 4) == "YYYY")))
                    {
                        ADDText("K997");
                        ADDText("카드 리딩 실패");
                        responseMsg = "K997";
                        rc = 997;
                    }
                    else if (cardReadData.Length >= 22)
                    {
                        // The card type is the single character at offset 14, and it is set only
                        // when offset 5 holds K140. The type branches in the second pass depend on
                        // it.
                        if (cardReadData.Substring(5, 4) == "K140")
                        {
                            cardType = cardReadData.Substring(14, 1);
                        }
                        else if (cardReadData.Substring(5, 4) == "K990")
                        {
                            if (cardReadData.Substring(10, 4) == "0000")
                            {
                                ADDText("K990");
                                ADDText("사용자 강제 종료");
                                responseMsg = "K990";
                                rc = 990;
                            }
                            else
                            {
                                ADDText("K997");
                                ADDText("카드 리딩 실패");
                                responseMsg = "K997";
                                rc = 997;
                            }
                        }
                        else
                        {
                            ADDText("K997");
                            ADDText("카드 리딩 실패");
                            responseMsg = "K997";
                            rc = 997;
                        }
                    }
                    // This second pass classifies the read again. A "0051" read therefore logs
                    // both the failure text above and the cancel text here, and ends with
                    // responseMsg "K083" and rc 83.
                    if ((cardReadData != "") && !(cardReadData.Substring(0, 4) == "YYYY"))
                    {
                        if (cardReadData == "0051")
                        {
                            ADDText("K083");
                            ADDText("카드 리딩 취소");
                            responseMsg = "K083";
                            rc = 83;
                        }
                        else if (cardReadData.Length >= 22)
                        {
                            // The K005 check at offset 10 comes before the code at offset 5 and
                            // overrides the first pass. For example, a read with an unrecognised
                            // code at offset 5 first gets rc 997, then rc 5 here.
                            if (cardReadData.Substring(10, 4) == "K005")
                            {
                                ADDText("K005");
                                ADDText("IC 카드 제거 해주세요");
                                responseMsg = "K005";
                                rc = 5;
                            }
                            else if (cardReadData.Substring(5, 4) == "K990")
                            {
                                // Repeats the first pass's K990 test, so a K990 read writes its
                                // log lines to MSGBox twice.
                                if (cardReadData.Substring(10, 4) == "0000")
                                {
                                    ADDText("K990");
                                    ADDText("사용자 강제 종료");
                                    responseMsg = "K990";
                                    rc = 990;
                                }
                                else
                                {
                                    ADDText("K997");
                                    ADDText("카드 리딩 실패");
                                    responseMsg = "K997";
                                    rc = 997;
                                }
                            }
                            else if (cardReadData.Substring(5, 4) == "K140")
                            {
                                // Type 3: one PIN entry, a K150 exchange with the PIN block, then
                                // the approval message.
                                if (cardType == "3")
                                {
                                    string pinBlock = "";
                                    // GetString on the whole 3073-byte buffer yields
                                    // 3073 characters, with trailing NUL characters wherever the
                                    // native call wrote less.
                                    byte[] workBuffer = new byte[3073];
                                    byte[] outBuffer = new byte[3073];
                                    Array.Clear(workBuffer, 0, workBuffer.Length);
                                    Array.Clear(outBuffer, 0, outBuffer.Length);
                                    // The amount is the 12 characters at offset 140 of the host
                                    // reply, trimmed.
                                    string amountText = pProc_Cash_IC.Substring(140, 12);
                                    amountText = amountText.Trim();
                                    // The parsed value is not kept. The call only makes a blank,
                                    // non-numeric or out-of-range amount throw FormatException or
                                    // OverflowException before any PIN prompt.
                                    Convert.ToInt32(amountText.Trim());
                                    // Kiosk mode needs both flags to be "Y". It then takes the PIN
                                    // from the on-screen keypad instead of the native PIN device
                                    // call.
                                    if ((Define_Global.g_IS_KIOSK == "Y") && (Define_Global.g_INTERNAL_SIGN == "Y"))
                                    {
                                        NumKeyPad pad = new NumKeyPad();
                                        DialogResult result = pad.ShowDialog();
                                        if (result == DialogResult.OK)
                                        {
                                            bytes = Encoding.Default.GetBytes(pad.password.ToString());
                                            // Passes type 2 and the keypad bytes to the native
                                            // call. Its output buffer is then read back as a
                                            // 3073-character string.
                                            rc = svkGetPinKIOSK(2, bytes.Length, bytes, outBuffer);
                                            pinBlock = Encoding.Default.GetString(outBuffer);
                                        }
                                        else if (result == DialogResult.Cancel)
                                        {
                                            // rc -4 also triggers the rc < 0 branch below. That
                                            // branch logs rcText, replaces responseMsg "K990" with
                                            // it, and resets and ejects the reader again. The
                                            // final rc_form = rc then turns the 4 set here into
                                            // -4.
                                            rc = -4;
                                            ADDText("K990");
                                            ADDText("사용자 강제 종료");
                                            responseMsg = "K990";
                                            rc_form = 4;
                                            reader.init_serial();
                                            reader.eject_serial();
                                        }
                                        else
                                        {
                                            // Any dialog result other than OK or Cancel behaves
                                            // like Cancel but logs nothing here.
                                            rc = -4;
                                            responseMsg = "K990";
                                            rc_form = 4;
                                            reader.init_serial();
                                            reader.eject_serial();
                                        }
                                    }
                                    else
                                    {
                                        // Without kiosk mode, the native call gets the amount as
                                        // an Int32 and fills outBuffer itself.
                                        rc = svkGetPin(Convert.ToInt32(amountText.Trim()), 2, outBuffer);
                                        pinBlock = Encoding.Default.GetString(outBuffer);
                                    }
                                    rcText = function.LeftZero_return(rc);
                                    if (rc < 0)
                                    {
                                        ADDText(rcText);
                                        ADDText("PIN 코드 오류");
                                        responseMsg = rcText;
                                        reader.init_serial();
                                        reader.eject_serial();
                                    }
                                    else
                                    {
                                        // Both buffers are cleared only after the PIN block has
                                        // been copied into a string.
                                        Array.Clear(workBuffer, 0, workBuffer.Length);
                                        Array.Clear(outBuffer, 0, outBuffer.Length);
                                        rc = message.msg_K150(pProc_Cash_IC, pinBlock, out responseMsg);
                                        pinBlock = responseMsg;
                                        rcText = function.LeftZero_return(rc);
                                        if (rc < 0)
                                        {
                                            ADDText(rcText);
                                            ADDText("K150 : PIN 코드 오류");
                                            responseMsg = rcText;
                                        }
                                        else
                                        {
                                            // The approval is sent with the original input, not the
                                            // host reply.
                                            rc = message.msg_010050_040050(input_proc_cashIC, responseMsg, terminalKey, out responseMsg);
                                            rcText = function.LeftZero_return(rc);
                                            if (rc < 0)
                                            {
                                                ADDText(rcText);
                                                ADDText("IC 거래 실패");
                                                responseMsg = rcText;
                                            }
                                            else if (rc == 8888)
                                            {
                                                // On 8888 the host reply stays in responseMsg as the
                                                // result, without the rcText prefix.
                                                ADDText(responseMsg);
                                                ADDText("IC 거래 실패");
                                            }
                                            else
                                            {
                                                ADDText(rcText + responseMsg);
                                                // A type 3 success is reported as rcText followed by
                                                // the host reply.
                                                responseMsg = rcText + responseMsg;
                                            }
                                        }
                                    }
                                }
                                else if (cardType == "4")
                                {
                                    // input_aid holds each buffer in turn: the first PIN output,
                                    // the K150 account list, the account selection and the second
                                    // PIN output.
                                    string input_aid = "";
                                    StringBuilder builder = new StringBuilder();
                                    byte[] workBuffer = new byte[3073];
                                    byte[] outBuffer = new byte[3073];
                                    Array.Clear(workBuffer, 0, workBuffer.Length);
                                    Array.Clear(outBuffer, 0, outBuffer.Length);
                                    string amountText = pProc_Cash_IC.Substring(140, 12);
                                    amountText = amountText.Trim();
                                    Convert.ToInt32(amountText.Trim());
                                    if ((Define_Global.g_IS_KIOSK == "Y") && (Define_Global.g_INTERNAL_SIGN == "Y"))
                                    {
                                        NumKeyPad pad2 = new NumKeyPad();
                                        DialogResult result2 = pad2.ShowDialog();
                                        if (result2 == DialogResult.OK)
                                        {
                                            bytes = Encoding.Default.GetBytes(pad2.password.ToString());
                                            rc = svkGetPinKIOSK(2, bytes.Length, bytes, outBuffer);
                                            input_aid = Encoding.Default.GetString(outBuffer);
                                        }
                                        else if (result2 == DialogResult.Cancel)
                                        {
                                            rc = -4;
                                            ADDText("K990");
                                            ADDText("사용자 강제 종료");
                                            responseMsg = "K990";
                                            rc_form = 4;
                                            reader.init_serial();
                                            reader.eject_serial();
                                        }
                                        else
                                        {
                                            // Unlike the Cancel branch, this leaves responseMsg
                                            // unchanged until the rc < 0 branch below replaces it
                                            // with rcText.
                                            rc = -4;
                                            rc_form = 4;
                                            reader.init_serial();
                                            reader.eject_serial();
                                        }
                                    }
                                    else
                                    {
                                        rc = svkGetPin(Convert.ToInt32(amountText.Trim()), 2, outBuffer);
                                        input_aid = Encoding.Default.GetString(outBuffer);
                                    }
                                    // Type 4: PIN, a K150 account list, an account choice through
                                    // svkGetAccount, a K170 message, a second PIN, a second K150,
                                    // then the approval message.
                                    rcText = function.LeftZero_return(rc);
                                    // After a failed PIN entry nothing more is sent.
                                    if (rc < 0)
                                    {
                                        ADDText(rcText);
                                        ADDText("단말기 개시 거래 후 거래 요망");
                                        responseMsg = rcText;
                                        reader.init_serial();
                                        reader.eject_serial();
                                    }
                                    else
                                    {
                                        rc = message.msg_K150(pProc_Cash_IC, input_aid, out responseMsg);
                                        // Drops the first 6 characters of the K150 reply.
                                        // Characters 4 and 5 of that reply are read below as the
                                        // entry count.
                                        input_aid = responseMsg.Substring(6, responseMsg.Length - 6);
                                        rcText = function.LeftZero_return(rc);
                                        if (rc < 0)
                                        {
                                            ADDText(rcText);
                                            ADDText("K150 : PIN 코드 오류");
                                            responseMsg = rcText;
                                        }
                                        // The count is two decimal digits at offset 4. For
                                        // example, "02" means two 16-character entries follow the
                                        // 6-character header.
                                        string countText = responseMsg.Substring(4, 2);
                                        int count = Convert.ToInt32(countText);
                                        for (int j = 0; j < count; j++)
                                        {
                                            // Each entry is followed by an 'A'. With a count of 2
                                            // this gives 34 characters, with 'A' at indexes 16 and
                                            // 33.
                                            builder.Append(input_aid.Substring(j * 16, 16) + 'A');
                                        }
                                        byte[] input_account = Encoding.Default.GetBytes(builder.ToString());
                                        // Scans all 17 × count bytes and turns every 'A' byte into
                                        // 30, including any 'A' inside an entry, not just the
                                        // separators.
                                        for (int k = 0; k < (16 * count) + count; k++)
                                        {
                                            if (input_account[k] == 0x41)
                                            {
                                                input_account[k] = 30;
                                            }
                                        }
                                        // Calls svkGetAccount with the amount, type 3, the
                                        // separated account list and outBuffer, whose contents
                                        // become the selection read below.
                                        rc = svkGetAccount(Convert.ToInt32(amountText.Trim()), 3, input_account, outBuffer);
                                        rcText = function.LeftZero_return(rc);
                                        if (rc < 0)
                                        {
                                            ADDText(rcText);
                                            ADDText("계좌 정보 입력 오류");
                                            responseMsg = rcText;
                                        }
                                        input_aid = Encoding.Default.GetString(outBuffer);
                                        // The AID index is the single character at offset 1 of the
                                        // svkGetAccount output.
                                        string aidIndex = input_aid.Substring(1, 1);
                                        rc = message.msg_K170(aidIndex, out responseMsg);
                                        rcText = function.LeftZero_return(rc);
                                        if (rc < 0)
                                        {
                                            ADDText(rcText);
                                            ADDText("K170 : AID 정보 입력 오류");
                                            responseMsg = rcText;
                                        }
                                        // A second PIN entry, with the same kiosk and non-kiosk
                                        // paths as the first.
                                        if ((Define_Global.g_IS_KIOSK == "Y") && (Define_Global.g_INTERNAL_SIGN == "Y"))
                                        {
                                            NumKeyPad pad3 = new NumKeyPad();
                                            DialogResult result3 = pad3.ShowDialog();
                                            if (result3 == DialogResult.OK)
                                            {
                                                bytes = Encoding.Default.GetBytes(pad3.password.ToString());
                                                rc = svkGetPinKIOSK(2, bytes.Length, bytes, outBuffer);
                                                input_aid = Encoding.Default.GetString(outBuffer);
                                            }
                                            else if (result3 == DialogResult.Cancel)
                                            {
                                                rc = -4;
                                                ADDText("K990");
                                                ADDText("사용자 강제 종료");
                                                responseMsg = "K990";
                                                rc_form = 4;
                                                reader.init_serial();
                                                reader.eject_serial();
                                            }
                                            else
                                            {
                                                rc = -4;
                                                responseMsg = "K990";
                                                rc_form = 4;
                                                reader.init_serial();
                                                reader.eject_serial();
                                            }
                                        }
                                        else
                                        {
                                            rc = svkGetPin(Convert.ToInt32(amountText.Trim()), 2, outBuffer);
                                            input_aid = Encoding.Default.GetString(outBuffer);
                                        }
                                        rcText = function.LeftZero_return(rc);
                                        if (rc < 0)
                                        {
                                            ADDText(rcText);
                                            ADDText("PIN 정보 입력 오류");
                                            responseMsg = rcText;
                                            reader.init_serial();
                                            reader.eject_serial();
                                        }
                                        else
                                        {
                                            input_aid = Encoding.Default.GetString(outBuffer);
                                            // The second K150 exchange carries the new PIN output,
                                            // and its reply feeds the approval message.
                                            rc = message.msg_K150(pProc_Cash_IC, input_aid, out responseMsg);
                                            rcText = function.LeftZero_return(rc);
                                            if (rc < 0)
                                            {
                                                ADDText(rcText);
                                                ADDText("PIN 응답 오류");
                                                responseMsg = rcText;
                                            }
                                            else
                                            {
                                                input_aid = responseMsg;
                                                rc = message.msg_010050_040050(input_proc_cashIC, responseMsg, terminalKey, out responseMsg);
                                                rcText = function.LeftZero_return(rc);
                                                // A type 4 result is the bare reply, with no rcText
                                                // prefix, and 8888 is not handled separately here.
                                                ADDText(responseMsg);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An unrecognised code at offset 5 sets only the message. rc keeps
                                // the 997 set in the first pass.
                                ADDText("K997");
                                ADDText("카드 리딩 실패");
                                responseMsg = "K997";
                            }
                        }
                    }
                }
                // The card data is erased on every path through the card branch. Only the two
                // early returns skip this step.
                log.write_file_string(1, "데이타 삭제 시작[CARD DATA]");
                security.erase_memory_string(cardReadData);
                log.write_file_string(1, "데이타 삭제 완료[CARD DATA]");
                this.isPossible = true;
            }
            else
            {
                // K082 ("명령 처리중...", command in progress) is the answer whenever the card-read
                // flag is already cleared.
                ADDText("K082");
                ADDText("명령 처리중...");
                responseMsg = "K082";
            }
            this.isPossible = true;
            // The response message is stored for GetoutputMessage on both the card path and the
            // K082 path.
            outputMSG_form = responseMsg;
            // Replaces any rc_form set in the branches above, so Getrc reports rc: the last
            // exchange's code, or the code of the card read that ended the approval.
            rc_form = rc;
            // Starting the timer schedules Close one second later, and the card is ejected on
            // every normal exit.
            timer_End.Start();
            reader.eject_serial();
            return rc_form;
        }

        /// <summary>
        /// Each call adds one line to MSGBox, ending with CRLF, so codes and their messages appear
        /// as consecutive lines.
        /// </summary>
        public void ADDText(string Text)
        {
            Text = Text + "\r\n";
            MSGBox.AppendText(Text);
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            // 54 is paired with "S054". Cancel neither closes the form nor stops an
            // approval. Invoking FormSendEvent with no subscriber throws NullReferenceException.
            rc_form = 54;
            outputMSG_form = "S054";
            FormSendEvent(sender);
        }

        /// <summary>
        /// Runs a new approval with the current InputMSG_form. The same card-read flag gate
        /// applies, so if the flag is still cleared this ends in the K082 branch.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            rc_form = CashCard_Approval();
        }

        protected override void Dispose(bool disposing) 
        { if (disposing && (components != null)) { components.Dispose(); } base.Dispose(disposing);
        }

        /// <summary>
        /// The 400 × 500 client size set here matches the Width and Height the constructor uses for
        /// the rounded region. MSGBox is the log box that ADDText writes to.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CashCard));
            MSGBox = new TextBox();
            pictureBox_Logo = new PictureBox();
            button_OK = new Button();
            button_Cancel = new Button();
            textBox_Month = new TextBox();
            textBox_Amount = new TextBox();
            textBox_CardMonth = new TextBox();
            textBox_Card = new TextBox();
            label_CardMonth = new Label();
            label_Month = new Label();
            label_Amount = new Label();
            label_Card = new Label();
            label1 = new Label();
            ((ISupportInitialize)pictureBox_Logo).BeginInit();
            SuspendLayout();
            MSGBox.Location = new Point(0x16, 0xc4);
            MSGBox.Multiline = true;
            MSGBox.Name = "MSGBox";
            MSGBox.Size = new Size(0x164, 200);
            MSGBox.TabIndex = 0x17;
            pictureBox_Logo.Location = new Point(0x15, 15);
            pictureBox_Logo.Name = "pictureBox_Logo";
            pictureBox_Logo.Size = new Size(180, 0x37);
            pictureBox_Logo.TabIndex = 0x16;
            pictureBox_Logo.TabStop = false;
            button_OK.Font = new Font("돋움", 24f, FontStyle.Bold);
            button_OK.Location = new Point(0xac, 0x198);
            button_OK.Name = "button_OK";
            button_OK.Size = new Size(100, 0x4b);
            button_OK.TabIndex = 0x15;
            button_OK.Text = "승인";
            button_OK.UseVisualStyleBackColor = true;
            button_OK.Click += new EventHandler(button_OK_Click);
            button_Cancel.Font = new Font("돋움", 24f, FontStyle.Bold);
            button_Cancel.Location = new Point(0x116, 0x198);
            button_Cancel.Name = "button_Cancel";
            button_Cancel.Size = new Size(100, 0x4b);
            button_Cancel.TabIndex = 20;
            button_Cancel.Text = "취소";
            button_Cancel.UseVisualStyleBackColor = true;
            button_Cancel.Click += new EventHandler(button_Cancel_Click);
            textBox_Month.Location = new Point(0x4f, 0x9d);
            textBox_Month.Name = "textBox_Month";
            textBox_Month.Size = new Size(0x86, 0x15);
            textBox_Month.TabIndex = 0x13;
            textBox_Amount.Location = new Point(0x4f, 130);
            textBox_Amount.Name = "textBox_Amount";
            textBox_Amount.Size = new Size(0xad, 0x15);
            textBox_Amount.TabIndex = 0x12;
            textBox_CardMonth.Location = new Point(0x4f, 0x69);
            textBox_CardMonth.Name = "textBox_CardMonth";
            textBox_CardMonth.Size = new Size(0x86, 0x15);
            textBox_CardMonth.TabIndex = 0x11;
            textBox_Card.Location = new Point(0x4f, 0x4f);
            textBox_Card.Name = "textBox_Card";
            textBox_Card.Size = new Size(0x12b, 0x15);
            textBox_Card.TabIndex = 0x10;
            label_CardMonth.AutoSize = true;
            label_CardMonth.Location = new Point(20, 0x6c);
            label_CardMonth.Name = "label_CardMonth";
            label_CardMonth.Size = new Size(0x35, 12);
            label_CardMonth.TabIndex = 15;
            label_CardMonth.Text = "유효기간";
            label_Month.AutoSize = true;
            label_Month.Location = new Point(20, 160);
            label_Month.Name = "label_Month";
            label_Month.Size = new Size(0x35, 12);
            label_Month.TabIndex = 14;
            label_Month.Text = "할      부";
            label_Amount.AutoSize = true;
            label_Amount.Location = new Point(20, 0x85);
            label_Amount.Name = "label_Amount";
            label_Amount.Size = new Size(0x35, 12);
            label_Amount.TabIndex = 13;
            label_Amount.Text = "금      액";
            label_Card.AutoSize = true;
            label_Card.Location = new Point(20, 0x52);
            label_Card.Name = "label_Card";
            label_Card.Size = new Size(0x35, 12);
            label_Card.TabIndex = 12;
            label_Card.Text = "카드번호";
            label1.AutoSize = true;
            label1.Font = new Font("돋움", 24f, FontStyle.Bold, GraphicsUnit.Point, 0x81);
            label1.Location = new Point(0xcf, 0x26);
            label1.Name = "label1";
            label1.Size = new Size(0x72, 0x20);
            label1.TabIndex = 0x18;
            label1.Text = "현금IC";
            AutoScaleDimensions = new SizeF(7f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new Size(400, 500);
            Controls.Add(label1);
            Controls.Add(MSGBox);
            Controls.Add(pictureBox_Logo);
            Controls.Add(button_OK);
            Controls.Add(button_Cancel);
            Controls.Add(textBox_Month);
            Controls.Add(textBox_Amount);
            Controls.Add(textBox_CardMonth);
            Controls.Add(textBox_Card);
            Controls.Add(label_CardMonth);
            Controls.Add(label_Month);
            Controls.Add(label_Amount);
            Controls.Add(label_Card);
            FormBorderStyle = FormBorderStyle.None;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "CashCard";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "CashCard";
            TopMost = false;
            Paint += new PaintEventHandler(CashCard_Paint);
            MouseDown += new MouseEventHandler(CashCard_MouseDown);
            MouseMove += new MouseEventHandler(CashCard_MouseMove);
            ((ISupportInitialize)pictureBox_Logo).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private IContainer components;
        private TextBox MSGBox;
        private PictureBox pictureBox_Logo;
        private Button button_OK;
        private Button button_Cancel;
        private TextBox textBox_Month;
        private TextBox textBox_Amount;
        private TextBox textBox_CardMonth;
        private TextBox textBox_Card;
        private Label label_CardMonth;
        private Label label_Month;
        private Label label_Amount;
        private Label label_Card;
        private Label label1;

        private bool isPossible = true;
        /// <summary>
        /// Input message for the next approval, set by the constructor or by SetInputMessage.
        /// </summary>
        private string InputMSG_form = string.Empty;
        /// <summary>
        /// The last result text, read through GetoutputMessage.
        /// </summary>
        private string outputMSG_form = string.Empty;
        /// <summary>
        /// Starts at -1, but the constructor replaces it with the approval's result before any
        /// caller can read it.
        /// </summary>
        private int rc_form = -1;
        private Process_Log log = new Process_Log();
        private System.Timers.Timer timer_Sign = new System.Timers.Timer();
        /// <summary>
        /// The close timer. It is started at each approval exit and stopped in its own Elapsed
        /// handler.
        /// </summary>
        private System.Timers.Timer timer_End = new System.Timers.Timer();
        /// <summary>
        /// Holds the negated offset of the last left-button press, used for dragging the window.
        /// </summary>
        private Point mCurrentPosition = new Point(0, 0);

        /// <summary>
        /// Native PIN call. It takes the amount as an Int32, a type (2 here) and a buffer it fills
        /// with the PIN output.
        /// </summary>
        [DllImport("SvkPos.dll")]
        public static extern int svkGetPin(int input_amt, int type, byte[] output_msg);
        /// <summary>
        /// Native account call. It takes the amount, a type (3 here), the separated account list
        /// and a buffer for the selection.
        /// </summary>
        [DllImport("SvkPos.dll")]
        public static extern int svkGetAccount(int input_amt, int type, byte[] output_msg, byte[] account);
        /// <summary>
        /// Native kiosk PIN call. It takes a type, the length and bytes of the keypad entry, and an
        /// output buffer.
        /// </summary>
        [DllImport("SvkPos.dll")]
        public static extern int svkGetPinKIOSK(int type, int passwd_raw_len, byte[] passwd_raw_data, byte[] out_data);
        /// <summary>
        /// GDI call that returns a rounded-rectangle region handle. The constructor wraps it in a
        /// Region with 20 × 20 corner ellipses.
        /// </summary>
        [DllImport("Gdi32.dll")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);
        /// <summary>
        /// Signature of FormSendEvent. The argument is whatever sender the raising handler passes.
        /// </summary>
        public delegate void FormSendDataHandler(object obj);
    }
}
