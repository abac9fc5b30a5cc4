/*
 * Shows a borderless, rounded approval window that takes a 144-character request, reads a card
 * through the card reader and stores a result code and output message for the caller. The
 * constructor fills the amount and installment boxes from fixed positions in the request and runs
 * DCC_Approval at once, and the OK button runs it again. DCC_Approval tries an IC read first and
 * falls back to an MS read on status K004. A good read goes to Process_Message to build the reply.
 * Each step is logged to the text box, and a one-second timer then closes the form.
 */
using System;
using System.IO.Ports; //Serial
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.Sockets;
using System.Drawing;

using static TalveRel.Define_Global;
using System.Windows.Forms;

namespace TalveRel
{
    public class DCC : Form
    {


        /// <summary>
        /// Raised only by the cancel button, with the clicked button as its argument.
        /// </summary>
        public delegate void FormSendDataHandler(object obj);
        /// <summary>
        /// Invoked without a null check in button_Cancel_Click, so a handler must be attached
        /// before cancel can be pressed or the call throws.
        /// </summary>
        public event FormSendDataHandler FormSendEvent;

        #region 필드
        // IC카드 관련
        /**
        *  카드 이벤트 
        */
        //1.9 outputMSG_form, rc_form 2007.03.23   추가
        private string InputMSG_form = string.Empty;
        /// <summary>
        /// Result code string for the caller, set at the end of DCC_Approval or to S052 on cancel.
        /// </summary>
        private string outputMSG_form = string.Empty;
        /// <summary>
        /// Stays -1 only until the first DCC_Approval finishes. After that it holds the
        /// Process_Message return value, 0 when no message was built, or 52 after cancel.
        /// </summary>
        private int rc_form = -1;

        //2007.05.21
        private System.Windows.Forms.Label label1;

        private Process_Log log = new Process_Log();
        /// <summary>
        /// Closes the form one second after DCC_Approval ends; its handler stops it, so it fires
        /// once per start.
        /// </summary>
        private System.Timers.Timer timer_End = new System.Timers.Timer();

        #endregion

        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Used by the constructor to clip the form to a rectangle with rounded corners.
        /// </summary>
        [DllImport("Gdi32.dll")]
        private static extern IntPtr CreateRoundRectRgn
        (
            int nLeftRect,
            int nTopRect,
            int nRightRect,
            int nBottomRect,
            int nWidthEllipse,
            int nHeightEllipse
        );

        #region 이벤트
        //1.9 2007.03.23 추가
        public string GetoutputMessage()
        {
            return outputMSG_form;
        }

        /// <summary>
        /// The constructor has already run DCC_Approval, so both getters return its results rather
        /// than the initial -1 and empty string.
        /// </summary>
        public int Getrc()
        {
            return rc_form;
        }
        #endregion



        private System.Windows.Forms.TextBox MSGBox;
        private System.Windows.Forms.PictureBox pictureBox_Logo;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.TextBox textBox_Month;
        private System.Windows.Forms.TextBox textBox_Amount;
        private System.Windows.Forms.TextBox textBox_CardMonth;
        private System.Windows.Forms.TextBox textBox_Card;
        private System.Windows.Forms.Label label_CardMonth;
        private System.Windows.Forms.Label label_Month;
        private System.Windows.Forms.Label label_Amount;
        private System.Windows.Forms.Label label_Card;


        //1.9 2007.03.23   승인창을 띄우기 위한생성자 추가
        public DCC(string inputmsg)
        {
            InitializeComponent();
            // Runs after InitializeComponent so Width and Height already match the 400 by 500
            // borderless size; the 20-pixel ellipse sets the corner rounding.
            this.Region = Region.FromHrgn(CreateRoundRectRgn(0, 0, this.Width, this.Height, 20, 20));
            pictureBox_Logo.Image = TalveRel.Properties.Resources.Logo;
            pictureBox_Logo.BackColor = Color.White;
            label_Card.BackColor = Color.White;
            label_CardMonth.BackColor = Color.White;
            label_Amount.BackColor = Color.White;
            label_Month.BackColor = Color.White;
            button_OK.BackColor = Color.White;
            button_Cancel.BackColor = Color.White;

            timer_End.Interval = 1000;  // 1초
            timer_End.Elapsed += new System.Timers.ElapsedEventHandler(timer_End_Elapsed);
            timer_End.SynchronizingObject = this;  // 창의 스레드에서 닫는다


            // The form is shown but minimized, sent behind other windows and kept off the taskbar
            // while the approval runs.
            this.Show();
            this.TopMost = false;
            this.SendToBack();
            this.WindowState = FormWindowState.Minimized;
            ShowInTaskbar = false;

            // The request must be at least 46 characters or Substring throws. Characters 34 to 45
            // fill the amount box and 32 to 33 the installment box.
            textBox_Amount.Text = inputmsg.Substring(34, 12);
            textBox_Month.Text = inputmsg.Substring(32, 2);

            //문자열로 날라온 전문을 저장하기위해 사용.
            InputMSG_form = inputmsg;

            //승인전문생성.(여기는 전문을 보는 부분이기 때문에 전문을 생성하는데 거래를 처리하는 부분이 없다)
            rc_form = DCC_Approval();
        }
        /// <summary>
        /// Holds the negated click point from MouseDown, so MouseMove can shift the form by how far
        /// the pointer has moved since the click.
        /// </summary>
        Point mCurrentPosition = new Point(0, 0);
        private void DCC_Paint(object sender, PaintEventArgs e)
        {
            // Draws a 10-pixel DodgerBlue frame on all four sides of the client area.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle,
            Color.DodgerBlue, 10, ButtonBorderStyle.Solid, // Left
            Color.DodgerBlue, 10, ButtonBorderStyle.Solid, // Top
            Color.DodgerBlue, 10, ButtonBorderStyle.Solid, // Right
            Color.DodgerBlue, 10, ButtonBorderStyle.Solid);// Bottom
        }
        private void DCC_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Location grows by the pointer position minus the click point. A click at (30,40)
                // with the pointer now at (35,42) moves the form by (5,2). The form moves with it,
                // so the pointer sits back on the click point for the next event.
                Location = new Point(this.Location.X + (mCurrentPosition.X + e.X), this.Location.Y + (mCurrentPosition.Y + e.Y));
            }
        }
        private void DCC_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mCurrentPosition = new Point(-e.X, -e.Y);
            }
        }
        #region 엘리멘트 복사
        /// <summary>
        /// Designer layout: card, validity, amount and installment fields, a multiline log box, the
        /// approve and cancel buttons, and the click, paint and mouse handler wiring.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DCC));
            this.label1 = new System.Windows.Forms.Label();
            this.MSGBox = new System.Windows.Forms.TextBox();
            this.pictureBox_Logo = new System.Windows.Forms.PictureBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.textBox_Month = new System.Windows.Forms.TextBox();
            this.textBox_Amount = new System.Windows.Forms.TextBox();
            this.textBox_CardMonth = new System.Windows.Forms.TextBox();
            this.textBox_Card = new System.Windows.Forms.TextBox();
            this.label_CardMonth = new System.Windows.Forms.Label();
            this.label_Month = new System.Windows.Forms.Label();
            this.label_Amount = new System.Windows.Forms.Label();
            this.label_Card = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("돋움", 20F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(208, 39);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(180, 27);
            this.label1.TabIndex = 38;
            this.label1.Text = "자국통화결제";
            // 
            // MSGBox
            // 
            this.MSGBox.Location = new System.Drawing.Point(23, 197);
            this.MSGBox.Multiline = true;
            this.MSGBox.Name = "MSGBox";
            this.MSGBox.Size = new System.Drawing.Size(356, 200);
            this.MSGBox.TabIndex = 37;
            // 
            // pictureBox_Logo
            // 
            this.pictureBox_Logo.Location = new System.Drawing.Point(22, 16);
            this.pictureBox_Logo.Name = "pictureBox_Logo";
            this.pictureBox_Logo.Size = new System.Drawing.Size(180, 55);
            this.pictureBox_Logo.TabIndex = 36;
            this.pictureBox_Logo.TabStop = false;
            // 
            // button_OK
            // 
            this.button_OK.Font = new System.Drawing.Font("돋움", 24F, System.Drawing.FontStyle.Bold);
            this.button_OK.Location = new System.Drawing.Point(173, 409);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(100, 75);
            this.button_OK.TabIndex = 35;
            this.button_OK.Text = "승인";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Font = new System.Drawing.Font("돋움", 24F, System.Drawing.FontStyle.Bold);
            this.button_Cancel.Location = new System.Drawing.Point(279, 409);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(100, 75);
            this.button_Cancel.TabIndex = 34;
            this.button_Cancel.Text = "취소";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // textBox_Month
            // 
            this.textBox_Month.Location = new System.Drawing.Point(80, 158);
            this.textBox_Month.Name = "textBox_Month";
            this.textBox_Month.Size = new System.Drawing.Size(134, 21);
            this.textBox_Month.TabIndex = 33;
            // 
            // textBox_Amount
            // 
            this.textBox_Amount.Location = new System.Drawing.Point(80, 131);
            this.textBox_Amount.Name = "textBox_Amount";
            this.textBox_Amount.Size = new System.Drawing.Size(173, 21);
            this.textBox_Amount.TabIndex = 32;
            // 
            // textBox_CardMonth
            // 
            this.textBox_CardMonth.Location = new System.Drawing.Point(80, 106);
            this.textBox_CardMonth.Name = "textBox_CardMonth";
            this.textBox_CardMonth.Size = new System.Drawing.Size(134, 21);
            this.textBox_CardMonth.TabIndex = 31;
            // 
            // textBox_Card
            // 
            this.textBox_Card.Location = new System.Drawing.Point(80, 80);
            this.textBox_Card.Name = "textBox_Card";
            this.textBox_Card.Size = new System.Drawing.Size(299, 21);
            this.textBox_Card.TabIndex = 30;
            // 
            // label_CardMonth
            // 
            this.label_CardMonth.AutoSize = true;
            this.label_CardMonth.Location = new System.Drawing.Point(21, 109);
            this.label_CardMonth.Name = "label_CardMonth";
            this.label_CardMonth.Size = new System.Drawing.Size(53, 12);
            this.label_CardMonth.TabIndex = 29;
            this.label_CardMonth.Text = "유효기간";
            // 
            // label_Month
            // 
            this.label_Month.AutoSize = true;
            this.label_Month.Location = new System.Drawing.Point(21, 161);
            this.label_Month.Name = "label_Month";
            this.label_Month.Size = new System.Drawing.Size(53, 12);
            this.label_Month.TabIndex = 28;
            this.label_Month.Text = "할      부";
            // 
            // label_Amount
            // 
            this.label_Amount.AutoSize = true;
            this.label_Amount.Location = new System.Drawing.Point(21, 134);
            this.label_Amount.Name = "label_Amount";
            this.label_Amount.Size = new System.Drawing.Size(53, 12);
            this.label_Amount.TabIndex = 27;
            this.label_Amount.Text = "금      액";
            // 
            // label_Card
            // 
            this.label_Card.AutoSize = true;
            this.label_Card.Location = new System.Drawing.Point(21, 83);
            this.label_Card.Name = "label_Card";
            this.label_Card.Size = new System.Drawing.Size(53, 12);
            this.label_Card.TabIndex = 26;
            this.label_Card.Text = "카드번호";
            // 
            // DCC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(400, 500);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.MSGBox);
            this.Controls.Add(this.pictureBox_Logo);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.textBox_Month);
            this.Controls.Add(this.textBox_Amount);
            this.Controls.Add(this.textBox_CardMonth);
            this.Controls.Add(this.textBox_Card);
            this.Controls.Add(this.label_CardMonth);
            this.Controls.Add(this.label_Month);
            this.Controls.Add(this.label_Amount);
            this.Controls.Add(this.label_Card);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DCC";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DCC";
            this.TopMost = false;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DCC_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DCC_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DCC_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion




        //2007.05.21 메시지 출력
        public void ADDText(string Text)
        {
            // Each call adds one CRLF-terminated line to the log box.
            Text = Text + "\r\n";
            MSGBox.AppendText(Text);
        }

        /// <summary>
        /// 현지통화승인을 누르면 이 이벤트가 발생한다
        /// </summary>
        private void button_OK_Click(object sender, System.EventArgs e)
        {
            // 전문생성.
            rc_form = DCC_Approval();
        }


        /// <summary>
        /// Replaces the stored request and refreshes the amount and installment boxes. It has the
        /// same 46-character minimum as the constructor and does not rerun the approval.
        /// </summary>
        public void SetInputMessage(string InputText)
        {
            InputMSG_form = InputText;
            textBox_Amount.Text = InputMSG_form.Substring(34, 12);
            textBox_Month.Text = InputMSG_form.Substring(32, 2);
        }

        private void button_Cancel_Click(object sender, System.EventArgs e)
        {
            // Cancel overwrites any earlier result with code 52 and message S052 before notifying
            // the subscriber.
            rc_form = 52;
            outputMSG_form = "S052";
            FormSendEvent(sender);
        }
        private void timer_End_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first keeps the timer from firing again while the form closes.
            timer_End.Stop();
            this.Close();
        }
        /// <summary>
        /// 승인 처리를 수행하는 Method이다.
        /// </summary>
        public int DCC_Approval()
        {
            string InputMsg = InputMSG_form;
            string outputMsg = string.Empty;
            string Card_Out_Msg = string.Empty;             // 카드 리딩후 결과
            // rc stays 0 on every path that never reaches Process_Message, so on those paths only
            // the code string in outputMsg carries the outcome.
            int rc = 0;            // 리턴값

            // 1. 카드 리딩 - 카드 리딩중에는 리타이어가 불가하다.
            // isCardRead_Possible 전역변수 > 금결원 정보 입력시 / 카드 리딩시
            // IC 카드 먼저 리딩 하고 카드 전문에서 카드 정보에러이면 MS로 다시 시도.
            Common_Function cf = new Common_Function();    // 공통함수

            Process_CardReader cr = new Process_CardReader();   //  금결원 카드 리더 처리
            Process_Security ps = new Process_Security();                      // 보안 처리

            Process_Message pm = new Process_Message();                         // 전문 생성

            // The flag is cleared here and this method never sets it back. A second run, such as
            // from the OK button, therefore reports K082 unless isCardRead_Possible is true again
            // by then.
            if (isCardRead_Possible)    // 카드 리딩 가능한 상태.
            {
                isCardRead_Possible = false;    // 중복 리딩 방지

                // Requests of any other length are rejected with 0001 before the reader is used.
                if (InputMsg.Length == 144)
                {
                    ADDText("K081");
                    ADDText("카드 리딩 시작");


                    log.write_file_string(1, "IC카드리딩시작");

                    // Mode "1" is the IC read. A reply longer than 25 characters carries a status
                    // at characters 10 to 13 and a code at 5 to 8. Shorter replies are bare codes,
                    // handled further down.
                    Card_Out_Msg = cr.port1_proc_cardread(InputMsg, "1");

                    if (Card_Out_Msg.Length > 25) //return msg
                    {
                        if (Card_Out_Msg.Substring(10, 4) == "0000")  // 리딩 성공
                        {
                            // Code K990 with status 0000 is reported as a user stop, and no
                            // message is built.
                            if (Card_Out_Msg.Substring(5, 4) == "K990")
                            {
                                if (Card_Out_Msg.Substring(10, 4) == "0000")
                                {
                                    ADDText("K990");
                                    ADDText("사용자 강제 종료");
                                    outputMsg = "K990";
                                }
                                else
                                {
                                    ADDText(Card_Out_Msg.Substring(10, 4));
                                    ADDText("사용자 강제 종료 실패");
                                    outputMsg = Card_Out_Msg.Substring(10, 4);
                                }
                            }
                            else
                            {
                                ///////////////////////////
                                rc = pm.msg_01001C_01001D(InputMsg, Card_Out_Msg, out outputMsg);
                                // A negative rc replaces the output with rcText alone. A value of
                                // 8888 keeps the text Process_Message returned. Any other value
                                // puts rcText in front of that text.
                                string rcText = cf.LeftZero_return(rc);

                                if (rc < 0)
                                {
                                    ADDText(rcText);
                                    ADDText("현금 영수증 카드 거래 실패");
                                    outputMsg = rcText;
                                }
                                else if (rc == 8888)
                                {
                                    ADDText(outputMsg);
                                    ADDText("현금 영수증 카드 거래 실패");
                                }
                                else
                                {                                   //출력 메세지					
                                    // The discarded comparison still needs outputMsg to be at
                                    // least 22 characters, or Substring throws.
                                    _ = outputMsg.Substring(18, 4) == "0000";
                                    ADDText(rcText + outputMsg);
                                    outputMsg = rcText + outputMsg;
                                }
                            }
                        }
                        else if (Card_Out_Msg.Substring(10, 4) == "K004")  // FALL_BACK 처리.
                        {
                            // IC 리딩 실패, MS 리딩 시도. /////////////////////////////////////////////////////////////////////
                            isCardRead_Possible = false;    // 중복 리딩 방지
                            log.write_file_string(1, "MS카드리딩시작(FALL-BACK)");
                            ADDText("K004");
                            ADDText("MS 카드 리딩 시작");

                            // Mode "4" retries the same request as an MS read after the IC read
                            // returned K004.
                            Card_Out_Msg = cr.port1_proc_cardread(InputMsg, "4");

                            if (Card_Out_Msg.Length > 25 && Card_Out_Msg.Substring(10, 4) == "0000")  // 리딩 성공
                            {
                                if (Card_Out_Msg.Substring(5, 4) == "K990")
                                {
                                    if (Card_Out_Msg.Substring(10, 4) == "0000")
                                    {
                                        ADDText("K990");
                                        ADDText("사용자 강제 종료");
                                        outputMsg = "K990";
                                    }
                                    else
                                    {
                                        ADDText(Card_Out_Msg.Substring(10, 4));
                                        ADDText("사용자 강제 종료 실패");
                                        outputMsg = Card_Out_Msg.Substring(10, 4);
                                    }
                                }
                                else
                                {
                                    ///////////////////////////
                                    rc = pm.msg_020040_042040(InputMsg, Card_Out_Msg, out outputMsg);
                                    // The rc handling is the same as in the IC branch, but the
                                    // message comes from msg_020040_042040.
                                    string rcText = cf.LeftZero_return(rc);

                                    if (rc < 0)
                                    {
                                        ADDText(rcText);
                                        ADDText("MS 카드 거래 실패");
                                        outputMsg = rcText;
                                    }
                                    else if (rc == 8888)
                                    {
                                        ADDText(outputMsg);
                                        ADDText("MS 카드 거래 실패");
                                    }
                                    else
                                    {                                   //출력 메세지					
                                        _ = outputMsg.Substring(18, 4) == "0000";
                                        ADDText(rcText + outputMsg);
                                        outputMsg = rcText + outputMsg;
                                    }
                                }
                            }
                            else
                            {
                                // 짧은 응답(0051, K998, 0041)은 그 자체가 코드
                                string MS_Code = Card_Out_Msg.Length > 25 ? Card_Out_Msg.Substring(10, 4) : Card_Out_Msg;
                                // A failed MS read reports the status field of a long reply, or
                                // the whole reply when it is 25 characters or fewer.
                                ADDText(MS_Code);
                                ADDText("MS 카드 리딩 실패");
                                outputMsg = MS_Code;
                            }



                        }
                        else
                        {
                            // Any other IC status is passed through unchanged as the output code.
                            ADDText(Card_Out_Msg.Substring(10, 4));
                            ADDText("IC 카드 리딩 실패");
                            outputMsg = Card_Out_Msg.Substring(10, 4);
                        }
                    }
                    else if (Card_Out_Msg == "0041") // 카드 읽기 error
                    {
                        ADDText("0041");
                        outputMsg = "0041";
                    }
                    else if (Card_Out_Msg == "0033") // 카드 읽기 error
                    {
                        // A reply of 0033 is reported as 0034.
                        ADDText("0034");
                        outputMsg = "0034";
                    }
                    else if (Card_Out_Msg == "0051")
                    {
                        // A reply of 0051 becomes K083, and any short reply not listed here
                        // becomes K997.
                        ADDText("K083");
                        ADDText("카드 리딩 취소");
                        outputMsg = "K083";
                    }
                    else
                    {
                        ADDText("K997");
                        outputMsg = "K997";
                    }

                }
                else
                {
                    ADDText("0001");
                    ADDText("전문 길이 오류");
                    outputMsg = "0001";
                }
            }
            else // isCardRead_Possible == false
            {
                ADDText("K082");
                ADDText("명령 처리중...");
                outputMsg = "K082";
            }

            // Results are stored for Getrc and GetoutputMessage before the timer starts, and the
            // form closes about one second later.
            outputMSG_form = outputMsg;
            rc_form = rc;

            timer_End.Start();
            return rc;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
