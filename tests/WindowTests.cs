/*
 * Checks window behaviour shared by the payment forms: cancel raises FormSendEvent with S052,
 * windows close on their own after a result, and erasing card data overwrites only the string
 * passed in.
 */
using Xunit;

namespace TalveRel.Tests
{
    public class WindowTests : Customer
    {
        [Fact]
        public void Cancel_raises_FormSendEvent_with_S052()
        {
            Insert("cancel");
            DCC form = new DCC(Request(1000, dcc: true));
            object sender = null;
            // Subscribed before the click so that the event is caught.
            form.FormSendEvent += o => sender = o;
            Click(form, "취소");
            Assert.NotNull(sender);
            Assert.Equal(52, form.Getrc());
            Assert.Equal("S052", form.GetoutputMessage());
        }

        [Fact]
        public void The_window_closes_a_second_after_its_result()
        {
            Insert("chip " + Credit);
            CreditCard form = new CreditCard(Request(1000));
            Assert.False(form.IsDisposed);
            // Forty passes of DoEvents with 50 ms sleeps give the window's delayed close time to
            // run.
            Pump(2000);
            Assert.True(form.IsDisposed);
            Assert.True(Define_Global.isCardRead_Possible);

            Insert("cash " + Cash3);
            KeyPin("1357");
            CashCard cash = new CashCard(Request(12000));
            // Reset between the two windows so that both are open together; the next pump must
            // close both.
            Define_Global.isCardRead_Possible = true;
            Insert("chip " + Foreign);
            DCC dcc = new DCC(Request(1000, dcc: true));
            Pump(2000);
            Assert.True(cash.IsDisposed);
            Assert.True(dcc.IsDisposed);
        }

        [Fact]
        public void Erasing_card_data_spares_shared_literals()
        {
            Process_Security security = new Process_Security();
            string data = new string('9', 4);
            security.erase_memory_string(data);
            security.erase_memory_string("0051");
            Assert.Equal("\0\0\0\0", data);
            // Concat builds a new 0051 at run time, which equals the literal only if erasing left
            // the interned literal untouched.
            Assert.Equal("0051", string.Concat("00", "51"));
        }
    }
}
