// 替身：代替 LibUsbDotNet 包中本项目调用到的 USB 类型，只含调用者用到的成员。
// 背后的设备是 CmsisDapProbe（一个 CMSIS-DAP v2 探针，SWD 口上接一颗 HC32 目标芯片）。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public enum ClassCode : byte
    {
        VendorSpec = 0xFF,
    }
}

namespace LibUsbDotNet.Main
{
    public enum ReadEndpointID : byte
    {
    }

    public enum WriteEndpointID : byte
    {
    }
}

namespace LibUsbDotNet.Info
{
    public class UsbEndpointInfo
    {
        public byte Attributes { get; internal set; }
        public byte EndpointAddress { get; internal set; }
        public int MaxPacketSize { get; internal set; }
    }

    public class UsbInterfaceInfo
    {
        public string Interface { get; internal set; }
        public int Number { get; internal set; }
        public ClassCode Class { get; internal set; }
        public byte SubClass { get; internal set; }
        public byte Protocol { get; internal set; }
        public ReadOnlyCollection<UsbEndpointInfo> Endpoints { get; internal set; }
    }

    public class UsbConfigInfo
    {
        public ReadOnlyCollection<UsbInterfaceInfo> Interfaces { get; internal set; }
    }

    public class UsbDeviceInfo
    {
        internal ushort VendorId;
        internal ushort ProductId;
        internal string Product;

        public override string ToString()
        {
            return string.Format("VendorId:0x{0:X4}\r\nProductId:0x{1:X4}\r\nProduct:{2}", VendorId, ProductId, Product);
        }
    }
}

namespace LibUsbDotNet.LibUsb
{
    public interface IUsbDevice
    {
        UsbDeviceInfo Info { get; }
        ReadOnlyCollection<UsbConfigInfo> Configs { get; }
        int Configuration { get; }
        IntPtr DeviceHandle { get; }
        bool TryOpen();
        void Close();
        bool SetConfiguration(int config);
        bool ClaimInterface(int interfaceID);
        bool ReleaseInterface(int interfaceID);
        UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID);
        UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);
    }

    public class UsbEndpointReader
    {
        private readonly CmsisDapProbe mProbe;

        internal UsbEndpointReader(CmsisDapProbe probe)
        {
            mProbe = probe;
        }

        /// <summary>
        /// timeout is ignored: with no pending response this returns 0 bytes at once, where a real
        /// bulk read waits up to timeout for data.
        /// </summary>
        public void Read(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = mProbe.ReadResponse(buffer, offset, count);
        }
    }

    public class UsbEndpointWriter
    {
        private readonly CmsisDapProbe mProbe;

        internal UsbEndpointWriter(CmsisDapProbe probe)
        {
            mProbe = probe;
        }

        /// <summary>
        /// timeout is ignored and the command is executed before Write returns.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = mProbe.WriteCommand(buffer, offset, count);
        }
    }

    /// <summary>探针在 USB 上的样子：一个配置，一个厂商类接口 "CMSIS-DAP v2"，先批量 OUT 后批量 IN</summary>
    public class UsbDevice : IUsbDevice
    {
        public const int MaxPacketSize = 512;
        private const ushort VendorId = 0x0D28;
        private const ushort ProductId = 0x0204;
        private const string ProductName = "CMSIS-DAP v2 (HC32 target)";

        private readonly CmsisDapProbe mProbe = new CmsisDapProbe(MaxPacketSize);
        private bool mOpen;
        private int mConfiguration;
        private int mClaimed = -1;

        /// <summary>探针 SWD 口上的目标芯片（测试用来读内存、nRESET 电平和拔掉芯片）</summary>
        public SwdTarget Target { get { return mProbe.Target; } }

        internal bool Matches(int productId, int vendorId)
        {
            return productId == ProductId && vendorId == VendorId;
        }

        public UsbDeviceInfo Info
        {
            get { return new UsbDeviceInfo { VendorId = VendorId, ProductId = ProductId, Product = ProductName }; }
        }

        public ReadOnlyCollection<UsbConfigInfo> Configs
        {
            get
            {
                var endpoints = new List<UsbEndpointInfo>
                {
                    new UsbEndpointInfo { Attributes = 2, EndpointAddress = 0x01, MaxPacketSize = MaxPacketSize },
                    new UsbEndpointInfo { Attributes = 2, EndpointAddress = 0x81, MaxPacketSize = MaxPacketSize },
                };
                var iface = new UsbInterfaceInfo
                {
                    Interface = "CMSIS-DAP v2",
                    Number = 0,
                    Class = ClassCode.VendorSpec,
                    Endpoints = endpoints.AsReadOnly(),
                };
                var config = new UsbConfigInfo { Interfaces = new List<UsbInterfaceInfo> { iface }.AsReadOnly() };
                return new List<UsbConfigInfo> { config }.AsReadOnly();
            }
        }

        public int Configuration { get { return mConfiguration; } }

        /// <summary>
        /// Handle 1 is a placeholder, not a libusb handle.
        /// </summary>
        public IntPtr DeviceHandle { get { return mOpen ? new IntPtr(1) : IntPtr.Zero; } }

        /// <summary>
        /// This always succeeds, whereas opening a real device can fail.
        /// </summary>
        public bool TryOpen()
        {
            mOpen = true;
            return true;
        }

        public void Close()
        {
            mOpen = false;
            mClaimed = -1;
        }

        public bool SetConfiguration(int config)
        {
            if (!mOpen || config != 1) return false;
            mConfiguration = config;
            return true;
        }

        public bool ClaimInterface(int interfaceID)
        {
            if (!mOpen || interfaceID != 0) return false;
            mClaimed = interfaceID;
            return true;
        }

        public bool ReleaseInterface(int interfaceID)
        {
            if (mClaimed != interfaceID) return false;
            mClaimed = -1;
            return true;
        }

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID)
        {
            if (mClaimed < 0 || (byte)readEndpointID != 0x81) throw new InvalidOperationException("端点未打开");
            return new UsbEndpointReader(mProbe);
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID)
        {
            if (mClaimed < 0 || (byte)writeEndpointID != 0x01) throw new InvalidOperationException("端点未打开");
            return new UsbEndpointWriter(mProbe);
        }

        public override string ToString()
        {
            return ProductName;
        }
    }

    public class UsbDeviceCollection : IEnumerable<IUsbDevice>
    {
        private readonly List<IUsbDevice> mDevices;

        internal UsbDeviceCollection(List<IUsbDevice> devices)
        {
            mDevices = devices;
        }

        public int Count { get { return mDevices.Count; } }

        public IUsbDevice this[int index] { get { return mDevices[index]; } }

        public IEnumerator<IUsbDevice> GetEnumerator()
        {
            return mDevices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>USB 上下文：这台机器上插着一个探针</summary>
    public class UsbContext
    {
        private readonly UsbDevice mProbe = new UsbDevice();

        /// <summary>
        /// Only the one simulated probe exists, returned when the ids equal 0x0204 and 0x0D28; no
        /// devices on the machine are enumerated.
        /// </summary>
        public UsbDeviceCollection List(int productId, int vendorId)
        {
            var found = new List<IUsbDevice>();
            if (mProbe.Matches(productId, vendorId)) found.Add(mProbe);
            return new UsbDeviceCollection(found);
        }
    }
}
