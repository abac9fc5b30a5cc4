using Xunit;

namespace TalveRel.Tests
{
    public class UnionPayTests : Customer
    {
        [Fact]
        public void Chip_card_is_approved_with_the_PIN()
        {
            Insert("chip " + UnionPayCard);
            KeyPin("4321");
            UnionPay form = new UnionPay(Request(8000));
            Assert.StartsWith("00000110010017", form.GetoutputMessage());
            Assert.Equal(0, form.incomplite_data());
        }

        [Fact]
        public void A_wrong_or_missing_PIN_approves_nothing()
        {
            Insert("chip " + UnionPayCard);
            KeyPin("1111");
            UnionPay wrong = new UnionPay(Request(8000));
            Assert.Contains("1004", wrong.GetoutputMessage());

            Define_Global.isCardRead_Possible = true;
            KeyPin("");
            // Built without a request, so the input is set and Unionpay_Approval is called by
            // hand; with the empty PIN it returns below zero and leaves -001.
            UnionPay none = new UnionPay();
            none.SetInputMessage(Request(8000));
            Assert.True(none.Unionpay_Approval(Request(8000)) < 0);
            Assert.Equal("-001", none.GetoutputMessage());
        }

        [Fact]
        public void Kiosk_reader_answers_without_a_card_approve_nothing()
        {
            Define_Global.g_IS_KIOSK = Define_Global.g_INTERNAL_SIGN = "Y";
            Insert("cancel");
            UnionPay cancelled = new UnionPay(Request(60000));
            Assert.Equal("", cancelled.GetoutputMessage());
            Assert.Equal("", cancelled.incomplite_credit);

            Define_Global.isCardRead_Possible = true;
            Insert("fallback cancel");
            Assert.Equal("K997", new UnionPay(Request(60000)).GetoutputMessage());
        }

        [Fact]
        public void Kiosk_holds_the_card_until_the_signature_then_approves()
        {
            Define_Global.g_IS_KIOSK = Define_Global.g_INTERNAL_SIGN = "Y";
            Insert("chip " + UnionPayCard);
            UnionPay form = new UnionPay(Request(60000));
            // With an internal signature, the first pass only holds the card and answers S000; no
            // PIN is keyed in this test, unlike the -001 case above.
            Assert.Equal("S000", form.GetoutputMessage());

            Assert.Equal(0, form.Unionpay_Approval_KIOSK_INTERNAL_SIGN());
            Assert.StartsWith("00000110010010", form.GetoutputMessage());
            Assert.NotEqual("", form.incomplite_credit);
        }

        [Fact]
        public void Kiosk_approves_held_card_data_with_the_PIN_keyed_on_the_screen()
        {
            Define_Global.g_IS_KIOSK = "Y";
            Insert("chip " + UnionPayCard);
            UnionPay form = new UnionPay();
            form.SetInputMessage(Request(9000));
            string data = new Process_CardReader().port1_proc_cardread(Request(9000), "1");
            form.SetCCKIOSKText(data);
            // Started before Unionpay_Approval_KIOSK, because its thread polls every 100 ms, up to
            // 100 times, for the visible NumKeyPad that this call opens.
            KeyOnPad("4321");
            Assert.Equal(0, form.Unionpay_Approval_KIOSK());
            Assert.StartsWith("00000110010017", form.GetoutputMessage());
            // Approval overwrites the held card data in place with NUL characters.
            Assert.Equal(new string('\0', data.Length), data);
        }
    }
}
