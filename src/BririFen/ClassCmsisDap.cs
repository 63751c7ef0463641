/*
 * Manages a CMSIS-DAP probe session over USB. ClassCmsisDap holds the packet buffer, the sizes and
 * the endpoint and interface numbers. CMSISDapBackend reads replies into that buffer and writes
 * outgoing data from it on the device given to its constructor, then releases the interface and
 * closes.
 */
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.Main;

namespace BririFen
{
    public class ClassCmsisDap
    {
        public cmsis_dap_backend_data bdata;

        public ushort packet_size;
        public uint packet_count;
        /// <summary>
        /// Reads and writes share this buffer: a read fills it from index 0, up to packet_size
        /// bytes, while a write sends txlen bytes starting at index 1.
        /// </summary>
        public byte[] packet_buffer;

        public byte caps;
        public byte mode;
        public uint speed_hz;
    };
    public class CMSISDapBackend
    {//使用USB通讯
        private IUsbDevice mDevice;

        public CMSISDapBackend(IUsbDevice Device)
        {
            mDevice = Device;
        }

        public int cmsis_dap_usb_read(ClassCmsisDap dap, int timeout_ms)
        {
            int size;

            mDevice.OpenEndpointReader((ReadEndpointID)dap.bdata.ep_in).Read(dap.packet_buffer, 0, dap.packet_size, timeout_ms, out size);
            // This is the byte count the transfer reported, which may be less than packet_size.
            return size;
        }

        public int cmsis_dap_usb_write(ClassCmsisDap dap, int txlen, int timeout_ms)
        {
            int size;
            mDevice.OpenEndpointWriter((WriteEndpointID)dap.bdata.ep_out).Write(dap.packet_buffer, 1, txlen, timeout_ms,out size);
            return size;
        }
        /// <summary>
        /// Closes the device passed in here, not the one stored by the constructor, after releasing
        /// interface bdata.inter.
        /// </summary>
        public void cmsis_dap_usb_close(IUsbDevice Device, ClassCmsisDap dap)
        {
            Device.ReleaseInterface(dap.bdata.inter);
            Device.Close();
            
        }
    }
}
