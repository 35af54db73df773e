using Xunit;

namespace SantaKey.Tests
{
    public class KeyboardInputSenderTests
    {
        [Theory]
        [InlineData(BarcodeTerminator.CarriageReturn, true)]
        [InlineData(BarcodeTerminator.LineFeed, true)]
        [InlineData(BarcodeTerminator.CarriageReturnLineFeed, true)]
        [InlineData(BarcodeTerminator.Tab, true)]
        [InlineData(BarcodeTerminator.None, false)]
        public void TrySendTerminatorPressesAKeyOnlyForTerminatorsWithOne(BarcodeTerminator terminator, bool sent)
        {
            // None marks an idle flush with no terminator, so no key is pressed and false comes
            // back.
            Assert.Equal(sent, KeyboardInputSender.TrySendTerminator(terminator));
        }
    }
}
