/*
 * Keypad dialog: each digit appends its label to password and shows that many stars in the
 * read-only box, 정정 clears both, and 확인 or 취소 end ShowDialog with OK or Cancel through their
 * DialogResult.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace TalveRel
{
    /// <summary>
    /// On-screen keypad for a kiosk without a keyboard. The digits keyed are kept in password and
    /// shown only as '*'. 확인 closes with OK, 취소 with Cancel.
    /// </summary>
    public class NumKeyPad : Form
    {
        public StringBuilder password = new StringBuilder();

        private TextBox textBox_Password;

        public NumKeyPad()
        {
            InitializeComponent();
        }

        private void button_Digit_Click(object sender, EventArgs e)
        {
            password.Append(((Button)sender).Text);
            textBox_Password.Text = new string('*', password.Length);
        }

        private void button_Correct_Click(object sender, EventArgs e)
        {
            password.Clear();
            textBox_Password.Text = string.Empty;
        }

        private Button AddButton(string text, int index, EventHandler click)
        {
            Button button = new System.Windows.Forms.Button();
            button.Font = new System.Drawing.Font("돋움", 18f, System.Drawing.FontStyle.Bold);
            // Three columns 90 pixels apart and rows 70 apart: index 10 ("0") lands at (110, 280),
            // and 확인 at 12 and 취소 at 14 take the two corners of row 4, leaving 11 and 13 empty.
            button.Location = new System.Drawing.Point(20 + index % 3 * 90, 70 + index / 3 * 70);
            button.Size = new System.Drawing.Size(80, 60);
            button.Text = text;
            button.Click += click;
            base.Controls.Add(button);
            return button;
        }

        private void InitializeComponent()
        {
            textBox_Password = new System.Windows.Forms.TextBox();
            base.SuspendLayout();
            textBox_Password.Font = new System.Drawing.Font("돋움", 18f, System.Drawing.FontStyle.Bold);
            textBox_Password.Location = new System.Drawing.Point(20, 20);
            textBox_Password.Name = "textBox_Password";
            textBox_Password.ReadOnly = true;
            textBox_Password.Size = new System.Drawing.Size(260, 35);
            base.Controls.Add(textBox_Password);
            for (int i = 1; i <= 9; i++)
            {
                AddButton(i.ToString(), i - 1, button_Digit_Click);
            }
            AddButton("정정", 9, button_Correct_Click);
            AddButton("0", 10, button_Digit_Click);
            AddButton("확인", 12, null).DialogResult = System.Windows.Forms.DialogResult.OK;
            AddButton("취소", 14, null).DialogResult = System.Windows.Forms.DialogResult.Cancel;
            base.BackColor = System.Drawing.Color.White;
            base.ClientSize = new System.Drawing.Size(300, 420);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            base.Name = "NumKeyPad";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            base.TopMost = true;
            Text = "비밀번호 입력";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
