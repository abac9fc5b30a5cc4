/*
 * Cash card window tests: each test calls the Customer helpers first, because the CashCard
 * constructor runs the whole transaction, then checks Getrc and GetoutputMessage. The message is
 * the return code through LeftZero_return, or a reader or screen code.
 */
using Xunit;

namespace TalveRel.Tests
{
    public class CashCardTests : Customer
    {
        [Fact]
        public void Type_3_card_is_approved_with_its_PIN()
        {
            Insert("cash " + Cash3);
            KeyPin("1357");
            CashCard form = new CashCard(Request(12000));
            Assert.Equal(0, form.Getrc());
            Assert.StartsWith("00000110010050", form.GetoutputMessage());
            Assert.Contains("1002003004005006", form.GetoutputMessage());
        }

        [Fact]
        public void Type_4_card_is_approved_on_the_account_the_customer_picks()
        {
            Insert("cash " + Cash4);
            KeyPin("2468");
            PickAccount(2);
            CashCard form = new CashCard(Request(12000));
            Assert.Equal(0, form.Getrc());
            Assert.StartsWith("0110010050", form.GetoutputMessage());
            Assert.Contains("5555666677778888", form.GetoutputMessage());
        }

        [Fact]
        public void The_host_refusing_or_missing_gives_its_code()
        {
            Insert("cash " + Cash3);
            KeyPin("9999");
            CashCard form = new CashCard(Request(12000));
            Assert.Equal(8888, form.Getrc());
            Assert.Contains("1007", form.GetoutputMessage());

            // The window before may leave the read gate closed; reopening it keeps this one from
            // being refused with K082.
            Define_Global.isCardRead_Possible = true;
            // No host answers on port 1, so the connect fails with -1, written as "-001".
            Define_Global.g_HOST_PORT = "1";
            CashCard unreachable = new CashCard(Request(12000));
            Assert.Equal(-1, unreachable.Getrc());
            Assert.Equal("-001", unreachable.GetoutputMessage());
        }

        [Fact]
        public void At_a_kiosk_the_PIN_is_keyed_on_the_screen()
        {
            // Kiosk with internal sign: the PIN is taken on the on-screen keypad.
            Define_Global.g_IS_KIOSK = Define_Global.g_INTERNAL_SIGN = "Y";
            Insert("cash " + Cash3);
            KeyOnPad("1357");
            CashCard form = new CashCard(Request(12000));
            Assert.Equal(0, form.Getrc());
            Assert.StartsWith("00000110010050", form.GetoutputMessage());

            Define_Global.isCardRead_Possible = true;
            Insert("cash " + Cash4);
            KeyOnPad("", "취소");
            CashCard cancelled = new CashCard(Request(12000));
            // Cancelling the keypad ends with -4, written as "-004".
            Assert.Equal(-4, cancelled.Getrc());
            Assert.Equal("-004", cancelled.GetoutputMessage());
        }

        [Fact]
        public void Cancel_reports_S054()
        {
            Insert("cancel");
            CashCard form = new CashCard(Request(12000));
            // A cancel at the reader gives rc 83 and K083, and the window stays usable for its 취소
            // button.
            Assert.Equal(83, form.Getrc());
            Assert.Equal("K083", form.GetoutputMessage());
            object sender = null;
            // Attached after construction, so only the event raised by the 취소 click is seen.
            form.FormSendEvent += o => sender = o;
            Click(form, "취소");
            Assert.NotNull(sender);
            Assert.Equal(54, form.Getrc());
            Assert.Equal("S054", form.GetoutputMessage());
        }
    }
}
