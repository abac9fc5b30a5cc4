/*
 * Credit card window tests: the Customer helpers set up the card before each window is built,
 * since the constructor or the 승인 click runs the reader and host exchange. They cover approval,
 * cancellation, stripe fallback, reader and host failures, and the kiosk flow in which the card is
 * held at S000 until the signature step or its timeout. Tests that open a second window reopen
 * isCardRead_Possible by hand first.
 */
using Xunit;

namespace TalveRel.Tests
{
    public class CreditCardTests : Customer
    {
        [Fact]
        public void Approves_a_chip_card_through_the_reader_and_the_host()
        {
            Insert("chip " + Credit);
            CreditCard form = new CreditCard(Request(15000));
            Assert.Equal(0, form.Getrc());
            // Output is "0000" and the reply: type 0110, code 010010, the terminal number
            // TR000001, then the response code again at 18 to 21 of the reply.
            Assert.StartsWith("00000110010010TR0000010000", form.GetoutputMessage());
            Assert.NotEqual("00000000", ApprovalNumber(form.GetoutputMessage()));
        }

        [Fact]
        public void The_OK_button_approves_the_message_set_before()
        {
            Insert("chip " + Credit);
            CreditCard form = new CreditCard();
            form.SetInputMessage(Request(1000));
            // Here the approval runs on the 승인 click, using the message SetInputMessage stored.
            Click(form, "승인");
            Assert.Equal(0, form.Getrc());
            Assert.StartsWith("00000110010010", form.GetoutputMessage());
        }

        [Fact]
        public void A_cancellation_request_cancels_the_approval_it_names()
        {
            Insert("chip " + Credit);
            string approval = new CreditCard(Request(2000)).GetoutputMessage();
            Define_Global.isCardRead_Possible = true;
            // A "0400" request is sent as a cancellation, whose reply reads 0410 with code 040010.
            CreditCard form = new CreditCard(Request(2000, "0400", ApprovalNumber(approval)));
            Assert.Equal(0, form.Getrc());
            Assert.StartsWith("00000410040010", form.GetoutputMessage());
        }

        [Fact]
        public void Falls_back_to_the_stripe_when_the_chip_cannot_be_read()
        {
            Insert("fallback " + Credit);
            CreditCard form = new CreditCard(Request(3000));
            Assert.Equal(0, form.Getrc());
            // The chip failure shows K004 in the window text, yet the stripe read is still
            // approved.
            Assert.Contains("K004", form.GetMsgText());
            Assert.StartsWith("00000110010010", form.GetoutputMessage());
        }

        [Fact]
        public void Reader_answers_without_a_card_end_the_transaction()
        {
            Insert("cancel");
            Assert.Equal("K083", new CreditCard(Request(1000)).GetoutputMessage());

            Define_Global.isCardRead_Possible = true;
            Insert("error K001");
            CreditCard failed = new CreditCard(Request(1000));
            Assert.Equal("K001", failed.GetoutputMessage());
            Assert.Contains("[K001]리더기 에러", failed.GetMsgText());

            Define_Global.isCardRead_Possible = true;
            // A one-second reader timeout with no answer makes exchange give up with K998.
            Define_Global.g_READER_TIMEOUT = "1";
            Insert("none");
            Assert.Equal("K998", new CreditCard(Request(1000)).GetoutputMessage());

            Define_Global.isCardRead_Possible = true;
            // A path that cannot be opened as a port makes exchange return 0041.
            Define_Global.g_READER_PORT = "/dev/null/reader";
            Assert.Equal("0041", new CreditCard(Request(1000)).GetoutputMessage());
        }

        [Fact]
        public void Kiosk_reports_a_cancel_at_the_reader()
        {
            Define_Global.g_IS_KIOSK = Define_Global.g_INTERNAL_SIGN = "Y";
            Insert("cancel");
            Assert.Equal("K083", new CreditCard(Request(60000)).GetoutputMessage());
        }

        [Fact]
        public void The_host_refusing_or_missing_gives_its_code()
        {
            Insert("chip " + LowLimit);
            CreditCard refused = new CreditCard(Request(40000));
            Assert.Equal(8888, refused.Getrc());
            Assert.Contains("1003", refused.GetoutputMessage());

            Define_Global.isCardRead_Possible = true;
            Define_Global.g_HOST_PORT = "1";
            CreditCard unreachable = new CreditCard(Request(1000));
            Assert.True(unreachable.Getrc() < 0);
            Assert.Equal("-001", unreachable.GetoutputMessage());
        }

        [Fact]
        public void A_short_message_or_a_busy_reader_is_refused_before_reading()
        {
            Insert("chip " + Credit);
            // A 50-character message is refused with 0001, yet the gate stays closed, so the next
            // window gets K082.
            Assert.Equal("0001", new CreditCard(new string('0', 50)).GetoutputMessage());
            Assert.False(Define_Global.isCardRead_Possible);
            Assert.Equal("K082", new CreditCard(Request(1000)).GetoutputMessage());
        }

        [Fact]
        public void Kiosk_holds_the_card_until_the_signature_then_approves()
        {
            Define_Global.g_IS_KIOSK = Define_Global.g_INTERNAL_SIGN = "Y";
            Insert("chip " + Credit);
            CreditCard form = new CreditCard(Request(60000));
            Assert.Equal("S000", form.GetoutputMessage());
            // GetCCKIOSKText returns the held card data; the reference is kept to check its
            // erasure later.
            string held = form.GetCCKIOSKText();
            Assert.Contains("=3012201", held);

            // 승인 again while the card is held: refused, and the window goes on waiting.
            Click(form, "승인");
            Pump(1500);
            // After pumping, the window still exists and still waits at S000, so the second 승인 did
            // not end it.
            Assert.False(form.IsDisposed);
            Assert.Equal("S000", form.GetoutputMessage());

            Assert.Equal(0, form.CreditCard_Approval_KIOSK_INTERNAL_SIGN());
            Assert.StartsWith("00000110010010", form.GetoutputMessage());
            Assert.Equal("", form.GetCCKIOSKText());
            // held is the same string object, so all NULs proves it was overwritten in place
            // rather than replaced; incomplite_credit keeps the pending record.
            Assert.Equal(new string('\0', held.Length), held);
            Assert.NotEqual("", form.incomplite_credit);
        }

        [Fact]
        public void Kiosk_approves_card_data_handed_in()
        {
            Insert("chip " + Credit);
            CreditCard form = new CreditCard();
            form.SetInputMessage(Request(70000));
            string data = new Process_CardReader().port1_proc_cardread(Request(70000), "1");
            form.SetCCKIOSKText(data);
            Assert.Equal(0, form.CreditCard_Approval_KIOSK());
            Assert.StartsWith("00000110010010", form.GetoutputMessage());
            // The string read from the reader was handed in unchanged, so approval must leave that
            // very object all NULs.
            Assert.Equal(new string('\0', data.Length), data);
        }

        [Fact]
        public void Kiosk_signature_timeout_drops_the_held_card()
        {
            Define_Global.g_IS_KIOSK = Define_Global.g_INTERNAL_SIGN = "Y";
            Define_Global.g_SIGN_TIMEOUT_FLAG = "1";
            Insert("chip " + Credit);
            CreditCard form = new CreditCard(Request(60000));
            Assert.Equal("S000", form.GetoutputMessage());
            string held = form.GetCCKIOSKText();
            Pump(2500);
            // With a one-second signature timeout, 2.5 seconds of pumping is enough for S001 with
            // rc 60 and the held card erased.
            Assert.Equal("S001", form.GetoutputMessage());
            Assert.Equal(60, form.Getrc());
            Assert.Equal("", form.GetCCKIOSKText());
            Assert.Equal(new string('\0', held.Length), held);
        }

        [Fact]
        public void Kiosk_refuses_a_chip_card_that_was_swiped()
        {
            Define_Global.g_IS_KIOSK = Define_Global.g_INTERNAL_SIGN = "Y";
            Insert("swipe " + Credit);
            CreditCard form = new CreditCard(Request(60000));
            // A swiped card at a kiosk is refused with rc 70; the window then closes itself and
            // reopens the read gate.
            Assert.Equal(70, form.Getrc());
            Pump(1500);
            Assert.True(form.IsDisposed);
            Assert.True(Define_Global.isCardRead_Possible);
        }

        [Fact]
        public void The_pending_record_takes_the_approval_back()
        {
            Insert("chip " + Credit);
            CreditCard form = new CreditCard(Request(4000));
            // The first incomplite_data sends the kept reversal and is accepted; a second call is
            // refused by the host with 8888.
            Assert.Equal(0, form.incomplite_data());
            Assert.Equal(8888, form.incomplite_data());
        }
    }
}
