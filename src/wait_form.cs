/*
 * Borderless, topmost 300 by 100 window, kept off the taskbar, filled by one centered label asking
 * the user to wait.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalveRel
{
    /// <summary>
    /// Small borderless "please wait" window shown while the host is asked.
    /// </summary>
    public class wait_form : Form
    {
        private Label label_Wait;

        public wait_form()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            label_Wait = new System.Windows.Forms.Label();
            base.SuspendLayout();
            label_Wait.Dock = System.Windows.Forms.DockStyle.Fill;
            label_Wait.Font = new System.Drawing.Font("돋움", 16f, System.Drawing.FontStyle.Bold);
            label_Wait.Name = "label_Wait";
            label_Wait.Text = "잠시만 기다려 주세요...";
            label_Wait.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            base.BackColor = System.Drawing.Color.White;
            base.ClientSize = new System.Drawing.Size(300, 100);
            base.Controls.Add(label_Wait);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            base.Name = "wait_form";
            base.ShowInTaskbar = false;
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            base.TopMost = true;
            Text = "wait_form";
            base.ResumeLayout(false);
        }
    }
}
