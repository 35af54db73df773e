using System.Text;

namespace SantaKey
{
    /// <summary>
    /// How the bytes of a scan are decoded into text
    /// </summary>
    public enum BarcodeEncodingMode
    {
        // UTF-8 where the bytes are valid UTF-8, else Latin-1
        Auto,
        Utf8,
        Latin1
    }

    /// <summary>
    /// The bytes that end a scan
    /// </summary>
    public enum BarcodeTerminator
    {
        // CR, LF, CR LF and Tab all end a scan
        Auto,
        // The scan was flushed after the idle time, without terminator
        None,
        CarriageReturn,
        LineFeed,
        CarriageReturnLineFeed,
        Tab
    }

    /// <summary>
    /// Cuts the bytes from the scanner into scans at their terminators
    /// </summary>
    public sealed class BarcodeStreamParser
    {
        private const byte CarriageReturn = 0x0D;
        private const byte LineFeed = 0x0A;
        private const byte Tab = 0x09;
        private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private readonly BarcodeEncodingMode _encoding;
        private readonly BarcodeTerminator _terminator;
        // Append runs on the serial thread, the other members on the UI thread.
        private readonly object _sync = new object();
        private readonly List<byte> _pending = new List<byte>();
        // A CR ended the last chunk; an LF that comes next belongs to it.
        private bool _skipLineFeed;

        public BarcodeStreamParser(BarcodeEncodingMode encoding, BarcodeTerminator terminator)
        {
            _encoding = encoding;
            _terminator = terminator;
        }

        /// <summary>
        /// Bytes wait without a terminator
        /// </summary>
        public bool HasPendingData
        {
            get
            {
                lock (_sync)
                {
                    return _pending.Count > 0;
                }
            }
        }

        /// <summary>
        /// Add the first count bytes of the buffer and return the scans they complete, in order
        /// </summary>
        public IReadOnlyList<BarcodeScanResult> Append(byte[] buffer, int count)
        {
            var scans = new List<BarcodeScanResult>();
            lock (_sync)
            {
                for (int i = 0; i < count; i++)
                {
                    byte b = buffer[i];
                    if (_skipLineFeed)
                    {
                        _skipLineFeed = false;
                        if (b == LineFeed)
                        {
                            continue;
                        }
                    }

                    _pending.Add(b);
                    BarcodeTerminator found = MatchTerminator(b);
                    if (found == BarcodeTerminator.CarriageReturn && _terminator == BarcodeTerminator.Auto)
                    {
                        // CR LF makes one scan, also when the LF comes with the next chunk.
                        if (i + 1 < count && buffer[i + 1] == LineFeed)
                        {
                            _pending.Add(LineFeed);
                            i++;
                            found = BarcodeTerminator.CarriageReturnLineFeed;
                        }
                        else
                        {
                            _skipLineFeed = true;
                        }
                    }

                    if (found != BarcodeTerminator.None)
                    {
                        scans.Add(TakeScan(found));
                    }
                }
            }
            return scans;
        }

        /// <summary>
        /// Return what is pending as one scan without terminator
        /// </summary>
        public IReadOnlyList<BarcodeScanResult> FlushIdle()
        {
            lock (_sync)
            {
                if (_pending.Count == 0)
                {
                    return Array.Empty<BarcodeScanResult>();
                }
                return new[] { TakeScan(BarcodeTerminator.None) };
            }
        }

        /// <summary>
        /// Drop what is pending
        /// </summary>
        public void Reset()
        {
            lock (_sync)
            {
                _pending.Clear();
                _skipLineFeed = false;
            }
        }

        private BarcodeTerminator MatchTerminator(byte b)
        {
            BarcodeTerminator found = b == CarriageReturn ? BarcodeTerminator.CarriageReturn
                : b == LineFeed ? BarcodeTerminator.LineFeed
                : b == Tab ? BarcodeTerminator.Tab
                : BarcodeTerminator.None;
            if (_terminator == BarcodeTerminator.CarriageReturnLineFeed && found == BarcodeTerminator.LineFeed &&
                _pending.Count >= 2 && _pending[_pending.Count - 2] == CarriageReturn)
            {
                return BarcodeTerminator.CarriageReturnLineFeed;
            }
            // A terminator other than Auto is used alone.
            return _terminator == BarcodeTerminator.Auto || found == _terminator ? found : BarcodeTerminator.None;
        }

        private BarcodeScanResult TakeScan(BarcodeTerminator terminator)
        {
            byte[] frame = _pending.ToArray();
            _pending.Clear();
            int terminatorLength = terminator == BarcodeTerminator.None ? 0 : terminator == BarcodeTerminator.CarriageReturnLineFeed ? 2 : 1;
            byte[] payload = new byte[frame.Length - terminatorLength];
            Array.Copy(frame, payload, payload.Length);

            BarcodeEncodingMode encoding = _encoding;
            if (encoding == BarcodeEncodingMode.Auto)
            {
                encoding = IsValidUtf8(payload) ? BarcodeEncodingMode.Utf8 : BarcodeEncodingMode.Latin1;
            }
            string text = (encoding == BarcodeEncodingMode.Utf8 ? Encoding.UTF8 : Latin1).GetString(payload);
            string suffixKey = terminator == BarcodeTerminator.None ? string.Empty
                : terminator == BarcodeTerminator.Tab ? "{TAB}"
                : "{ENTER}";
            return new BarcodeScanResult(text, suffixKey, encoding, terminator, payload, frame);
        }

        private static bool IsValidUtf8(byte[] bytes)
        {
            try
            {
                StrictUtf8.GetString(bytes);
                return true;
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
        }
    }
}
