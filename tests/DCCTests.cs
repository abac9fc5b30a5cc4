/*
 * Checks the DCC window on requests built by Customer.Request: an approved chip card, a fallback
 * to the stripe message and its cancellation, and the refusal of a request of the wrong length.
 */
using Xunit;

namespace TalveRel.Tests
{
    public class DCCTests : Customer
    {
        [Fact]
        public void Chip_card_is_approved_in_its_own_currency()
        {
            Insert("chip " + Foreign);
            DCC form = new DCC(Request(138550, dcc: true));
            Assert.Equal(0, form.Getrc());
            Assert.StartsWith("0000011001001C", form.GetoutputMessage());
            Assert.Contains("USD000000010000", form.GetoutputMessage());
        }

        [Fact]
        public void Falls_back_to_the_stripe_message()
        {
            Insert("fallback " + Foreign);
            DCC form = new DCC(Request(1000, dcc: true));
            Assert.Equal(0, form.Getrc());
            Assert.StartsWith("00000210020040", form.GetoutputMessage());

            // Reset before the second window, so that it starts from the same card-read state that
            // the Customer constructor sets.
            Define_Global.isCardRead_Possible = true;
            Insert("fallback cancel");
            Assert.Equal("0051", new DCC(Request(1000, dcc: true)).GetoutputMessage());
        }

        [Fact]
        public void A_message_that_is_not_144_characters_is_refused()
        {
            // Without dcc, Request pads to 102 characters, not 144.
            Assert.Equal("0001", new DCC(Request(1000)).GetoutputMessage());
        }
    }
}
