/*
 * Runs one credit-card approval inside a borderless form. The constructor that takes a request
 * message cuts the amount and instalment fields out of it and calls CreditCard_Approval at once.
 * That method reads the card through Process_CardReader, sends the approval through
 * Process_Message, and leaves a text code in outputMSG_form and a number in rc_form, which callers
 * fetch with GetoutputMessage and Getrc. In kiosk mode with internal signing and amounts over
 * 50000, the card reply is held in cardData_KIOSK and approval waits for
 * CreditCard_Approval_KIOSK_INTERNAL_SIGN, with timer_Sign limiting the wait. The shared flag
 * Define_Global.isCardRead_Possible blocks a second read while one is running; timer_End, cancel
 * and the signature timeout set it again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace TalveRel
{
    /// <summary>
    /// Borderless 400 by 500 white window with rounded corners and a painted blue frame. It can be
    /// dragged by its client area, and MSGBox collects a running log of result codes and messages.
    /// </summary>
    public class CreditCard : Form
    {
        public delegate void AddTextDelegate(string strText);

        /// <summary>
        /// Signature of FormSendEvent, which the cancel button raises with the button as its
        /// argument.
        /// </summary>
        public delegate void FormSendDataHandler(object obj);

        private IContainer components;

        private Label label_Card;

        private Label label_Amount;

        private Label label_Month;

        private Label label_CardMonth;

        private TextBox textBox_Card;

        private TextBox textBox_CardMonth;

        private TextBox textBox_Amount;

        private TextBox textBox_Month;

        private Button button_Cancel;

        private Button button_OK;

        private PictureBox pictureBox_Logo;

        private bool isPossible = true;

        private TextBox MSGBox;

        private Label label1;

        /// <summary>
        /// Request message. Characters 32 to 33 hold the instalment months and 34 to 45 the amount.
        /// Approval needs at least 102 characters, and anything shorter than 46 makes the Substring
        /// calls that read those fields throw.
        /// </summary>
        private string InputMSG_form = string.Empty;

        private string outputMSG_form = string.Empty;

        /// <summary>
        /// Stays -1 until an approval or cancel sets it. Cancel sets 52, the signature timeout 60,
        /// and the reader-style check in CreditCard_Approval returns 70.
        /// </summary>
        private int rc_form = -1;

        private Process_Log log = new Process_Log();

        private System.Timers.Timer timer_Sign = new System.Timers.Timer();

        private System.Timers.Timer timer_End = new System.Timers.Timer();

        /// <summary>
        /// Copied from process_Message.incomplit_proc after an approval reply, so that
        /// incomplite_data can send it later. Empty means there is nothing to send.
        /// </summary>
        public string incomplite_credit = "";

        /// <summary>
        /// Negated offset of the mouse-down point inside the form. MouseMove adds it and the
        /// current cursor offset to Location, so the grabbed point stays under the cursor. Example:
        /// a press at (30,40) stores (-30,-40); moving to (35,42) shifts the form by (5,2).
        /// </summary>
        private Point mCurrentPosition = new Point(0, 0);

        /// <summary>
        /// Card reader reply held while a signature is awaited. While it is non-empty, new reads
        /// are skipped. Cancel, the signature timeout and both KIOSK approval methods erase and
        /// clear it.
        /// </summary>
        private string cardData_KIOSK = string.Empty;

        public event FormSendDataHandler FormSendEvent;

        public event AddTextDelegate RetToText;

        /// <summary>
        /// Returns a region handle with 20-pixel rounded corners, which the constructors apply to
        /// the window.
        /// </summary>
        [DllImport("Gdi32.dll")]
        private static extern nint CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

        /// <summary>
        /// Sets up the window and timers but reads no input and runs no approval. SetInputMessage
        /// and CreditCard_Approval can do that afterwards.
        /// </summary>
        public CreditCard()
        {
            InitializeComponent();
            base.Region = Region.FromHrgn(CreateRoundRectRgn(0, 0, base.Width, base.Height, 20, 20));
            pictureBox_Logo.Image = Properties.Resources.Logo;
            pictureBox_Logo.BackColor = Color.White;
            label_Card.BackColor = Color.White;
            label_CardMonth.BackColor = Color.White;
            label_Amount.BackColor = Color.White;
            label_Month.BackColor = Color.White;
            button_OK.BackColor = Color.White;
            button_Cancel.BackColor = Color.White;
            // g_SIGN_TIMEOUT_FLAG holds seconds as text, so "30" gives a 30000 ms signature wait.
            // Text that is not a number makes Convert.ToInt32 throw here.
            timer_Sign.Interval = Convert.ToInt32(Define_Global.g_SIGN_TIMEOUT_FLAG) * 1000;
            timer_Sign.Elapsed += timer_Sign_Elapsed;
            // Both timers are raised on the window's thread, which owns its controls.
            timer_Sign.SynchronizingObject = this;
            // timer_End fires one second after an approval finishes, then re-enables reading and
            // closes the form.
            timer_End.Interval = 1000.0;
            timer_End.Elapsed += timer_End_Elapsed;
            timer_End.SynchronizingObject = this;
            // The form is shown so its window exists, then kept behind other windows and
            // minimized.
            Show();
            TopMost = false;
            SendToBack();
            base.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Runs the whole card read and approval before returning. Its return value is stored in
        /// rc_form because the early returns in CreditCard_Approval (70, 0, or a held card) do not
        /// store it themselves.
        /// </summary>
        public CreditCard(string inputmsg)
        {
            InitializeComponent();
            base.Region = Region.FromHrgn(CreateRoundRectRgn(0, 0, base.Width, base.Height, 20, 20));
            pictureBox_Logo.Image = Properties.Resources.Logo;
            pictureBox_Logo.BackColor = Color.White;
            label_Card.BackColor = Color.White;
            label_CardMonth.BackColor = Color.White;
            label_Amount.BackColor = Color.White;
            label_Month.BackColor = Color.White;
            button_OK.BackColor = Color.White;
            button_Cancel.BackColor = Color.White;
            timer_Sign.Interval = Convert.ToInt32(Define_Global.g_SIGN_TIMEOUT_FLAG) * 1000;
            timer_Sign.Elapsed += timer_Sign_Elapsed;
            timer_Sign.SynchronizingObject = this;
            timer_End.Interval = 1000.0;
            timer_End.Elapsed += timer_End_Elapsed;
            timer_End.SynchronizingObject = this;
            Show();
            TopMost = false;
            SendToBack();
            base.WindowState = FormWindowState.Minimized;
            ShowInTaskbar = false;
            // Same slicing as SetInputMessage: 12 characters from 34 are the amount and 2 from 32
            // the instalment months.
            textBox_Amount.Text = inputmsg.Substring(34, 12);
            textBox_Month.Text = inputmsg.Substring(32, 2);
            InputMSG_form = inputmsg;
            rc_form = CreditCard_Approval();
        }

        private void CreditCard_Paint(object sender, PaintEventArgs e)
        {
            // Draws a 10-pixel DodgerBlue solid border on all four sides of the client area.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.DodgerBlue, 10, ButtonBorderStyle.Solid, Color.DodgerBlue, 10, ButtonBorderStyle.Solid, Color.DodgerBlue, 10, ButtonBorderStyle.Solid, Color.DodgerBlue, 10, ButtonBorderStyle.Solid);
        }

        private void CreditCard_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Location = new Point(Location.X + mCurrentPosition.X + e.X, Location.Y + mCurrentPosition.Y + e.Y);
            }
        }

        private void CreditCard_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mCurrentPosition = new Point(-e.X, -e.Y);
            }
        }

        /// <summary>
        /// Stores the message and shows its amount and instalment fields without starting an
        /// approval. A message under 46 characters throws here.
        /// </summary>
        public void SetInputMessage(string InputText)
        {
            InputMSG_form = InputText;
            textBox_Amount.Text = InputMSG_form.Substring(34, 12);
            textBox_Month.Text = InputMSG_form.Substring(32, 2);
        }

        /// <summary>
        /// Appends CRLF so each log entry sits on its own line of MSGBox.
        /// </summary>
        public void ADDText(string Text)
        {
            Text += "\r\n";
            MSGBox.AppendText(Text);
        }

        public string GetMsgText()
        {
            return MSGBox.Text;
        }

        public void SetCCKIOSKText(string Text)
        {
            cardData_KIOSK = Text;
        }

        public string GetCCKIOSKText()
        {
            return cardData_KIOSK;
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            // Cancel reports rc 52 and "S052", ends a signature wait with the card held for it and
            // re-enables card reading. FormSendEvent must have a subscriber, because it is invoked
            // without a null check.
            timer_Sign.Stop();
            new Process_Security().erase_memory_string(cardData_KIOSK);
            cardData_KIOSK = string.Empty;
            rc_form = 52;
            outputMSG_form = "S052";
            Define_Global.isCardRead_Possible = true;
            FormSendEvent(sender);
        }

        /// <summary>
        /// Runs approval again with the stored message. If reading is still marked as busy, it ends
        /// in the K082 branch.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            rc_form = CreditCard_Approval();
        }

        public string GetoutputMessage()
        {
            return outputMSG_form;
        }

        public int Getrc()
        {
            return rc_form;
        }

        /// <summary>
        /// Stops itself so the close happens once, and makes the reader available to the next
        /// approval.
        /// </summary>
        private void timer_End_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Define_Global.isCardRead_Possible = true;
            timer_End.Stop();
            Close();
        }

        /// <summary>
        /// The signature wait ran out. It discards the held card, calls status_serial on the
        /// reader, reports "S001" with rc 60 and closes at once, without going through timer_End.
        /// </summary>
        private void timer_Sign_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Process_Security process_Security = new Process_Security();
            Process_CardReader process_CardReader = new Process_CardReader();
            Define_Global.isSignCancel_Possible = false;
            process_Security.erase_memory_string(cardData_KIOSK);
            cardData_KIOSK = string.Empty;
            timer_Sign.Stop();
            Define_Global.isCardRead_Possible = true;
            process_CardReader.status_serial();
            ADDText("외부 서명 입력 실패 ( TimeOut )");
            outputMSG_form = "S001";
            rc_form = 60;
            Close();
        }

        /// <summary>
        /// Returns rc, which stays 0 unless msg_010010_040010 ran or the reader-style check
        /// returned 70. The text result goes to outputMSG_form. When msg_010010_040010 returns a
        /// negative rc, the output is rcText alone; 8888 keeps its message as is; any other value
        /// puts rcText in front of the message.
        /// </summary>
        public int CreditCard_Approval()
        {
            string inputMsg = InputMSG_form;
            string strMSG = string.Empty;
            string cardReadData = string.Empty;
            string rcText = string.Empty;
            bool isExternal = false;
            int rc = 0;
            Common_Function common_Function = new Common_Function();
            Process_CardReader process_CardReader = new Process_CardReader();
            Process_Security process_Security = new Process_Security();
            Process_Message process_Message = new Process_Message();
            // Reading is marked busy first, so a second call made before timer_End, cancel or the
            // timeout resets the flag lands in the K082 branch.
            if (Define_Global.isCardRead_Possible)
            {
                Define_Global.isCardRead_Possible = false;
                // Requests shorter than 102 characters end with "0001" and no card read.
                if (inputMsg.Length >= 102)
                {
                    log.write_file_string(1, "IC카드리딩시작");
                    string amount = inputMsg.Substring(34, 12);
                    // Example: amount "000000060000" gives 60000, which is over 50000, so the
                    // signature path is taken; "000000050000" takes the plain read below.
                    // Non-digit text makes Convert.ToInt32 throw, and so does a value above
                    // int.MaxValue.
                    if (Define_Global.g_IS_KIOSK == "Y" && Define_Global.g_INTERNAL_SIGN == "Y" && Convert.ToInt32(amount) > 50000)
                    {
                        // A non-empty cardData_KIOSK means a card is already held waiting for a
                        // signature, so no read happens. cardReadData then stays empty and the
                        // method ends in the K997 branch below.
                        if (cardData_KIOSK.Length <= 0)
                        {
                            ADDText("K081");
                            ADDText("IC 카드 리딩 시작");
                            log.write_file_string(1, "IC카드리딩시작");
                            Define_Global.isSignCancel_Possible = true;
                            // Mode "1" is the first read; a K004 reply below leads to a second
                            // read with mode "4".
                            cardReadData = process_CardReader.port1_proc_cardread(inputMsg, "1");
                            // A card read reply is split on 0x1C separators, starting after its
                            // first character. Only the third field (cardReaderStyle) and the eighth
                            // field (serviceCode) are kept. A short answer (0051, K998, 0041) has no
                            // fields and is reported by the checks below.
                            if (cardReadData.Length > 22)
                            {
                                int fs1 = cardReadData.IndexOf('\u001c', 0);
                                cardReadData.Substring(1, fs1 - 1);
                                int fs2 = cardReadData.IndexOf('\u001c', fs1 + 1);
                                cardReadData.Substring(fs1 + 1, fs2 - 1 - fs1);
                                int fs3 = cardReadData.IndexOf('\u001c', fs2 + 1);
                                string cardReaderStyle = cardReadData.Substring(fs2 + 1, fs3 - 1 - fs2);
                                int fs4 = cardReadData.IndexOf('\u001c', fs3 + 1);
                                cardReadData.Substring(fs3 + 1, fs4 - 1 - fs3);
                                int fs5 = cardReadData.IndexOf('\u001c', fs4 + 1);
                                cardReadData.Substring(fs4 + 1, fs5 - 1 - fs4);
                                int fs6 = cardReadData.IndexOf('\u001c', fs5 + 1);
                                cardReadData.Substring(fs5 + 1, fs6 - 1 - fs5);
                                int fs7 = cardReadData.IndexOf('\u001c', fs6 + 1);
                                cardReadData.Substring(fs6 + 1, fs7 - 1 - fs6);
                                int fs8 = cardReadData.IndexOf('\u001c', fs7 + 1);
                                string serviceCode = cardReadData.Substring(fs7 + 1, fs8 - 1 - fs7);
                                // This return skips the shared tail at the end of the method:
                                // outputMSG_form is not updated and the caller stores 70 as rc.
                                // timer_End re-enables reading and closes the form.
                                if (cardReaderStyle == "M" && (serviceCode.Substring(0, 1) == "2" || serviceCode.Substring(0, 1) == "6"))
                                {
                                    process_Security.erase_memory_string(cardReadData);
                                    process_Security.erase_memory_string(cardData_KIOSK);
                                    rc = 70;
                                    timer_End.Start();
                                    return 70;
                                }
                            }
                            // The reader reply carries its result code at positions 10 to 13, and
                            // "0000" means the card was read. The reply is kept in cardData_KIOSK
                            // until the signature arrives. Setting isExternal skips the normal
                            // approval below and keeps timer_End from closing the form, while
                            // timer_Sign starts the signature countdown.
                            if (cardReadData.Length > 22 && cardReadData.Substring(10, 4) == "0000")
                            {
                                cardData_KIOSK = cardReadData;
                                cardReadData = string.Empty;
                                process_Security.erase_memory_string(cardReadData);
                                ADDText("S000");
                                ADDText("외부 서명 입력 : " + Define_Global.g_SIGN_TIMEOUT_FLAG + " 초");
                                outputMSG_form = "S000";
                                strMSG = "S000";
                                Define_Global.isSignCancel_Possible = true;
                                isExternal = true;
                                timer_Sign.Start();
                            }
                        }
                    }
                    else
                    {
                        // Outside the signature path the card is read directly, and approval
                        // follows in the shared checks below.
                        ADDText("K081");
                        ADDText("IC 카드 리딩 시작");
                        cardReadData = process_CardReader.port1_proc_cardread(inputMsg, "1");
                    }
                    // When isExternal is set, the card is waiting for a signature, so approval is
                    // deferred to CreditCard_Approval_KIOSK_INTERNAL_SIGN.
                    if (cardReadData.Length > 22 && !isExternal)
                    {
                        // Positions 10 to 13 hold the reader status, and "0000" means the card was
                        // read.
                        if (cardReadData.Substring(10, 4) == "0000")
                        {
                            // A "K990" code at positions 5 to 8 is reported as a user stop, with
                            // no approval sent.
                            if (cardReadData.Substring(5, 4) == "K990")
                            {
                                if (cardReadData.Substring(10, 4) == "0000")
                                {
                                    ADDText("K990");
                                    ADDText("사용자 강제 종료");
                                    strMSG = "K990";
                                }
                                else
                                {
                                    ADDText(message(cardReadData.Substring(10, 4)));
                                    strMSG = cardReadData.Substring(10, 4);
                                }
                            }
                            else
                            {
                                // Builds and sends the approval from the request and the card
                                // reply. strMSG receives the reply text.
                                rc = process_Message.msg_010010_040010(inputMsg, cardReadData, out strMSG);
                                rcText = common_Function.LeftZero_return(rc);
                                if (rc < 0)
                                {
                                    ADDText(rcText);
                                    strMSG = rcText;
                                }
                                else if (rc == 8888)
                                {
                                    ADDText(strMSG);
                                }
                                else
                                {
                                    _ = strMSG.Substring(18, 4) == "0000";
                                    // Kept so that incomplite_data can send it after this
                                    // approval.
                                    incomplite_credit = process_Message.incomplit_proc;
                                    ADDText(rcText + strMSG);
                                    strMSG = rcText + strMSG;
                                }
                            }
                        }
                        else if (cardReadData.Substring(10, 4) == "K004")
                        {
                            Define_Global.isCardRead_Possible = false;
                            log.write_file_string(1, "MS카드리딩시작(FALL-BACK)");
                            if (Define_Global.g_IS_KIOSK == "Y" && Define_Global.g_INTERNAL_SIGN == "Y" && Convert.ToInt32(amount) > 50000)
                            {
                                if (cardData_KIOSK.Length <= 0)
                                {
                                    ADDText("K004");
                                    ADDText("MS 카드 리딩 시작");
                                    log.write_file_string(1, "MS카드리딩시작(FALL-BACK)");
                                    cardReadData = process_CardReader.port1_proc_cardread(inputMsg, "4");
                                    if (cardReadData.Length > 22 && cardReadData.Substring(10, 4) == "0000")
                                    {
                                        cardData_KIOSK = cardReadData;
                                        cardReadData = string.Empty;
                                        process_Security.erase_memory_string(cardReadData);
                                        ADDText("S000");
                                        ADDText("외부 서명 입력 대기 ( 30 초 )");
                                        Define_Global.isSignCancel_Possible = true;
                                        isExternal = true;
                                        timer_Sign.Start();
                                        outputMSG_form = "S000";
                                        // Returns before the shared tail, so the card data stays
                                        // held, timer_End is not started and the form waits for
                                        // the signature. The caller stores 0 as rc.
                                        return 0;
                                    }
                                }
                            }
                            else
                            {
                                ADDText("K004");
                                ADDText("MS 카드 리딩 시작");
                                cardReadData = process_CardReader.port1_proc_cardread(inputMsg, "4");
                            }
                            // The second reply is judged by the same status and K990 rules as the
                            // first.
                            if (cardReadData.Length > 22 && !isExternal)
                            {
                                if (cardReadData.Substring(10, 4) == "0000")
                                {
                                    if (cardReadData.Substring(5, 4) == "K990")
                                    {
                                        if (cardReadData.Substring(10, 4) == "0000")
                                        {
                                            ADDText("K990");
                                            ADDText("사용자 강제 종료");
                                            strMSG = "K990";
                                        }
                                        else
                                        {
                                            ADDText(message(cardReadData.Substring(10, 4)));
                                            strMSG = cardReadData.Substring(10, 4);
                                        }
                                    }
                                    else
                                    {
                                        rc = process_Message.msg_010010_040010(inputMsg, cardReadData, out strMSG);
                                        rcText = common_Function.LeftZero_return(rc);
                                        if (rc < 0)
                                        {
                                            ADDText(rcText);
                                            strMSG = rcText;
                                        }
                                        else if (rc == 8888)
                                        {
                                            ADDText(strMSG);
                                        }
                                        else
                                        {
                                            _ = strMSG.Substring(18, 4) == "0000";
                                            incomplite_credit = process_Message.incomplit_proc;
                                            ADDText(rcText + strMSG);
                                            strMSG = rcText + strMSG;
                                        }
                                    }
                                }
                                else
                                {
                                    ADDText(cardReadData.Substring(10, 4));
                                    strMSG = cardReadData.Substring(10, 4);
                                }
                            }
                            else if (!isExternal)
                            {
                                ADDText("K997");
                                strMSG = "K997";
                            }
                        }
                        else if (cardReadData.Substring(10, 4) == "YYYY")
                        {
                            ADDText("K999");
                            strMSG = "K999";
                        }
                        else
                        {
                            // Other status codes log the text from message() and return the raw
                            // four-character code.
                            ADDText(message(cardReadData.Substring(10, 4)));
                            strMSG = cardReadData.Substring(10, 4);
                        }
                    }
                    else if (cardReadData == "0041")
                    {
                        ADDText("0041");
                        strMSG = "0041";
                    }
                    else if (cardReadData == "0033")
                    {
                        ADDText("0034");
                        strMSG = "0034";
                    }
                    else if (cardReadData == "0051")
                    {
                        ADDText("K083");
                        ADDText("카드 리딩 취소");
                        strMSG = "K083";
                    }
                    else if (cardReadData == "K998")
                    {
                        ADDText("K998");
                        ADDText("카드 입력 대기 시간 초과");
                        strMSG = "K998";
                    }
                    else if (!isExternal)
                    {
                        ADDText("K997");
                        ADDText("카드 리딩 실패");
                        strMSG = "K997";
                    }
                }
                else
                {
                    // Request too short to hold the fields read above.
                    ADDText("0001");
                    ADDText("전문 길이 오류");
                    strMSG = "0001";
                }
            }
            else
            {
                // Another approval already holds the reader.
                ADDText("K082");
                ADDText("명령 처리 중...");
                strMSG = "K082";
                // A card held on this window for its signature keeps the window and its result.
                if (cardData_KIOSK.Length > 0)
                {
                    return rc;
                }
            }
            // Shared tail: it erases the read data and publishes strMSG and rc. timer_End starts
            // only when no signature is awaited, so a form holding a card stays open until the
            // signature arrives, cancel is pressed or the wait times out.
            isPossible = true;
            log.write_file_string(1, "데이타 삭제 시작[CARD DATA]");
            process_Security.erase_memory_string(cardReadData);
            log.write_file_string(1, "데이타 삭제 완료[CARD DATA]");
            outputMSG_form = strMSG;
            rc_form = rc;
            if (!isExternal)
            {
                timer_End.Start();
            }
            return rc;
        }

        /// <summary>
        /// Approves with the held card data the same way as
        /// CreditCard_Approval_KIOSK_INTERNAL_SIGN. It neither stops timer_Sign nor starts
        /// timer_End, so the form stays open afterwards.
        /// </summary>
        public int CreditCard_Approval_KIOSK()
        {
            string strMSG = string.Empty;
            string rcText = string.Empty;
            int rc = 0;
            Common_Function common_Function = new Common_Function();
            Process_Security process_Security = new Process_Security();
            Process_Message process_Message = new Process_Message();
            rc = process_Message.msg_010010_040010(InputMSG_form, cardData_KIOSK, out strMSG);
            rcText = common_Function.LeftZero_return(rc);
            if (rc < 0)
            {
                ADDText(rcText);
                strMSG = rcText;
            }
            else if (rc == 8888)
            {
                ADDText(strMSG);
            }
            else
            {
                _ = strMSG.Substring(18, 4) == "0000";
                incomplite_credit = process_Message.incomplit_proc;
                ADDText(rcText + strMSG);
                strMSG = rcText + strMSG;
            }
            process_Security.erase_memory_string(cardData_KIOSK);
            cardData_KIOSK = string.Empty;
            isPossible = true;
            Define_Global.isSignCancel_Possible = false;
            outputMSG_form = strMSG;
            rc_form = rc;
            return rc;
        }

        /// <summary>
        /// Completes the signature path: it sends the approval with the card reply held in
        /// cardData_KIOSK, clears that data and lets timer_End close the form. cardData_KIOSK must
        /// already hold a successful reply from CreditCard_Approval.
        /// </summary>
        public int CreditCard_Approval_KIOSK_INTERNAL_SIGN()
        {
            string strMSG = string.Empty;
            string rcText = string.Empty;
            int rc = 0;
            Common_Function common_Function = new Common_Function();
            Process_Security process_Security = new Process_Security();
            Process_Message process_Message = new Process_Message();
            // Stopped first so the timeout handler cannot clear the held card and close the form
            // once approval has started.
            timer_Sign.Stop();
            ADDText("S100");
            ADDText("외부 서명 입력 완료");
            rc = process_Message.msg_010010_040010(InputMSG_form, cardData_KIOSK, out strMSG);
            rcText = common_Function.LeftZero_return(rc);
            if (rc < 0)
            {
                ADDText(rcText);
                strMSG = rcText;
            }
            else if (rc == 8888)
            {
                ADDText(strMSG);
            }
            else
            {
                _ = strMSG.Substring(18, 4) == "0000";
                incomplite_credit = process_Message.incomplit_proc;
                ADDText(rcText + strMSG);
                strMSG = rcText + strMSG;
            }
            process_Security.erase_memory_string(cardData_KIOSK);
            cardData_KIOSK = string.Empty;
            isPossible = true;
            Define_Global.isSignCancel_Possible = false;
            outputMSG_form = strMSG;
            rc_form = rc;
            timer_End.Start();
            return rc;
        }

        /// <summary>
        /// Returns 0 when nothing is stored; otherwise it returns msg_042099's result for the
        /// stored text.
        /// </summary>
        public int incomplite_data()
        {
            int rc = 0;
            Process_Message process_Message = new Process_Message();
            if (incomplite_credit != "")
            {
                rc = process_Message.msg_042099(incomplite_credit);
            }
            return rc;
        }

        /// <summary>
        /// Formats a reader code as the code in brackets followed by its text and CRLF; unlisted
        /// codes get the default text. ADDText appends its own CRLF, so these entries end with a
        /// blank line in MSGBox.
        /// </summary>
        private string message(string input)
        {
            string result = string.Empty;
            string text = input;
            switch (text)
            {
                case "K001":
                    result = "[" + input + "]리더기 에러\r\n";
                    break;
                case "K002":
                    result = "[" + input + "]IC 카드 거래 불가\r\n";
                    break;
                case "K003":
                    result = "[" + input + "]M/S카드 거래 불가\r\n";
                    break;
                case "K004":
                    result = "[" + input + "]마그네틱 카드를 읽혀주세요(FALL-BACK)\r\n";
                    break;
                case "K005":
                    result = "[" + input + "]IC카드가 삽입되어 있습니다. 제거해주세요.\r\n";
                    break;
                case "K006":
                    result = "[" + input + "]카드거절\r\n";
                    break;
                case "K007":
                    result = "[" + input + "]결제도중 카드를 제거하였습니다.\r\n";
                    break;
                case "K008":
                    result = "[" + input + "]결제도중 카드를 제거하였습니다.\r\n";
                    break;
                case "K011":
                    result = "[" + input + "]IC리더기 키 다운로드 요망\r\n";
                    break;
                case "K012":
                    result = "[" + input + "]리더기 템퍼 오류\r\n";
                    break;
                case "K013":
                    result = "[" + input + "]상호인증오류\r\n";
                    break;
                case "K014":
                    result = "[" + input + "]암/복호와 오류\r\n";
                    break;
                case "K015":
                    result = "[" + input + "]무결성 검사 실패(한결정보 관리자에게 문의 하시기 바랍니다.)\r\n";
                    break;
                case "K101":
                    result = "[" + input + "]커맨드 전달 실패\r\n";
                    break;
                case "K102":
                    result = "[" + input + "]키트로닉스 모듈 타임아웃\r\n";
                    break;
                case "K901":
                    result = "[" + input + "]카드사 파라미터 데이터 오류\r\n";
                    break;
                case "K902":
                    result = "[" + input + "]카드사 파라미터 반영불가\r\n";
                    break;
                case "K990":
                    result = "[" + input + "]사용자 강제종료\r\n";
                    break;
                case "K997":
                    result = "[" + input + "]리더기에서 전달받은 데이터이상\r\n";
                    break;
                case "K998":
                    result = "[" + input + "]리더기 타임아웃\r\n";
                    break;
                case "K999":
                    result = "[" + input + "]전문 오류\r\n";
                    break;
                case "K081":
                    result = "[" + input + "]IC카드를 넣어주세요\r\n";
                    break;
                case "K082":
                    result = "[" + input + "]처리불가 상태\r\n";
                    break;
                default:
                    result = "[" + input + "]없는로그\r\n";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Disposes the designer components container, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout and wires the button Click, Paint and mouse handlers. The
        /// constructors change colours and the region only after this has run.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(CreditCard));
            label_Card = new System.Windows.Forms.Label();
            label_Amount = new System.Windows.Forms.Label();
            label_Month = new System.Windows.Forms.Label();
            label_CardMonth = new System.Windows.Forms.Label();
            textBox_Card = new System.Windows.Forms.TextBox();
            textBox_CardMonth = new System.Windows.Forms.TextBox();
            textBox_Amount = new System.Windows.Forms.TextBox();
            textBox_Month = new System.Windows.Forms.TextBox();
            button_Cancel = new System.Windows.Forms.Button();
            button_OK = new System.Windows.Forms.Button();
            pictureBox_Logo = new System.Windows.Forms.PictureBox();
            MSGBox = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)pictureBox_Logo).BeginInit();
            base.SuspendLayout();
            label_Card.AutoSize = true;
            label_Card.Location = new System.Drawing.Point(19, 87);
            label_Card.Name = "label_Card";
            label_Card.Size = new System.Drawing.Size(53, 12);
            label_Card.TabIndex = 0;
            label_Card.Text = "카드번호";
            label_Amount.AutoSize = true;
            label_Amount.Location = new System.Drawing.Point(19, 138);
            label_Amount.Name = "label_Amount";
            label_Amount.Size = new System.Drawing.Size(53, 12);
            label_Amount.TabIndex = 1;
            label_Amount.Text = "금      액";
            label_Month.AutoSize = true;
            label_Month.Location = new System.Drawing.Point(19, 165);
            label_Month.Name = "label_Month";
            label_Month.Size = new System.Drawing.Size(53, 12);
            label_Month.TabIndex = 2;
            label_Month.Text = "할      부";
            label_CardMonth.AutoSize = true;
            label_CardMonth.Location = new System.Drawing.Point(19, 113);
            label_CardMonth.Name = "label_CardMonth";
            label_CardMonth.Size = new System.Drawing.Size(53, 12);
            label_CardMonth.TabIndex = 3;
            label_CardMonth.Text = "유효기간";
            textBox_Card.Location = new System.Drawing.Point(78, 84);
            textBox_Card.Name = "textBox_Card";
            textBox_Card.Size = new System.Drawing.Size(299, 21);
            textBox_Card.TabIndex = 4;
            textBox_CardMonth.Location = new System.Drawing.Point(78, 110);
            textBox_CardMonth.Name = "textBox_CardMonth";
            textBox_CardMonth.Size = new System.Drawing.Size(134, 21);
            textBox_CardMonth.TabIndex = 5;
            textBox_Amount.Location = new System.Drawing.Point(78, 135);
            textBox_Amount.Name = "textBox_Amount";
            textBox_Amount.Size = new System.Drawing.Size(173, 21);
            textBox_Amount.TabIndex = 6;
            textBox_Month.Location = new System.Drawing.Point(78, 162);
            textBox_Month.Name = "textBox_Month";
            textBox_Month.Size = new System.Drawing.Size(134, 21);
            textBox_Month.TabIndex = 7;
            button_Cancel.Font = new System.Drawing.Font("돋움", 24f, System.Drawing.FontStyle.Bold);
            button_Cancel.Location = new System.Drawing.Point(277, 413);
            button_Cancel.Name = "button_Cancel";
            button_Cancel.Size = new System.Drawing.Size(100, 75);
            button_Cancel.TabIndex = 8;
            button_Cancel.Text = "취소";
            button_Cancel.UseVisualStyleBackColor = true;
            button_Cancel.Click += new System.EventHandler(button_Cancel_Click);
            button_OK.Font = new System.Drawing.Font("돋움", 24f, System.Drawing.FontStyle.Bold);
            button_OK.Location = new System.Drawing.Point(171, 413);
            button_OK.Name = "button_OK";
            button_OK.Size = new System.Drawing.Size(100, 75);
            button_OK.TabIndex = 9;
            button_OK.Text = "승인";
            button_OK.UseVisualStyleBackColor = true;
            button_OK.Click += new System.EventHandler(button_OK_Click);
            pictureBox_Logo.Location = new System.Drawing.Point(20, 20);
            pictureBox_Logo.Name = "pictureBox_Logo";
            pictureBox_Logo.Size = new System.Drawing.Size(180, 55);
            pictureBox_Logo.TabIndex = 10;
            pictureBox_Logo.TabStop = false;
            MSGBox.Location = new System.Drawing.Point(21, 201);
            MSGBox.Multiline = true;
            MSGBox.Name = "MSGBox";
            MSGBox.Size = new System.Drawing.Size(356, 200);
            MSGBox.TabIndex = 11;
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("돋움", 24f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 129);
            label1.Location = new System.Drawing.Point(206, 43);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(147, 32);
            label1.TabIndex = 25;
            label1.Text = "신용카드";
            base.AutoScaleDimensions = new System.Drawing.SizeF(7f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.BackColor = System.Drawing.Color.White;
            base.ClientSize = new System.Drawing.Size(400, 500);
            base.Controls.Add(label1);
            base.Controls.Add(MSGBox);
            base.Controls.Add(pictureBox_Logo);
            base.Controls.Add(button_OK);
            base.Controls.Add(button_Cancel);
            base.Controls.Add(textBox_Month);
            base.Controls.Add(textBox_Amount);
            base.Controls.Add(textBox_CardMonth);
            base.Controls.Add(textBox_Card);
            base.Controls.Add(label_CardMonth);
            base.Controls.Add(label_Month);
            base.Controls.Add(label_Amount);
            base.Controls.Add(label_Card);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
            base.Name = "CreditCard";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "CreditCard";
            Paint += new System.Windows.Forms.PaintEventHandler(CreditCard_Paint);
            MouseDown += new System.Windows.Forms.MouseEventHandler(CreditCard_MouseDown);
            MouseMove += new System.Windows.Forms.MouseEventHandler(CreditCard_MouseMove);
            ((System.ComponentModel.ISupportInitialize)pictureBox_Logo).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
