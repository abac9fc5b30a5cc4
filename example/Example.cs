using System;
using System.Configuration;
using System.Threading;
using System.Windows.Forms;

namespace TalveRel.Example
{
    /// <summary>
    /// Does the point-of-sale program's part: applies the settings of Example.exe.config, opens
    /// the named window with the request message (its constructor runs the approval) and prints
    /// the result. While a signature is awaited ("S000"), the window's message loop runs and Enter
    /// completes the signature step.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe <CreditCard|CashCard|DCC|UnionPay> <request message>");
                return 2;
            }
            foreach (string key in ConfigurationManager.AppSettings)
            {
                typeof(Define_Global).GetField(key).SetValue(null, ConfigurationManager.AppSettings[key]);
            }
            Form form;
            Func<int> sign = null;
            switch (args[0])
            {
                case "CreditCard":
                    CreditCard credit = new CreditCard(args[1]);
                    credit.FormSendEvent += sender => Finish("FormSendEvent");
                    (form, rc, message, sign) = (credit, credit.Getrc, credit.GetoutputMessage, credit.CreditCard_Approval_KIOSK_INTERNAL_SIGN);
                    break;
                case "CashCard":
                    CashCard cash = new CashCard(args[1]);
                    cash.FormSendEvent += sender => Finish("FormSendEvent");
                    (form, rc, message) = (cash, cash.Getrc, cash.GetoutputMessage);
                    break;
                case "DCC":
                    DCC dcc = new DCC(args[1]);
                    dcc.FormSendEvent += sender => Finish("FormSendEvent");
                    (form, rc, message) = (dcc, dcc.Getrc, dcc.GetoutputMessage);
                    break;
                case "UnionPay":
                    UnionPay unionPay = new UnionPay(args[1]);
                    (form, rc, message, sign) = (unionPay, unionPay.Getrc, unionPay.GetoutputMessage, unionPay.Unionpay_Approval_KIOSK_INTERNAL_SIGN);
                    break;
                default:
                    Console.Error.WriteLine("unknown window: " + args[0]);
                    return 2;
            }
            if (message() != "S000")
            {
                Print("result");
                return 0;
            }
            Print("signature awaited, press Enter when it is done");
            // UnionPay is never shown: its handle is made here so that the step can be invoked on it.
            _ = form.Handle;
            new Thread(() =>
            {
                Console.ReadLine();
                form.BeginInvoke((Action)(() =>
                {
                    sign();
                    Finish("after the signature");
                }));
            }) { IsBackground = true }.Start();
            // The signature timeout closes the window.
            form.FormClosed += (sender, e) => Finish("window closed");
            Application.Run();
            return 0;
        }

        private static Func<int> rc;

        private static Func<string> message;

        private static void Print(string what)
        {
            Console.WriteLine(what + ": Getrc " + rc() + ", GetoutputMessage " + message());
        }

        /// <summary>
        /// Prints the result and ends the message loop.
        /// </summary>
        private static void Finish(string what)
        {
            Print(what);
            Application.ExitThread();
        }
    }
}
