using System.IO.Ports;

namespace SantaKey
{
    /// <summary>
    /// Configuration class for COM port settings
    /// </summary>
    public class SerialPortConfig
    {
        /// <summary>
        /// COM port name (e.g., COM1)
        /// </summary>
        public string PortName { get; set; } = string.Empty;

        /// <summary>
        /// Baud rate for communication
        /// </summary>
        public int BaudRate { get; set; }

        /// <summary>
        /// Number of data bits
        /// </summary>
        public int DataBits { get; set; }

        /// <summary>
        /// Parity setting
        /// </summary>
        public Parity Parity { get; set; }

        /// <summary>
        /// Stop bits setting
        /// </summary>
        public StopBits StopBits { get; set; }
    }
}
