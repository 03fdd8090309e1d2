// Stand-in for the InTheHand.Net Bluetooth library (no package of it is served here, and this
// machine has no Bluetooth stack). It holds only the members that 006's RFCOMMDataLink calls:
// addresses parse and print as the library's do, discovery finds no device, and connecting
// fails with the socket error the library gives when no Bluetooth stack is present.
using System;
using System.Globalization;
using System.Net.Sockets;

namespace InTheHand.Net
{
    /// <summary>A 48-bit Bluetooth device address.</summary>
    public sealed class BluetoothAddress
    {
        private readonly long _address;

        public BluetoothAddress(long address)
        {
            _address = address;
        }

        /// <summary>Accepts 12 hex digits, optionally separated by ':' or '-'.</summary>
        public static BluetoothAddress Parse(string bluetoothString)
        {
            if (bluetoothString == null)
                throw new ArgumentNullException("bluetoothString");
            string hex = bluetoothString.Replace(":", "").Replace("-", "");
            long address;
            if (hex.Length != 12 || !long.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address))
                throw new FormatException("bluetoothString is not a valid Bluetooth address.");
            return new BluetoothAddress(address);
        }

        public override string ToString()
        {
            return _address.ToString("X12", CultureInfo.InvariantCulture);
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        /// <summary>The RFCOMM protocol UUID (0x0003 on the Bluetooth base UUID).</summary>
        public static readonly Guid RFCommProtocol = new Guid("00000003-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address, string name)
        {
            DeviceAddress = address;
            DeviceName = name;
        }

        public BluetoothAddress DeviceAddress { get; private set; }
        public string DeviceName { get; private set; }
    }

    /// <summary>Never connects here, so it never holds a stream.</summary>
    public class BluetoothClient : IDisposable
    {
        public BluetoothClient()
        {
            InquiryLength = TimeSpan.FromSeconds(10);
        }

        public TimeSpan InquiryLength { get; set; }

        public bool Connected
        {
            get { return false; }
        }

        /// <summary>No Bluetooth radio here: the inquiry waits its length and finds nothing.</summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            System.Threading.Thread.Sleep(InquiryLength);
            return new BluetoothDeviceInfo[0];
        }

        public void Connect(BluetoothAddress address, Guid service)
        {
            throw new SocketException((int)SocketError.AddressFamilyNotSupported);
        }

        public NetworkStream GetStream()
        {
            throw new InvalidOperationException("The BluetoothClient is not connected.");
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
