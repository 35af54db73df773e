using System.Text;
using Xunit;

namespace SantaKey.Tests
{
    public class BarcodeStreamParserTests
    {
        /// <summary>
        /// xUnit makes a new test-class instance for every test, so each test starts with an empty
        /// parser.
        /// </summary>
        private readonly BarcodeStreamParser parser = new BarcodeStreamParser(BarcodeEncodingMode.Auto, BarcodeTerminator.Auto);

        private IReadOnlyList<BarcodeScanResult> Append(string chunk)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(chunk);
            return parser.Append(bytes, bytes.Length);
        }

        [Fact]
        public void ScanSplitOverChunksIsOneScan()
        {
            Assert.Empty(Append("ABC"));
            Assert.True(parser.HasPendingData);
            // "XY" after the CR has no terminator yet. It stays buffered, which is why
            // HasPendingData is true again after the scan.
            var scans = Append("123\rXY");

            var scan = Assert.Single(scans);
            Assert.Equal("ABC123", scan.Text);
            Assert.Equal(Encoding.ASCII.GetBytes("ABC123"), scan.PayloadBytes);
            // FrameBytes keeps the terminator that ended the scan; PayloadBytes and Text leave it
            // out.
            Assert.Equal(Encoding.ASCII.GetBytes("ABC123\r"), scan.FrameBytes);
            Assert.True(parser.HasPendingData);
        }

        [Theory]
        [InlineData("A\r", BarcodeTerminator.CarriageReturn, "{ENTER}")]
        [InlineData("A\n", BarcodeTerminator.LineFeed, "{ENTER}")]
        [InlineData("A\r\n", BarcodeTerminator.CarriageReturnLineFeed, "{ENTER}")]
        [InlineData("A\t", BarcodeTerminator.Tab, "{TAB}")]
        public void EachTerminatorEndsAScanWithItsSuffixKey(string input, BarcodeTerminator terminator, string suffixKey)
        {
            var scan = Assert.Single(Append(input));
            Assert.Equal("A", scan.Text);
            Assert.Equal(terminator, scan.Terminator);
            Assert.Equal(suffixKey, scan.SuffixKey);
            Assert.False(parser.HasPendingData);
        }

        [Fact]
        public void CarriageReturnLineFeedSplitBetweenChunksMakesOneScan()
        {
            // A CR ends the scan at once. The LF arriving in the next chunk must not yield an
            // empty scan of its own.
            var first = Assert.Single(Append("ONE\r"));
            Assert.Equal("ONE", first.Text);
            var second = Assert.Single(Append("\nTWO\r\n"));
            Assert.Equal("TWO", second.Text);
        }

        [Fact]
        public void TerminatorOtherThanAutoIsUsedAlone()
        {
            // With a fixed terminator, the other terminator bytes are ordinary payload, so the CR
            // stays in the text.
            var tabOnly = new BarcodeStreamParser(BarcodeEncodingMode.Auto, BarcodeTerminator.Tab);
            byte[] bytes = Encoding.ASCII.GetBytes("A\rB\tC");
            var scan = Assert.Single(tabOnly.Append(bytes, bytes.Length));
            Assert.Equal("A\rB", scan.Text);
            Assert.Equal(BarcodeTerminator.Tab, scan.Terminator);
        }

        [Fact]
        public void IdleFlushReturnsPendingBytesWithoutTerminatorOnce()
        {
            // Flushing with nothing buffered yields no scan. After one flush the buffer is empty,
            // so a second flush yields none.
            Assert.Empty(parser.FlushIdle());
            Append("NOEND");

            var scan = Assert.Single(parser.FlushIdle());
            Assert.Equal("NOEND", scan.Text);
            Assert.Equal(BarcodeTerminator.None, scan.Terminator);
            Assert.Equal(string.Empty, scan.SuffixKey);
            Assert.False(parser.HasPendingData);
            Assert.Empty(parser.FlushIdle());
        }

        [Fact]
        public void BytesThatAreNotUtf8AreReadAsLatin1()
        {
            // 0xE9 followed by CR is not valid UTF-8, so this scan falls back to Latin-1. The next
            // scan is judged on its own bytes and decodes as UTF-8.
            byte[] latin1 = { 0x43, 0x61, 0x66, 0xE9, 0x0D };
            var scan = Assert.Single(parser.Append(latin1, latin1.Length));
            Assert.Equal("Café", scan.Text);
            Assert.Equal(BarcodeEncodingMode.Latin1, scan.Encoding);

            var utf8 = Assert.Single(Append("Xin chào\r"));
            Assert.Equal("Xin chào", utf8.Text);
            Assert.Equal(BarcodeEncodingMode.Utf8, utf8.Encoding);
        }

        [Fact]
        public void ResetDropsPendingBytes()
        {
            Append("OLD");
            parser.Reset();
            Assert.False(parser.HasPendingData);
            Assert.Equal("NEW", Assert.Single(Append("NEW\r")).Text);
        }
    }
}
