using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalveRel.Tests
{
    /// <summary>
    /// Base of every test: the settings that point the windows at the stand-ins that run.sh
    /// starts, and what the customer does there (the inserted card, the PIN, the account).
    /// </summary>
    public abstract class Customer
    {
        protected const string Credit = "4518000012345678";
        protected const string LowLimit = "5409000087654321";
        protected const string Foreign = "4000123400001111";
        protected const string UnionPayCard = "6250940012345678";
        protected const string Cash3 = "9490000011110001";
        protected const string Cash4 = "9490000022220002";

        private static readonly string Run = Environment.GetEnvironmentVariable("TALVEREL_RUN") ?? "/tmp/talverel";

        protected Customer()
        {
            // A control touched from another thread than its window's throws, as on Windows.
            Control.CheckForIllegalCrossThreadCalls = true;
            Define_Global.g_READER_PORT = Path.Combine(Run, "reader");
            Define_Global.g_READER_TIMEOUT = "5";
            Define_Global.g_HOST_PORT = Environment.GetEnvironmentVariable("TALVEREL_HOST_PORT") ?? "9100";
            Define_Global.g_IS_KIOSK = "N";
            Define_Global.g_INTERNAL_SIGN = "N";
            Define_Global.g_SIGN_TIMEOUT_FLAG = "30";
            Define_Global.isCardRead_Possible = true;
            KeyPin("");
            PickAccount(1);
        }

        /// <summary>"chip NUMBER", "swipe NUMBER", "fallback NUMBER", "cash NUMBER", "cancel", "error CODE", "none".</summary>
        protected static void Insert(string card) => File.WriteAllText(Path.Combine(Run, "card"), card);

        protected static void KeyPin(string pin) => File.WriteAllText(Path.Combine(Run, "pin"), pin);

        protected static void PickAccount(int index) => File.WriteAllText(Path.Combine(Run, "account"), index.ToString());

        /// <summary>A 102-character request (144 with dcc): type, original approval number, months, amount.</summary>
        protected static string Request(int amount, string type = "0100", string original = "", bool dcc = false)
        {
            return (type + original.PadRight(28) + "00" + amount.ToString("D12")).PadRight(dcc ? 144 : 102);
        }

        /// <summary>The approval number of a "0000" + reply result.</summary>
        protected static string ApprovalNumber(string output) => output.Substring(26, 8);

        /// <summary>Runs the windows' message loop for a while, as the caller's program does.</summary>
        protected static void Pump(int milliseconds)
        {
            for (int i = 0; i < milliseconds / 50; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        protected static void Click(Form form, string text)
        {
            form.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// Keys digits and 확인 (or 취소) on the NumKeyPad that the window under test is about to
        /// open, as a customer at the kiosk screen does.
        /// </summary>
        protected static void KeyOnPad(string digits, string close = "확인")
        {
            new Thread(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    NumKeyPad pad = Application.OpenForms.OfType<NumKeyPad>().FirstOrDefault(p => p.Visible);
                    if (pad != null)
                    {
                        pad.BeginInvoke((Action)(() =>
                        {
                            foreach (char digit in digits)
                            {
                                Click(pad, digit.ToString());
                            }
                            Click(pad, close);
                        }));
                        return;
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
