/*
 * Renders BookingTimeComponent on its own and checks that opening it with its button and clicking
 * the third table row sets both SelectedTime and the button's text to that row's slot text.
 */
using AppointmentBooking;
using Bunit;
using Xunit;

namespace Enterprise.Tests.App
{
    public class BookingTimeComponentTests : BunitContext
    {
        [Fact]
        public void ChoosingAnotherTimeSetsSelectedTime()
        {
            var cut = Render<BookingTimeComponent>();
            cut.Find("button").Click();
            cut.FindAll("tr")[2].Click();
            Assert.Equal("13:30 - 15:00 (1 slot available)", cut.Instance.SelectedTime);
            Assert.Equal("13:30 - 15:00 (1 slot available)", cut.Find("button").TextContent);
        }
    }
}
