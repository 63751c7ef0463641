/*
 * Exercises the probe stack end to end. Each test builds a fresh Session, which opens the first
 * USB device matching the CMSIS-DAP IDs, claims its CMSIS-DAP interface, initialises the probe and
 * wraps it in the SWD and ADIv5 layers. The tests then connect the debug port and check memory
 * access, recovery after a fault, core halt and register access, the reset line and disconnect,
 * using Device.Target to change or inspect the target behind the probe.
 */
using System.Linq;
using BririFen;
using LibUsbDotNet.Info;
using LibUsbDotNet.LibUsb;
using Xunit;

namespace BririFen.Tests
{
    /// <summary>按 MainWindow 的方式把探针接起来：列表 → 设备 → ClassCmsisDap → CMSISDap → ClassArmAdiv5</summary>
    internal class Session
    {
        public readonly UsbDevice Device;
        public readonly ClassCmsisDap CmsisDap = new ClassCmsisDap { speed_hz = 1000000 };
        public readonly CMSISDap DAP;
        public readonly ClassArmAdiv5 AdiV5;
        public readonly Adiv5_dap V5Dap;

        public Session()
        {
            UsbDeviceCollection devices = new UsbContext().List(CMSISDap.ProductId, CMSISDap.VendorId);
            Device = (UsbDevice)devices[0];
            // This takes the first interface whose name contains "CMSIS-DAP", and First throws if
            // there is none.
            UsbInterfaceInfo ui = Device.Configs[0].Interfaces.First(i => i.Interface.Contains("CMSIS-DAP"));
            Assert.True(Device.TryOpen());
            Device.SetConfiguration(Device.Configs.Count);
            Device.ClaimInterface(ui.Number);
            // This is one more than the endpoint's maximum packet, to leave room for the byte at
            // index 0; Cmsis_dap_init later resizes it from the probe's report.
            CmsisDap.packet_size = (ushort)(ui.Endpoints[0].MaxPacketSize + 1);
            CmsisDap.bdata.dev_handle = Device.DeviceHandle;
            // Endpoint 0 is taken as OUT and endpoint 1 as IN.
            CmsisDap.bdata.ep_out = ui.Endpoints[0].EndpointAddress;
            CmsisDap.bdata.ep_in = ui.Endpoints[1].EndpointAddress;
            CmsisDap.bdata.inter = ui.Number;
            DAP = new CMSISDap(Device, CmsisDap, new CMSISDapBackend(Device));
            Assert.Equal(0, DAP.Cmsis_dap_init());

            adiv5_ap[] aps = new adiv5_ap[1];
            // The array element's fields are set in place, which works only because adiv5_ap is a
            // struct; a class element would be null here.
            aps[0].tar_autoincr_block = 0x400;
            aps[0].csw_default = ClassArmAdiv5.CSW_AHB_DEFAULT;
            V5Dap = new Adiv5_dap(aps);
            V5Dap.ap[0].dap = V5Dap;
            AdiV5 = new ClassArmAdiv5(new Adi_v5_swd(null, new Core(), DAP));
        }

        /// <summary>
        /// This returns a copy of the struct, so changing the result leaves V5Dap.ap[0] as it was.
        /// </summary>
        public adiv5_ap Ap { get { return V5Dap.ap[0]; } }
    }

    public class ProbeTests
    {
        [Fact]
        public void ConnectBringsTheDebugPortUp()
        {
            Session s = new Session();
            Assert.Equal(0, s.AdiV5.dap_dp_connect(s.V5Dap));
            uint value = 0;
            Assert.Equal(0, s.AdiV5.ReadTargetMemoryData(s.Ap, ref value, 0x20000000));
        }

        [Fact]
        public void ConnectFailsWithTheTargetUnplugged()
        {
            Session s = new Session();
            s.Device.Target.Unplugged = true;
            Assert.NotEqual(0, s.AdiV5.dap_dp_connect(s.V5Dap));
        }

        [Fact]
        public void MemoryCrossingTheTarBoundaryReadsBack()
        {
            Session s = new Session();
            Assert.Equal(0, s.AdiV5.dap_dp_connect(s.V5Dap));
            // 521 bytes from 0x200001FD run to 0x20000405, so the write starts unaligned and
            // crosses the 0x20000400 boundary of the 0x400 TAR block.
            byte[] data = Enumerable.Range(0, 0x209).Select(i => (byte)(i * 7 + 3)).ToArray();
            Assert.Equal(0, s.AdiV5.WriteTargetMemoeyInc(s.Ap, 0x200003FD - 0x200, data, (uint)data.Length));
            // The written bytes are checked against target memory directly, before the read-back.
            Assert.Equal(data, s.Device.Target.ReadMemory(0x200003FD - 0x200, data.Length));
            byte[] back = new byte[data.Length];
            Assert.Equal(0, s.AdiV5.ReadTargetMemoeyInc(s.Ap, 0x200003FD - 0x200, back, (uint)back.Length));
            Assert.Equal(data, back);
        }

        [Fact]
        public void FaultOnAMissingAccessPortIsClearedForTheNextAccess()
        {
            Session s = new Session();
            Assert.Equal(0, s.AdiV5.dap_dp_connect(s.V5Dap));
            adiv5_ap missing = s.Ap;
            // Only the copy changes, so s.Ap still addresses AP 0 afterwards.
            missing.ap_num = 1;
            uint value = 0;
            Assert.NotEqual(0, s.AdiV5.ReadTargetMemoryData(missing, ref value, 0x20000000));
            // 4 is the SWD FAULT acknowledge.
            Assert.Equal(4, s.V5Dap.ack);
            // Success on AP 0 here shows that the fault was cleared for the next access.
            Assert.Equal(0, s.AdiV5.WriteTargetMemoeyData(s.Ap, 0x20000000, 0x12345678));
            Assert.Equal(0, s.AdiV5.ReadTargetMemoryData(s.Ap, ref value, 0x20000000));
            Assert.Equal(0x12345678u, value);
        }

        [Fact]
        public void CoreHaltsTakesRegistersAndIsReleased()
        {
            Session s = new Session();
            Assert.Equal(0, s.AdiV5.dap_dp_connect(s.V5Dap));
            Assert.Equal(0, s.AdiV5.cortex_m_halt(s.Ap));
            // cortex_m_ishalt returns 0 while the core is halted and nonzero once it is released.
            Assert.Equal(0, s.AdiV5.cortex_m_ishalt(s.Ap));
            // 0x20000101 lies in RAM with bit 0 set, and register 15 must read back the same
            // value.
            Assert.Equal(0, s.AdiV5.cortex_m_store_core_reg_u32(s.Ap, 15, 0x20000101));
            Assert.Equal(0, s.AdiV5.cortex_m_store_core_reg_u32(s.Ap, 20, 0x00000001));
            uint value = 0;
            Assert.Equal(0, s.AdiV5.cortex_m_load_core_reg_u32(s.Ap, 15, ref value));
            Assert.Equal(0x20000101u, value);
            Assert.Equal(0, s.AdiV5.cortex_m_release(s.Ap));
            Assert.NotEqual(0, s.AdiV5.cortex_m_ishalt(s.Ap));
        }

        [Fact]
        public void ResetLineIsHeldAndReleased()
        {
            Session s = new Session();
            // false drives nRESET low, which holds the chip in reset.
            Assert.Equal(0, s.DAP.cmsis_dap_sreset_output(false));
            Assert.False(s.Device.Target.ResetLevel);
            Assert.Equal(0, s.DAP.cmsis_dap_sreset_output(true));
            Assert.True(s.Device.Target.ResetLevel);
        }

        [Fact]
        public void DisconnectReleasesTheProbe()
        {
            Session s = new Session();
            Assert.Equal(0, s.DAP.cmsis_dap_quit(s.Device));
            // Releasing interface 0 again is expected to fail because quit already closed the
            // device.
            Assert.False(s.Device.ReleaseInterface(0));
        }
    }
}
