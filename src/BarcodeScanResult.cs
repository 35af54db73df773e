/*
 * Holds one barcode scan as read-only values set once in the constructor, so the decoded text
 * travels with the encoding, terminator and raw payload and frame bytes it came from.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using SantaKey.Properties;

namespace SantaKey
{
    public sealed class BarcodeScanResult
    {
        public BarcodeScanResult(
            string text,
            string suffixKey,
            BarcodeEncodingMode encoding,
            BarcodeTerminator terminator,
            byte[] payloadBytes,
            byte[] frameBytes)
        {
            // Null text or suffix becomes an empty string and null arrays become empty arrays, so
            // readers never need null checks.
            Text = text ?? string.Empty;
            SuffixKey = suffixKey ?? string.Empty;
            Encoding = encoding;
            Terminator = terminator;
            PayloadBytes = payloadBytes ?? Array.Empty<byte>();
            FrameBytes = frameBytes ?? Array.Empty<byte>();
        }

        public string Text { get; }
        public string SuffixKey { get; }
        public BarcodeEncodingMode Encoding { get; }
        public BarcodeTerminator Terminator { get; }
        public byte[] PayloadBytes { get; }
        public byte[] FrameBytes { get; }
    }
}
