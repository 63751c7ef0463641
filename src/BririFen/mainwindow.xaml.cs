/*
 * Drives a WPF flash programmer that reaches a target microcontroller through a CMSIS-DAP USB
 * probe over SWD. The constructor turns per-chip classes into a list of chip descriptors. The
 * connect button opens the probe with LibUsbDotNet. The program button then builds the debug-port
 * objects, lays out a parameter block in target RAM, loads the embedded RamCode image and the
 * user's hex or bin file into HexData and segsInfo, copies the option checkboxes into static flags
 * and raises OnConnect. Erase, blank check, write, verify and encrypt-set work through the routine
 * running in target RAM: ProtocolSendCmd fills the block and releases the core, and
 * ProtocolWaitAckTo polls until the routine clears the valid flag. Log lines and progress go back
 * to the window through its dispatcher, and RunErrorDisplay marks a failure that the progress
 * timer shows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;                // enumberable 转 list
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using LibUsbDotNet;
using LibUsbDotNet.LibUsb;
using System.Text;                 //GBK字符
using System.Windows.Interop;
using System.Windows.Input;

namespace BririFen
{
    
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        #region "定义常量"
        private const UInt32 EXTHCR_FREQ_OFFSET = 0x08;
        /// <summary>
        /// Offset from RamStart of the RamCode parameter block. AutoProg adds it to RamStart and
        /// lays seven word slots out from there, so a RamStart of 0x20000000 puts the block at
        /// 0x20000014.
        /// </summary>
        private const UInt32 PROCO_BLOCK_ADDR_OFFSET = 0x00000014;
        /// <summary>
        /// 0x14 + 24 = 0x2C from RamStart: the word slot between the op-result word (block +20) and
        /// the data buffer (block +28). AutoProg assigns no field of classPublicRamParam to this
        /// slot.
        /// </summary>
        private const UInt32 PROCO_BUF_SIZE_OFFSET = PROCO_BLOCK_ADDR_OFFSET + 24;
        /// <summary>
        /// 0x2C + 4 = 0x30. This is where AutoProg's u32BufStart lands (block start 0x14 plus 28),
        /// so the data a Write command carries is copied to RamStart + 0x30.
        /// </summary>
        private const UInt32 PROCO_BUF_ADDR_OFFSET = PROCO_BUF_SIZE_OFFSET + 4;
        #endregion
        #region
        /// <summary>
        /// Byte status codes that several step methods cast and return on failure, e.g.
        /// DownloadRamCodeData returns DownLoadRamFail (0x38) and Verify returns VerifyFail (0x42).
        /// Every step returns 0, the value of Succesful, when it completes, and callers test only
        /// for nonzero.
        /// </summary>
        public enum FrameStatus
        {
            Succesful = 0x00,
            Fail = 0x01,
            Encrypted = 0x07,
            CrcErr = 0x10,
            UartErr = 0x11,
            CmdNotSupported = 0x20,
            ParameterNotSupported = 0x21,
            CantRead = 0x30,
            CantWrite = 0x31,
            CantJump = 0x32,
            WriteMemFail = 0x33,
            ReadMemFail = 0x33,
            DownLoadRamFail = 0x38,
            RamCheckFail = 0x39,
            WriteDataFail = 0x40,
            BlankCheckFail = 0x41,
            VerifyFail = 0x42,
            ChipEraseFail = 0x43,
            PageEraseFail = 0x44,
            EncrySetErr = 0x45,
        }
        /*************************************SDK B004A0 终止符**************************/
        private static UInt32 EXE_FAIL = 0x0BADC0DE;
        /// <summary>
        /// Values of the op-result word in target RAM that ProtocolWaitAckTo compares against once
        /// the valid flag drops to zero. EXE_PASS is the only success, EXE_UNSUPPORTED maps to
        /// return code 17, and any other value maps to 2.
        /// </summary>
        private static UInt32 EXE_UNSUPPORTED = 0x1BADC0DE;
        private static UInt32 EXE_PASS = 0x0D0C0000;
        /// <summary>
        /// Upper bound on resend attempts for a RamCode command. Write returns 8 when a packet
        /// still has not gone through after this many tries.
        /// </summary>
        private static UInt32 MAX_RETRY_CNT = 500;                           //最大尝试次数
        /// <summary>
        /// Address triples used by EncryptProcessSH and DecryptProcessSH. Index 0 receives the
        /// level word, index 1 receives 0x5A5A and then 0xA5A5, and index 2 receives a final word
        /// whose write result is not checked.
        /// </summary>
        private UInt32[] Encrypt022027Addrs = { 0x4000231C, 0x4000200C, 0x40002320 };
        private UInt32[] Encrypt018Addrs = { 0x4000BF1C, 0x4000B80C, 0x4000BF20 };
        private UInt32[] Encrypt034Addrs = { 0x20003FF0, 0x40002008, 0x40002320 };
        private UInt32[] Encrypt045Addrs = { 0x40021B1C, 0x40021808, 0x40021B20 };
        private UInt32[] Encrypt048Addrs = { 0x40021B1C, 0x40021808, 0x40021B20 };
        private UInt32[] Encrypt050Addrs = { 0x40021B1C, 0x40021808, 0x40021B20 };
        /// <summary>
        /// Status word addresses read by ReadOutProtectionSH, picked by the type string passed in.
        /// The "034" entry is also read by ReadOutProtectionL034.
        /// </summary>
        private UInt32 ProtectStatAddr050 = 0x4002006C;
        private UInt32 ProtectStatAddr018 = 0x40021408;
        private UInt32 ProtectStatAddr048 = 0x4002006C;
        private UInt32 ProtectStatAddr045 = 0x4002006C;
        private UInt32 ProtectStatAddr027 = 0x40002310;
        private UInt32 ProtectStatAddr022 = 0x40020054;
        private UInt32 ProtectStatAddr034 = 0x4002006C;
        public static UInt32 ENCRYPTE_LV1_EN = 0xAF180402;
        public static UInt32 ENCRYPTE_LV2_EN = 0xA85173AE;
        public static UInt32 PAGE_DISORDER_EN = 0x40777863;
        public static UInt32 WRITEPROTECTION_EN = 0x42545048;
        /// <summary>
        /// Bit 7 of a USB endpoint address marks an IN endpoint, so the connect handler masks with
        /// this to require an OUT endpoint first and an IN endpoint second.
        /// </summary>
        public static readonly byte TRANFER_ENDPOINT = 0x80;
        enum ConnectMode
        {
            SWD_M,
            Uart_M,
            Jtag_M,
        }
        #endregion
        #region "变量定义"
        /// <summary>
        /// Static handle to the window, set in the constructor. RunErrorDisplay writes
        /// ProgressBarFail through it, so it must be assigned before any step can fail.
        /// </summary>
        public static MainWindow MainForm1;
        /// <summary>
        /// Progress bar foreground captured at start-up. AutoProg restores it after a failed run
        /// has turned the bar OrangeRed.
        /// </summary>
        private Brush DefaultFg;
        private ConnectMode mConnectMode;
        /// <summary>
        /// Filled once by MCUInit in the same order as ComboBox_TargetMCU's items, which lets
        /// Menu_2_1_Click index it directly with SelectedIndex.
        /// </summary>
        List<MCU> MCUList = new List<MCU>();     //芯片类保存
        /// <summary>
        /// Chosen descriptor, set by AutoProg and by the chip drop-down. Every step reads RamStart,
        /// RamSize, PageSize, WritePacketSize or securityConfig from it, so it must be set before
        /// any step runs.
        /// </summary>
        public MCU SelectedMCU;                  //选择芯片
        MCUEventArgs MCUArgs = new MCUEventArgs();
        /// <summary>
        /// RamCode image read from an embedded resource by AutoProg. DownloadRamCodeData copies it
        /// to RamStart with a one-byte sum appended.
        /// </summary>
        public byte[] BinData;               //加载的文件指针
        /// <summary>
        /// Flat image of the user's file. segsInfo.Offset[i] indexes into it, AutoNumWrite patches
        /// serial number bytes into it, and Write_By_Seg and CheckSum_By_Seg read from it.
        /// </summary>
        public static byte[] HexData = new byte[1];
        /// <summary>
        /// Starts as 4 zero bytes. AutoProg replaces it with the 12 ASCII bytes of the protect code
        /// when level 1 is checked, and the encrypt steps write it to
        /// securityConfig.ProtctCodeAddr.
        /// </summary>
        public static byte[] ProtectCodeArr = new byte[4];
        /// <summary>
        /// The static option flags default to true or false here, but AutoProg overwrites all of
        /// them from the checkboxes before each run, so these defaults matter only to steps called
        /// before a run starts.
        /// </summary>
        public static bool BlankIsChecked = true;           //空白检查
        public static bool EraseIsChecked = true;          //擦除 
        public static bool PageEraseIsChecked = true;       //页擦除
        public static bool ProgramIsChecked = true;           //编程
        public static bool VerifyIsChecked = true;            //验证
        public static bool ResetEnIsChecked = false;           //加密后复位
        public static bool DisOrderIsChecked = true;           //乱序
        /// <summary>
        /// Filled by M010M020_GetSecurityStd during Connect010And020CMD. A true value stops the
        /// connection when page erase is selected.
        /// </summary>
        public bool Encrypted = false;
        public static bool AutoNumIsChecked = true;
        /// <summary>
        /// One flag per byte of the 4-byte serial number. A flag is true when that byte's flash
        /// address falls inside a file segment, so the byte went into HexData rather than being
        /// written on its own. AutoNumWrite sets the flags, and M010_AutoNum_Area_CheckSum and
        /// AutoNumVerify read them.
        /// </summary>
        public bool[] AutoNumIn = new bool[4];
        public uint Crystal = 0;
        /// <summary>
        /// Flash address of the serial number, parsed from hexadecimal text. The auto-number check
        /// rejects a value where this address + 4 exceeds PageSize * PageCount.
        /// </summary>
        public uint NumberAdderss = 0;              //自动编号起始位置
        public uint NumberLength = 0;               //编号长度
        public uint StartNumber = 0;                //起始编号
        public uint NumberInterval = 0;             //编号步进
        /// <summary>
        /// Number written to the chip in the current run. CheckSum_By_Seg advances it by
        /// NumberInterval after a verify match, e.g. 100 with interval 2 becomes 102.
        /// </summary>
        public uint CurrentNumber = 0;              //当前计数
        /// <summary>
        /// Set to CurrentNumber just before that advance, so it holds the number of the chip most
        /// recently verified.
        /// </summary>
        public uint HistoryNumber = 0;              //烧录成功的上一次芯片编号
        /// <summary>
        /// Encryption request built by AutoProg. For most chips it is a bit mask (Lv1 = 1, Lv2 = 2,
        /// Lv3 = 4). For one chip family matched by name it is the level of the last box checked, 1
        /// to 3.
        /// </summary>
        public static int EncryLv = 0;                      //加密
        public ushort DisorderEx = 0;
        /// <summary>
        /// Percentage shared between the step methods and timer_prog_Tick. The erase steps set it
        /// near 10, programming starts it at 25, and the timer creeps it up while it sits in the
        /// 25–64 band.
        /// </summary>
        public int ProgressBarvalue = 0;
        /// <summary>
        /// Latched to 1 by RunErrorDisplay. While it is 1 the timer stops advancing the bar and
        /// paints it OrangeRed. AutoProg clears it at the start of each run.
        /// </summary>
        public int ProgressBarFail = 0;
        public string Version = "V1.10";
        /// <summary>
        /// Intel HEX decoder. It fills HexData and the segment lists in segsInfo from a .hex file.
        /// </summary>
        TargetFile_SegProcess.TargetFile_Process file_processer = new TargetFile_SegProcess.TargetFile_Process();
        NameSpace_BinProcess.BinProcess BinProcess_obj = new NameSpace_BinProcess.BinProcess();
        /// <summary>
        /// Parallel lists flashAddr, Len, Offset and CheckSum with one entry per contiguous block
        /// of the file. The erase, blank check, write and verify steps loop over them by index.
        /// </summary>
        TargetFile_SegProcess.SegsInfo segsInfo = new TargetFile_SegProcess.SegsInfo();
        /********************************************************************************/

        //计时定时器
        DispatcherTimer timerprog = new DispatcherTimer();
        //串口号，默认状态
        public int Frequency = 9600;                         //通讯频率
        public int BaudRate = 9600;                          //通讯波特率
        public byte[] ReceiveData = new byte[1];
        /// <summary>
        /// Device last opened by addDevice to read its descriptors. It is closed again before
        /// addDevice returns.
        /// </summary>
        LibUsbDotNet.LibUsb.IUsbDevice mUsbDevice = null;                       

        public static LibUsbDotNet.LibUsb.IUsbDevice MyUsbDevice;           //设备
        /// <summary>
        /// Probe list from refreshDeviceList. cboDevices holds the same devices in the same order,
        /// so cboDevices.SelectedIndex indexes this collection.
        /// </summary>
        LibUsbDotNet.LibUsb.UsbDeviceCollection mDevList = null;                 // List the USB devices
        /// <summary>
        /// libusb context that lists the probes. It is also handed to classCmsisDap.bdata.usb_ctx
        /// when the probe is opened.
        /// </summary>
        private readonly LibUsbDotNet.LibUsb.UsbContext context = new LibUsbDotNet.LibUsb.UsbContext();

        /// <summary>
        /// Target RAM addresses of the RamCode parameter block and data buffer, plus the buffer
        /// size. AutoProg fills it before OnConnect is raised, and ProtocolSendCmd and
        /// ProtocolWaitAckTo read every field.
        /// </summary>
        ClassPublicRamParam classPublicRamParam = new ClassPublicRamParam();       //RamCode通信接口参数
        /// <summary>
        /// Start of the current timeout window. ProtocolCmd, ProtocolSendCmdTo and ResetCMD
        /// overwrite it, and ProtocolWaitAckTo reads it together with WaitTimeOutMS.
        /// </summary>
        DateTime SwdFlashTime = DateTime.Now;                //超时判断

        /// <summary>
        /// Debug-port state rebuilt by AutoProg with SelectedMCU.APNum access ports. Every target
        /// access in this window goes through ap[0].
        /// </summary>
        public Adiv5_dap mV5Dap;
        /// <summary>
        /// Memory and core-register access layer over SWD. AutoProg rebuilds it on each run from
        /// the probe opened by the connect button.
        /// </summary>
        private ClassArmAdiv5 mAdiV5;
        private Dap mCortexDap;
        private Core mCore;
        private CMSISDapBackend Backend;
        /// <summary>
        /// Probe object created by the connect button. ResetCMD drives the reset line through it,
        /// and disconnect calls cmsis_dap_quit on it, so both need a prior connect.
        /// </summary>
        private CMSISDap DAP;
        /// <summary>
        /// Length of the current timeout window in milliseconds. The protocol helpers set it to
        /// five times their timeout argument, and ResetCMD sets it to 500.
        /// </summary>
        private uint WaitTimeOutMS = 0;

        /// <summary>
        /// When this is not -1, the connect handler accepts any interface with a bulk OUT/IN
        /// endpoint pair, whatever its name or class.
        /// </summary>
        public int cmsis_dap_usb_interface = -1;    //接口
        ClassCmsisDap classCmsisDap = new ClassCmsisDap();  //接口
        public reset_types jtag_reset_config; 

        // USB Deceive Info
        public const int WM_DEVICECHANGE = 0x219;
        /// <summary>
        /// wParam values of WM_DEVICECHANGE on Windows for a device arriving or being removed.
        /// DeveiceChanged refreshes the probe list on either.
        /// </summary>
        public const int DBT_DEVICEARRIVAL = 0x8000; //有设备插入 
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004; //有设备移除

        public event EventHandler<MCUEventArgs> OnUpload;
        /// <summary>
        /// Raised at the end of AutoProg with MCUArgs carrying SelectedMCU. It is invoked directly
        /// without a null check, so a handler must be attached before the program button can be
        /// pressed.
        /// </summary>
        public event EventHandler<MCUEventArgs> OnConnect;
        #endregion

        /// <summary>
        /// Order matters here. InitializeComponent creates the controls that refreshDeviceList and
        /// MCUInit fill, MainForm1 is set before any failure path can use it, and DefaultFg is read
        /// before any run can recolour the bar. The level 2/3 and disorder controls start hidden
        /// until the chip drop-down picks a descriptor with a higher SecLV.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            timerprog.Tick += new EventHandler(timer_prog_Tick);//把定时到达事件与处理函数对应
            refreshDeviceList();
            UpdateAllSettings();
            MainForm1 = this;
            MCUInit();                                  //初始化芯片类型
            DefaultFg = ProgressBarRunAPI.Foreground;
            //控件初始化
            CheckBox_Lv1.IsEnabled = true;
            CheckBox_Lv2.IsEnabled = false;
            CheckBox_Lv3.IsEnabled = false;
            CheckBox_Lv2.Visibility = Visibility.Hidden; //仅在2级有效,隐藏CheckBox_Lv2
            CheckBox_Lv3.Visibility = Visibility.Hidden; //仅在2级有效,隐藏CheckBox_Lv3
            CheckBox_Disorder.Visibility = Visibility.Hidden; //仅在2级有效，隐藏组合控件CheckBox_Disorder + TextBox_Disorder
            TextBox_Disorder.Visibility = Visibility.Hidden; //仅在2级有效，隐藏组合控件CheckBox_Disorder + TextBox_Disorder
        }

        #region "芯片初始化"
        /// <summary>
        /// Builds one MCU descriptor per supported chip class by copying that class's static
        /// fields, adds it to MCUList, and then constructs an instance of the class without keeping
        /// the reference. The order of these blocks fixes the order of the drop-down entries and of
        /// MCUList.
        /// </summary>
        private void MCUInit()
        {
            MCU mcuF14xxA = new MCU();
            mcuF14xxA.MCUName = ClassHC32F14xxA.MCUName;
            mcuF14xxA.FrequenceList = ClassHC32F14xxA.FrequecyList;
            mcuF14xxA.StartAddress = ClassHC32F14xxA.StartAddress;
            mcuF14xxA.RamStart = ClassHC32F14xxA.RamStart;
            mcuF14xxA.RamSize = ClassHC32F14xxA.Ramsize;
            mcuF14xxA.PageSize = ClassHC32F14xxA.PageSize;
            mcuF14xxA.PageCount = ClassHC32F14xxA.PageCount;
            mcuF14xxA.FlashSize = ClassHC32F14xxA.FlashSize;
            mcuF14xxA.BootloaderBaudrate = ClassHC32F14xxA.BootloaderBaudrate;
            mcuF14xxA.RamCodeBinFile = ClassHC32F14xxA.RamCodeBinFile;
            mcuF14xxA.WritePacketSize = ClassHC32F14xxA.WritePacketSize;
            mcuF14xxA.SecLV = ClassHC32F14xxA.SecLV;
            mcuF14xxA.IspConnection = ClassHC32F14xxA.IspConnection;
            mcuF14xxA.APNum = ClassHC32F14xxA.APNum;
            MCUList.Add(mcuF14xxA);
            // The instance is discarded right away, so only the work done by its constructor
            // remains.
            new ClassHC32F14xxA();

            MCU mcuF14xx8 = new MCU();
            mcuF14xx8.MCUName = ClassHC32F14xx8.MCUName;
            mcuF14xx8.FrequenceList = ClassHC32F14xx8.FrequecyList;
            mcuF14xx8.StartAddress = ClassHC32F14xx8.StartAddress;
            mcuF14xx8.RamStart = ClassHC32F14xx8.RamStart;
            mcuF14xx8.RamSize = ClassHC32F14xx8.Ramsize;
            mcuF14xx8.PageSize = ClassHC32F14xx8.PageSize;
            mcuF14xx8.PageCount = ClassHC32F14xx8.PageCount;
            mcuF14xx8.FlashSize = ClassHC32F14xx8.FlashSize;
            mcuF14xx8.BootloaderBaudrate = ClassHC32F14xx8.BootloaderBaudrate;
            mcuF14xx8.RamCodeBinFile = ClassHC32F14xx8.RamCodeBinFile;
            mcuF14xx8.WritePacketSize = ClassHC32F14xx8.WritePacketSize;
            mcuF14xx8.IspConnection = ClassHC32F14xx8.IspConnection;
            mcuF14xx8.APNum = ClassHC32F14xx8.APNum;
            mcuF14xx8.SecLV = ClassHC32F14xx8.SecLV;
            MCUList.Add(mcuF14xx8);
            new ClassHC32F14xx8();

            MCU mcuL110x4 = new MCU();
            mcuL110x4.MCUName = Hc32L110x4xxFlasher.MCUName;
            mcuL110x4.FrequenceList = Hc32L110x4xxFlasher.FrequecyList;
            mcuL110x4.StartAddress = Hc32L110x4xxFlasher.StartAddress;
            mcuL110x4.RamStart = Hc32L110x4xxFlasher.RamStart;
            mcuL110x4.RamSize = Hc32L110x4xxFlasher.Ramsize;
            mcuL110x4.PageSize = Hc32L110x4xxFlasher.PageSize;
            mcuL110x4.PageCount = Hc32L110x4xxFlasher.PageCount;
            mcuL110x4.FlashSize = Hc32L110x4xxFlasher.FlashSize;
            mcuL110x4.BootloaderBaudrate = Hc32L110x4xxFlasher.BootloaderBaudrate;
            mcuL110x4.RamCodeBinFile = Hc32L110x4xxFlasher.RamCodeBinFile;
            mcuL110x4.WritePacketSize = Hc32L110x4xxFlasher.WritePacketSize;
            mcuL110x4.SecLV = Hc32L110x4xxFlasher.SecLV;
            mcuL110x4.IspConnection = Hc32L110x4xxFlasher.IspConnection;
            mcuL110x4.APNum = Hc32L110x4xxFlasher.APNum;
            MCUList.Add(mcuL110x4);
            new Hc32L110x4xxFlasher();

            MCU mcuL110x6 = new MCU();
            mcuL110x6.MCUName = Hc32L110x6xxFlasher.MCUName;
            mcuL110x6.FrequenceList = Hc32L110x6xxFlasher.FrequecyList;
            mcuL110x6.StartAddress = Hc32L110x6xxFlasher.StartAddress;
            mcuL110x6.RamStart = Hc32L110x6xxFlasher.RamStart;
            mcuL110x6.RamSize = Hc32L110x6xxFlasher.Ramsize;
            mcuL110x6.PageSize = Hc32L110x6xxFlasher.PageSize;
            mcuL110x6.PageCount = Hc32L110x6xxFlasher.PageCount;
            mcuL110x6.FlashSize = Hc32L110x6xxFlasher.FlashSize;
            mcuL110x6.BootloaderBaudrate = Hc32L110x6xxFlasher.BootloaderBaudrate;
            mcuL110x6.RamCodeBinFile = Hc32L110x6xxFlasher.RamCodeBinFile;
            mcuL110x6.WritePacketSize = Hc32L110x6xxFlasher.WritePacketSize;
            mcuL110x6.SecLV = Hc32L110x6xxFlasher.SecLV;
            mcuL110x6.IspConnection = Hc32L110x6xxFlasher.IspConnection;
            mcuL110x6.APNum = Hc32L110x6xxFlasher.APNum;
            MCUList.Add(mcuL110x6);
            new Hc32L110x6xxFlasher();

            MCU mcuL13xx8 = new MCU();
            mcuL13xx8.MCUName = ClassHC32L13xx8.MCUName;
            mcuL13xx8.FrequenceList = ClassHC32L13xx8.FrequecyList;
            mcuL13xx8.StartAddress = ClassHC32L13xx8.StartAddress;
            mcuL13xx8.RamStart = ClassHC32L13xx8.Ramstart;
            mcuL13xx8.RamSize = ClassHC32L13xx8.Ramsize;
            mcuL13xx8.PageSize = ClassHC32L13xx8.PageSize;
            mcuL13xx8.PageCount = ClassHC32L13xx8.PageCount;
            mcuL13xx8.FlashSize = ClassHC32L13xx8.FlashSize;
            mcuL13xx8.BootloaderBaudrate = ClassHC32L13xx8.BootloaderBaudrate;
            mcuL13xx8.RamCodeBinFile = ClassHC32L13xx8.RamCodeBinFile;
            mcuL13xx8.WritePacketSize = ClassHC32L13xx8.WritePacketSize;
            mcuL13xx8.SecLV = ClassHC32L13xx8.SecLV;
            mcuL13xx8.IspConnection = ClassHC32L13xx8.IspConnection;
            mcuL13xx8.APNum = ClassHC32L13xx8.APNum;
            MCUList.Add(mcuL13xx8);
            new ClassHC32L13xx8();

            MCU mcuF460xE = new MCU();
            mcuF460xE.MCUName = Hc32F460xExxSession.MCUName;
            mcuF460xE.FrequenceList = Hc32F460xExxSession.FrequecyList;
            mcuF460xE.StartAddress = Hc32F460xExxSession.StartAddress;
            mcuF460xE.RamStart = Hc32F460xExxSession.RamStart;
            mcuF460xE.RamSize = Hc32F460xExxSession.Ramsize;
            mcuF460xE.PageSize = Hc32F460xExxSession.PageSize;
            mcuF460xE.PageCount = Hc32F460xExxSession.PageCount;
            mcuF460xE.FlashSize = Hc32F460xExxSession.FlashSize;
            mcuF460xE.BootloaderBaudrate = Hc32F460xExxSession.BootloaderBaudrate;
            mcuF460xE.RamCodeBinFile = Hc32F460xExxSession.RamCodeBinFile;
            mcuF460xE.WritePacketSize = Hc32F460xExxSession.WritePacketSize;
            mcuF460xE.SecLV = Hc32F460xExxSession.SecLV;
            mcuF460xE.securityConfig = Hc32F460xExxSession.securityConfig;
            mcuF460xE.IspConnection = Hc32F460xExxSession.IspConnection;
            mcuF460xE.APNum = Hc32F460xExxSession.APNum;
            MCUList.Add(mcuF460xE);
            new Hc32F460xExxSession();

            MCU mcuF460xC = new MCU();
            mcuF460xC.MCUName = ClassHC32F460xCxx.MCUName;
            mcuF460xC.FrequenceList = ClassHC32F460xCxx.FrequecyList;
            mcuF460xC.StartAddress = ClassHC32F460xCxx.StartAddress;
            mcuF460xC.RamStart = ClassHC32F460xCxx.RamStart;
            mcuF460xC.RamSize = ClassHC32F460xCxx.Ramsize;
            mcuF460xC.PageSize = ClassHC32F460xCxx.PageSize;
            mcuF460xC.PageCount = ClassHC32F460xCxx.PageCount;
            mcuF460xC.FlashSize = ClassHC32F460xCxx.FlashSize;
            mcuF460xC.BootloaderBaudrate = ClassHC32F460xCxx.BootloaderBaudrate;
            mcuF460xC.RamCodeBinFile = ClassHC32F460xCxx.RamCodeBinFile;
            mcuF460xC.WritePacketSize = ClassHC32F460xCxx.WritePacketSize;
            mcuF460xC.SecLV = ClassHC32F460xCxx.SecLV;
            mcuF460xC.securityConfig = ClassHC32F460xCxx.securityConfig;
            mcuF460xC.IspConnection = ClassHC32F460xCxx.IspConnection;
            mcuF460xC.APNum = ClassHC32F460xCxx.APNum;
            MCUList.Add(mcuF460xC);
            new ClassHC32F460xCxx();

            MCU mcuD391 = new MCU();
            mcuD391.MCUName = ClassHC32D391.MCUName;
            mcuD391.FrequenceList = ClassHC32D391.FrequecyList;
            mcuD391.StartAddress = ClassHC32D391.StartAddress;
            mcuD391.RamStart = ClassHC32D391.RamStart;
            mcuD391.RamSize = ClassHC32D391.Ramsize;
            mcuD391.PageSize = ClassHC32D391.PageSize;
            mcuD391.PageCount = ClassHC32D391.PageCount;
            mcuD391.FlashSize = ClassHC32D391.FlashSize;
            mcuD391.BootloaderBaudrate = ClassHC32D391.BootloaderBaudrate;
            mcuD391.RamCodeBinFile = ClassHC32D391.RamCodeBinFile;
            mcuD391.WritePacketSize = ClassHC32D391.WritePacketSize;
            mcuD391.SecLV = ClassHC32D391.SecLV;
            // Unlike the rest of this entry's fields, the security configuration is taken from a
            // different chip class.
            mcuD391.securityConfig = Hc32F460xExxSession.securityConfig;
            mcuD391.IspConnection = ClassHC32D391.IspConnection;
            mcuD391.APNum = ClassHC32D391.APNum;
            MCUList.Add(mcuD391);
            new ClassHC32D391();

            MCU mcuXx7xxA = new MCU();
            mcuXx7xxA.MCUName = Hc32Programmer.MCUName;
            mcuXx7xxA.FrequenceList = Hc32Programmer.FrequecyList;
            mcuXx7xxA.StartAddress = Hc32Programmer.StartAddress;
            mcuXx7xxA.RamStart = Hc32Programmer.Ramstart;
            mcuXx7xxA.RamSize = Hc32Programmer.Ramsize;
            mcuXx7xxA.PageSize = Hc32Programmer.PageSize;
            mcuXx7xxA.PageCount = Hc32Programmer.PageCount;
            mcuXx7xxA.FlashSize = Hc32Programmer.FlashSize;
            mcuXx7xxA.BootloaderBaudrate = Hc32Programmer.BootloaderBaudrate;
            mcuXx7xxA.RamCodeBinFile = Hc32Programmer.RamCodeBinFile;
            mcuXx7xxA.WritePacketSize = Hc32Programmer.WritePacketSize;
            mcuXx7xxA.SecLV = Hc32Programmer.SecLV;
            mcuXx7xxA.IspConnection = Hc32Programmer.IspConnection;
            mcuXx7xxA.APNum = Hc32Programmer.APNum;
            MCUList.Add(mcuXx7xxA);
            new Hc32Programmer();

            MCU mcuX19xxC = new MCU();
            mcuX19xxC.MCUName = Hc32x19xxCxxProgrammer.MCUName;
            mcuX19xxC.FrequenceList = Hc32x19xxCxxProgrammer.FrequecyList;
            mcuX19xxC.StartAddress = Hc32x19xxCxxProgrammer.StartAddress;
            mcuX19xxC.RamStart = Hc32x19xxCxxProgrammer.Ramstart;
            mcuX19xxC.RamSize = Hc32x19xxCxxProgrammer.Ramsize;
            mcuX19xxC.PageSize = Hc32x19xxCxxProgrammer.PageSize;
            mcuX19xxC.PageCount = Hc32x19xxCxxProgrammer.PageCount;
            mcuX19xxC.FlashSize = Hc32x19xxCxxProgrammer.FlashSize;
            mcuX19xxC.BootloaderBaudrate = Hc32x19xxCxxProgrammer.BootloaderBaudrate;
            mcuX19xxC.RamCodeBinFile = Hc32x19xxCxxProgrammer.RamCodeBinFile;
            mcuX19xxC.WritePacketSize = Hc32x19xxCxxProgrammer.WritePacketSize;
            mcuX19xxC.SecLV = Hc32x19xxCxxProgrammer.SecLV;
            mcuX19xxC.IspConnection = Hc32x19xxCxxProgrammer.IspConnection;
            mcuX19xxC.APNum = Hc32x19xxCxxProgrammer.APNum;
            MCUList.Add(mcuX19xxC);
            new Hc32x19xxCxxProgrammer();

            MCU mcuF120 = new MCU();
            mcuF120.MCUName = ClassHC32F120.MCUName;
            mcuF120.FrequenceList = ClassHC32F120.FrequecyList;
            mcuF120.StartAddress = ClassHC32F120.StartAddress;
            mcuF120.RamStart = ClassHC32F120.RamStart;
            mcuF120.RamSize = ClassHC32F120.Ramsize;
            mcuF120.PageSize = ClassHC32F120.PageSize;
            mcuF120.PageCount = ClassHC32F120.PageCount;
            mcuF120.FlashSize = ClassHC32F120.FlashSize;
            mcuF120.BootloaderBaudrate = ClassHC32F120.BootloaderBaudrate;
            mcuF120.RamCodeBinFile = ClassHC32F120.RamCodeBinFile;
            mcuF120.WritePacketSize = ClassHC32F120.WritePacketSize;
            mcuF120.SecLV = ClassHC32F120.SecLV;
            mcuF120.securityConfig = ClassHC32F120.securityConfig;
            mcuF120.IspConnection = ClassHC32F120.IspConnection;
            mcuF120.APNum = ClassHC32F120.APNum;
            MCUList.Add(mcuF120);
            new ClassHC32F120();

            MCU mcuM120 = new MCU();
            mcuM120.MCUName = ClassHC32M120.MCUName;
            mcuM120.FrequenceList = ClassHC32M120.FrequecyList;
            mcuM120.StartAddress = ClassHC32M120.StartAddress;
            mcuM120.RamStart = ClassHC32M120.Ramstart;
            mcuM120.RamSize = ClassHC32M120.Ramsize;
            mcuM120.PageSize = ClassHC32M120.PageSize;
            mcuM120.PageCount = ClassHC32M120.PageCount;
            mcuM120.FlashSize = ClassHC32M120.FlashSize;
            mcuM120.BootloaderBaudrate = ClassHC32M120.BootloaderBaudrate;
            mcuM120.RamCodeBinFile = ClassHC32M120.RamCodeBinFile;
            mcuM120.WritePacketSize = ClassHC32M120.WritePacketSize;
            mcuM120.SecLV = ClassHC32M120.SecLV;
            mcuM120.securityConfig = ClassHC32M120.securityConfig;
            mcuM120.IspConnection = ClassHC32M120.IspConnection;
            mcuM120.APNum = ClassHC32M120.APNum;
            MCUList.Add(mcuM120);
            new ClassHC32M120();

            MCU mcuF4A0 = new MCU();
            mcuF4A0.MCUName = ClassHC32F4A0.MCUName;
            mcuF4A0.FrequenceList = ClassHC32F4A0.FrequecyList;
            mcuF4A0.StartAddress = ClassHC32F4A0.StartAddress;
            mcuF4A0.RamStart = ClassHC32F4A0.RamStart;
            mcuF4A0.RamSize = ClassHC32F4A0.Ramsize;
            mcuF4A0.PageSize = ClassHC32F4A0.PageSize;
            mcuF4A0.PageCount = ClassHC32F4A0.PageCount;
            mcuF4A0.FlashSize = ClassHC32F4A0.FlashSize;
            mcuF4A0.BootloaderBaudrate = ClassHC32F4A0.BootloaderBaudrate;
            mcuF4A0.RamCodeBinFile = ClassHC32F4A0.RamCodeBinFile;
            mcuF4A0.WritePacketSize = ClassHC32F4A0.WritePacketSize;
            mcuF4A0.SecLV = ClassHC32F4A0.SecLV;
            mcuF4A0.securityConfig = ClassHC32F4A0.securityConfig;
            mcuF4A0.IspConnection = ClassHC32F4A0.IspConnection;
            mcuF4A0.APNum = ClassHC32F4A0.APNum;
            MCUList.Add(mcuF4A0);
            new ClassHC32F4A0();

            MCU mcuF4A0xG = new MCU();
            mcuF4A0xG.MCUName = ClassHC32F4A0xG.MCUName;
            mcuF4A0xG.FrequenceList = ClassHC32F4A0xG.FrequecyList;
            mcuF4A0xG.StartAddress = ClassHC32F4A0xG.StartAddress;
            mcuF4A0xG.RamStart = ClassHC32F4A0xG.RamStart;
            mcuF4A0xG.RamSize = ClassHC32F4A0xG.Ramsize;
            mcuF4A0xG.PageSize = ClassHC32F4A0xG.PageSize;
            mcuF4A0xG.PageCount = ClassHC32F4A0xG.PageCount;
            mcuF4A0xG.FlashSize = ClassHC32F4A0xG.FlashSize;
            mcuF4A0xG.BootloaderBaudrate = ClassHC32F4A0xG.BootloaderBaudrate;
            mcuF4A0xG.RamCodeBinFile = ClassHC32F4A0xG.RamCodeBinFile;
            mcuF4A0xG.WritePacketSize = ClassHC32F4A0xG.WritePacketSize;
            mcuF4A0xG.SecLV = ClassHC32F4A0xG.SecLV;
            mcuF4A0xG.securityConfig = ClassHC32F4A0xG.securityConfig;
            mcuF4A0xG.IspConnection = ClassHC32F4A0xG.IspConnection;
            mcuF4A0xG.APNum = ClassHC32F4A0xG.APNum;
            MCUList.Add(mcuF4A0xG);
            new ClassHC32F4A0xG();

            MCU mcuF467 = new MCU();
            mcuF467.MCUName = ClassHC32F467.MCUName;
            mcuF467.FrequenceList = ClassHC32F467.FrequecyList;
            mcuF467.StartAddress = ClassHC32F467.StartAddress;
            mcuF467.RamStart = ClassHC32F467.RamStart;
            mcuF467.RamSize = ClassHC32F467.Ramsize;
            mcuF467.PageSize = ClassHC32F467.PageSize;
            mcuF467.PageCount = ClassHC32F467.PageCount;
            mcuF467.FlashSize = ClassHC32F467.FlashSize;
            mcuF467.BootloaderBaudrate = ClassHC32F467.BootloaderBaudrate;
            mcuF467.RamCodeBinFile = ClassHC32F467.RamCodeBinFile;
            mcuF467.WritePacketSize = ClassHC32F467.WritePacketSize;
            mcuF467.SecLV = ClassHC32F467.SecLV;
            mcuF467.securityConfig = ClassHC32F467.securityConfig;
            mcuF467.IspConnection = ClassHC32F467.IspConnection;
            mcuF467.APNum = ClassHC32F467.APNum;
            MCUList.Add(mcuF467);
            new ClassHC32F467();

            MCU mcuIv01 = new MCU();
            mcuIv01.MCUName = Hc32Iv01J8taFlasher.MCUName;
            mcuIv01.FrequenceList = Hc32Iv01J8taFlasher.FrequecyList;
            mcuIv01.StartAddress = Hc32Iv01J8taFlasher.StartAddress;
            mcuIv01.RamStart = Hc32Iv01J8taFlasher.RamStart;
            mcuIv01.RamSize = Hc32Iv01J8taFlasher.Ramsize;
            mcuIv01.PageSize = Hc32Iv01J8taFlasher.PageSize;
            mcuIv01.PageCount = Hc32Iv01J8taFlasher.PageCount;
            mcuIv01.FlashSize = Hc32Iv01J8taFlasher.FlashSize;
            mcuIv01.BootloaderBaudrate = Hc32Iv01J8taFlasher.BootloaderBaudrate;
            mcuIv01.RamCodeBinFile = Hc32Iv01J8taFlasher.RamCodeBinFile;
            mcuIv01.WritePacketSize = Hc32Iv01J8taFlasher.WritePacketSize;
            mcuIv01.SecLV = Hc32Iv01J8taFlasher.SecLV;
            mcuIv01.IspConnection = Hc32Iv01J8taFlasher.IspConnection;
            mcuIv01.APNum = Hc32Iv01J8taFlasher.APNum;
            MCUList.Add(mcuIv01);
            new Hc32Iv01J8taFlasher();

            MCU mcuF160 = new MCU();
            mcuF160.MCUName = ClassHC32F160.MCUName;
            mcuF160.FrequenceList = ClassHC32F160.FrequecyList;
            mcuF160.StartAddress = ClassHC32F160.StartAddress;
            mcuF160.RamStart = ClassHC32F160.RamStart;
            mcuF160.RamSize = ClassHC32F160.Ramsize;
            mcuF160.PageSize = ClassHC32F160.PageSize;
            mcuF160.PageCount = ClassHC32F160.PageCount;
            mcuF160.FlashSize = ClassHC32F160.FlashSize;
            mcuF160.BootloaderBaudrate = ClassHC32F160.BootloaderBaudrate;
            mcuF160.RamCodeBinFile = ClassHC32F160.RamCodeBinFile;
            mcuF160.WritePacketSize = ClassHC32F160.WritePacketSize;
            mcuF160.SecLV = ClassHC32F160.SecLV;
            mcuF160.securityConfig = ClassHC32F160.securityConfig;
            mcuF160.IspConnection = ClassHC32F160.IspConnection;
            mcuF160.APNum = ClassHC32F160.APNum;
            MCUList.Add(mcuF160);
            new ClassHC32F160();

            MCU mcuL022 = new MCU();
            mcuL022.MCUName = ClassHC32L022.MCUName;
            mcuL022.FrequenceList = ClassHC32L022.FrequecyList;
            mcuL022.StartAddress = ClassHC32L022.StartAddress;
            mcuL022.RamStart = ClassHC32L022.RamStart;
            mcuL022.RamSize = ClassHC32L022.Ramsize;
            mcuL022.PageSize = ClassHC32L022.PageSize;
            mcuL022.PageCount = ClassHC32L022.PageCount;
            mcuL022.FlashSize = ClassHC32L022.FlashSize;
            mcuL022.BootloaderBaudrate = ClassHC32L022.BootloaderBaudrate;
            mcuL022.RamCodeBinFile = ClassHC32L022.RamCodeBinFile;
            mcuL022.WritePacketSize = ClassHC32L022.WritePacketSize;
            mcuL022.SecLV = ClassHC32L022.SecLV;
            mcuL022.IspConnection = ClassHC32L022.IspConnection;
            mcuL022.APNum = ClassHC32L022.APNum;
            MCUList.Add(mcuL022);
            new ClassHC32L022();

            MCU mcuF448xA = new MCU();
            mcuF448xA.MCUName = ClassHC32F448xAxx.MCUName;
            mcuF448xA.FrequenceList = ClassHC32F448xAxx.FrequecyList;
            mcuF448xA.StartAddress = ClassHC32F448xAxx.StartAddress;
            mcuF448xA.RamStart = ClassHC32F448xAxx.RamStart;
            mcuF448xA.RamSize = ClassHC32F448xAxx.Ramsize;
            mcuF448xA.PageSize = ClassHC32F448xAxx.PageSize;
            mcuF448xA.PageCount = ClassHC32F448xAxx.PageCount;
            mcuF448xA.FlashSize = ClassHC32F448xAxx.FlashSize;
            mcuF448xA.BootloaderBaudrate = ClassHC32F448xAxx.BootloaderBaudrate;
            mcuF448xA.RamCodeBinFile = ClassHC32F448xAxx.RamCodeBinFile;
            mcuF448xA.WritePacketSize = ClassHC32F448xAxx.WritePacketSize;
            mcuF448xA.SecLV = ClassHC32F448xAxx.SecLV;
            mcuF448xA.securityConfig = ClassHC32F448xAxx.securityConfig;
            mcuF448xA.IspConnection = ClassHC32F448xAxx.IspConnection;
            mcuF448xA.APNum = ClassHC32F448xAxx.APNum;
            MCUList.Add(mcuF448xA);
            new ClassHC32F448xAxx();

            MCU mcuF448xC = new MCU();
            mcuF448xC.MCUName = Hc32F448Programmer.MCUName;
            mcuF448xC.FrequenceList = Hc32F448Programmer.FrequecyList;
            mcuF448xC.StartAddress = Hc32F448Programmer.StartAddress;
            mcuF448xC.RamStart = Hc32F448Programmer.RamStart;
            mcuF448xC.RamSize = Hc32F448Programmer.Ramsize;
            mcuF448xC.PageSize = Hc32F448Programmer.PageSize;
            mcuF448xC.PageCount = Hc32F448Programmer.PageCount;
            mcuF448xC.FlashSize = Hc32F448Programmer.FlashSize;
            mcuF448xC.BootloaderBaudrate = Hc32F448Programmer.BootloaderBaudrate;
            mcuF448xC.RamCodeBinFile = Hc32F448Programmer.RamCodeBinFile;
            mcuF448xC.WritePacketSize = Hc32F448Programmer.WritePacketSize;
            mcuF448xC.SecLV = Hc32F448Programmer.SecLV;
            mcuF448xC.securityConfig = Hc32F448Programmer.securityConfig;
            mcuF448xC.IspConnection = Hc32F448Programmer.IspConnection;
            mcuF448xC.APNum = Hc32F448Programmer.APNum;
            MCUList.Add(mcuF448xC);
            new Hc32F448Programmer();

            MCU mcuX18xxC = new MCU();
            mcuX18xxC.MCUName = Hc32x18xxCxxProgrammer.MCUName;
            mcuX18xxC.FrequenceList = Hc32x18xxCxxProgrammer.FrequecyList;
            mcuX18xxC.StartAddress = Hc32x18xxCxxProgrammer.StartAddress;
            mcuX18xxC.RamStart = Hc32x18xxCxxProgrammer.RamStart;
            mcuX18xxC.RamSize = Hc32x18xxCxxProgrammer.Ramsize;
            mcuX18xxC.PageSize = Hc32x18xxCxxProgrammer.PageSize;
            mcuX18xxC.PageCount = Hc32x18xxCxxProgrammer.PageCount;
            mcuX18xxC.FlashSize = Hc32x18xxCxxProgrammer.FlashSize;
            mcuX18xxC.BootloaderBaudrate = Hc32x18xxCxxProgrammer.BootloaderBaudrate;
            mcuX18xxC.RamCodeBinFile = Hc32x18xxCxxProgrammer.RamCodeBinFile;
            mcuX18xxC.WritePacketSize = Hc32x18xxCxxProgrammer.WritePacketSize;
            mcuX18xxC.SecLV = Hc32x18xxCxxProgrammer.SecLV;
            mcuX18xxC.IspConnection = Hc32x18xxCxxProgrammer.IspConnection;
            mcuX18xxC.APNum = Hc32x18xxCxxProgrammer.APNum;
            MCUList.Add(mcuX18xxC);
            new Hc32x18xxCxxProgrammer();

            MCU mcuX18xxA = new MCU();
            mcuX18xxA.MCUName = Hc32x18xxAxxProgrammer.MCUName;
            mcuX18xxA.FrequenceList = Hc32x18xxAxxProgrammer.FrequecyList;
            mcuX18xxA.StartAddress = Hc32x18xxAxxProgrammer.StartAddress;
            mcuX18xxA.RamStart = Hc32x18xxAxxProgrammer.RamStart;
            mcuX18xxA.RamSize = Hc32x18xxAxxProgrammer.Ramsize;
            mcuX18xxA.PageSize = Hc32x18xxAxxProgrammer.PageSize;
            mcuX18xxA.PageCount = Hc32x18xxAxxProgrammer.PageCount;
            mcuX18xxA.FlashSize = Hc32x18xxAxxProgrammer.FlashSize;
            mcuX18xxA.BootloaderBaudrate = Hc32x18xxAxxProgrammer.BootloaderBaudrate;
            mcuX18xxA.RamCodeBinFile = Hc32x18xxAxxProgrammer.RamCodeBinFile;
            mcuX18xxA.WritePacketSize = Hc32x18xxAxxProgrammer.WritePacketSize;
            mcuX18xxA.SecLV = Hc32x18xxAxxProgrammer.SecLV;
            mcuX18xxA.IspConnection = Hc32x18xxAxxProgrammer.IspConnection;
            mcuX18xxA.APNum = Hc32x18xxAxxProgrammer.APNum;
            MCUList.Add(mcuX18xxA);
            new Hc32x18xxAxxProgrammer();

            MCU mcuF472xC = new MCU();
            mcuF472xC.MCUName = ClassHC32F472xCxx.MCUName;
            mcuF472xC.FrequenceList = ClassHC32F472xCxx.FrequecyList;
            mcuF472xC.StartAddress = ClassHC32F472xCxx.StartAddress;
            mcuF472xC.RamStart = ClassHC32F472xCxx.RamStart;
            mcuF472xC.RamSize = ClassHC32F472xCxx.Ramsize;
            mcuF472xC.PageSize = ClassHC32F472xCxx.PageSize;
            mcuF472xC.PageCount = ClassHC32F472xCxx.PageCount;
            mcuF472xC.FlashSize = ClassHC32F472xCxx.FlashSize;
            mcuF472xC.BootloaderBaudrate = ClassHC32F472xCxx.BootloaderBaudrate;
            mcuF472xC.RamCodeBinFile = ClassHC32F472xCxx.RamCodeBinFile;
            mcuF472xC.WritePacketSize = ClassHC32F472xCxx.WritePacketSize;
            mcuF472xC.SecLV = ClassHC32F472xCxx.SecLV;
            mcuF472xC.IspConnection = ClassHC32F472xCxx.IspConnection;
            mcuF472xC.securityConfig = ClassHC32F472xCxx.securityConfig;
            mcuF472xC.APNum = ClassHC32F472xCxx.APNum;
            MCUList.Add(mcuF472xC);
            new ClassHC32F472xCxx();

            MCU mcuF472xE = new MCU();
            mcuF472xE.MCUName = ClassHC32F472xExx.MCUName;
            mcuF472xE.FrequenceList = ClassHC32F472xExx.FrequecyList;
            mcuF472xE.StartAddress = ClassHC32F472xExx.StartAddress;
            mcuF472xE.RamStart = ClassHC32F472xExx.RamStart;
            mcuF472xE.RamSize = ClassHC32F472xExx.Ramsize;
            mcuF472xE.PageSize = ClassHC32F472xExx.PageSize;
            mcuF472xE.PageCount = ClassHC32F472xExx.PageCount;
            mcuF472xE.FlashSize = ClassHC32F472xExx.FlashSize;
            mcuF472xE.BootloaderBaudrate = ClassHC32F472xExx.BootloaderBaudrate;
            mcuF472xE.RamCodeBinFile = ClassHC32F472xExx.RamCodeBinFile;
            mcuF472xE.WritePacketSize = ClassHC32F472xExx.WritePacketSize;
            mcuF472xE.SecLV = ClassHC32F472xExx.SecLV;
            mcuF472xE.IspConnection = ClassHC32F472xExx.IspConnection;
            mcuF472xE.securityConfig = ClassHC32F472xExx.securityConfig;
            mcuF472xE.APNum = ClassHC32F472xExx.APNum;
            MCUList.Add(mcuF472xE);
            new ClassHC32F472xExx();

            MCU mcuK11x = new MCU();
            mcuK11x.MCUName = ClassHC32K11x.MCUName;
            mcuK11x.FrequenceList = ClassHC32K11x.FrequecyList;
            mcuK11x.StartAddress = ClassHC32K11x.StartAddress;
            mcuK11x.RamStart = ClassHC32K11x.RamStart;
            mcuK11x.RamSize = ClassHC32K11x.Ramsize;
            mcuK11x.PageSize = ClassHC32K11x.PageSize;
            mcuK11x.PageCount = ClassHC32K11x.PageCount;
            mcuK11x.FlashSize = ClassHC32K11x.FlashSize;
            mcuK11x.BootloaderBaudrate = ClassHC32K11x.BootloaderBaudrate;
            mcuK11x.RamCodeBinFile = ClassHC32K11x.RamCodeBinFile;
            mcuK11x.WritePacketSize = ClassHC32K11x.WritePacketSize;
            mcuK11x.SecLV = ClassHC32K11x.SecLV;
            mcuK11x.securityConfig = ClassHC32K11x.securityConfig;
            mcuK11x.IspConnection = ClassHC32K11x.IspConnection;
            mcuK11x.APNum = ClassHC32K11x.APNum;
            MCUList.Add(mcuK11x);
            new ClassHC32K11x();

            MCU mcuF420 = new MCU();
            mcuF420.MCUName = Hc32F420Programmer.MCUName;
            mcuF420.FrequenceList = Hc32F420Programmer.FrequecyList;
            mcuF420.StartAddress = Hc32F420Programmer.StartAddress;
            mcuF420.RamStart = Hc32F420Programmer.RamStart;
            mcuF420.RamSize = Hc32F420Programmer.Ramsize;
            mcuF420.PageSize = Hc32F420Programmer.PageSize;
            mcuF420.PageCount = Hc32F420Programmer.PageCount;
            mcuF420.FlashSize = Hc32F420Programmer.FlashSize;
            mcuF420.BootloaderBaudrate = Hc32F420Programmer.BootloaderBaudrate;
            mcuF420.RamCodeBinFile = Hc32F420Programmer.RamCodeBinFile;
            mcuF420.WritePacketSize = Hc32F420Programmer.WritePacketSize;
            mcuF420.SecLV = Hc32F420Programmer.SecLV;
            // This entry has no security configuration. CheckBox_Lv1_Checked and
            // CheckBox_Disorder_Click test securityConfig for null and keep the protect code box
            // disabled for it.
            mcuF420.securityConfig = null;
            mcuF420.IspConnection = Hc32F420Programmer.IspConnection;
            mcuF420.APNum = Hc32F420Programmer.APNum;
            MCUList.Add(mcuF420);
            new Hc32F420Programmer();

            MCU mcuF052x8 = new MCU();
            mcuF052x8.MCUName = Hc32F052x8xxProgrammer.MCUName;
            mcuF052x8.FrequenceList = Hc32F052x8xxProgrammer.FrequecyList;
            mcuF052x8.StartAddress = Hc32F052x8xxProgrammer.StartAddress;
            mcuF052x8.RamStart = Hc32F052x8xxProgrammer.RamStart;
            mcuF052x8.RamSize = Hc32F052x8xxProgrammer.Ramsize;
            mcuF052x8.PageSize = Hc32F052x8xxProgrammer.PageSize;
            mcuF052x8.PageCount = Hc32F052x8xxProgrammer.PageCount;
            mcuF052x8.FlashSize = Hc32F052x8xxProgrammer.FlashSize;
            mcuF052x8.BootloaderBaudrate = Hc32F052x8xxProgrammer.BootloaderBaudrate;
            mcuF052x8.RamCodeBinFile = Hc32F052x8xxProgrammer.RamCodeBinFile;
            mcuF052x8.WritePacketSize = Hc32F052x8xxProgrammer.WritePacketSize;
            mcuF052x8.SecLV = Hc32F052x8xxProgrammer.SecLV;
            mcuF052x8.securityConfig = Hc32F052x8xxProgrammer.securityConfig;
            mcuF052x8.IspConnection = Hc32F052x8xxProgrammer.IspConnection;
            mcuF052x8.APNum = Hc32F052x8xxProgrammer.APNum;
            MCUList.Add(mcuF052x8);
            new Hc32F052x8xxProgrammer();

            MCU mcuF052xA = new MCU();
            mcuF052xA.MCUName = Hc32F052xAxxProgrammer.MCUName;
            mcuF052xA.FrequenceList = Hc32F052xAxxProgrammer.FrequecyList;
            mcuF052xA.StartAddress = Hc32F052xAxxProgrammer.StartAddress;
            mcuF052xA.RamStart = Hc32F052xAxxProgrammer.RamStart;
            mcuF052xA.RamSize = Hc32F052xAxxProgrammer.Ramsize;
            mcuF052xA.PageSize = Hc32F052xAxxProgrammer.PageSize;
            mcuF052xA.PageCount = Hc32F052xAxxProgrammer.PageCount;
            mcuF052xA.FlashSize = Hc32F052xAxxProgrammer.FlashSize;
            mcuF052xA.BootloaderBaudrate = Hc32F052xAxxProgrammer.BootloaderBaudrate;
            mcuF052xA.RamCodeBinFile = Hc32F052xAxxProgrammer.RamCodeBinFile;
            mcuF052xA.WritePacketSize = Hc32F052xAxxProgrammer.WritePacketSize;
            mcuF052xA.SecLV = Hc32F052xAxxProgrammer.SecLV;
            mcuF052xA.securityConfig = Hc32F052xAxxProgrammer.securityConfig;
            mcuF052xA.IspConnection = Hc32F052xAxxProgrammer.IspConnection;
            mcuF052xA.APNum = Hc32F052xAxxProgrammer.APNum;
            MCUList.Add(mcuF052xA);
            new Hc32F052xAxxProgrammer();

            MCU mcuF115 = new MCU();
            mcuF115.MCUName = ClassHC32F115.MCUName;
            mcuF115.FrequenceList = ClassHC32F115.FrequecyList;
            mcuF115.StartAddress = ClassHC32F115.StartAddress;
            mcuF115.RamStart = ClassHC32F115.RamStart;
            mcuF115.RamSize = ClassHC32F115.Ramsize;
            mcuF115.PageSize = ClassHC32F115.PageSize;
            mcuF115.PageCount = ClassHC32F115.PageCount;
            mcuF115.FlashSize = ClassHC32F115.FlashSize;
            mcuF115.BootloaderBaudrate = ClassHC32F115.BootloaderBaudrate;
            mcuF115.RamCodeBinFile = ClassHC32F115.RamCodeBinFile;
            mcuF115.WritePacketSize = ClassHC32F115.WritePacketSize;
            mcuF115.SecLV = ClassHC32F115.SecLV;
            mcuF115.securityConfig = ClassHC32F115.securityConfig;
            mcuF115.IspConnection = ClassHC32F115.IspConnection;
            mcuF115.APNum = ClassHC32F115.APNum;
            MCUList.Add(mcuF115);
            new ClassHC32F115();

            MCU mcuF155xC = new MCU();
            mcuF155xC.MCUName = Hc32F155CxxProgrammer.MCUName;
            mcuF155xC.FrequenceList = Hc32F155CxxProgrammer.FrequecyList;
            mcuF155xC.StartAddress = Hc32F155CxxProgrammer.StartAddress;
            mcuF155xC.RamStart = Hc32F155CxxProgrammer.RamStart;
            mcuF155xC.RamSize = Hc32F155CxxProgrammer.Ramsize;
            mcuF155xC.PageSize = Hc32F155CxxProgrammer.PageSize;
            mcuF155xC.PageCount = Hc32F155CxxProgrammer.PageCount;
            mcuF155xC.FlashSize = Hc32F155CxxProgrammer.FlashSize;
            mcuF155xC.BootloaderBaudrate = Hc32F155CxxProgrammer.BootloaderBaudrate;
            mcuF155xC.RamCodeBinFile = Hc32F155CxxProgrammer.RamCodeBinFile;
            mcuF155xC.WritePacketSize = Hc32F155CxxProgrammer.WritePacketSize;
            mcuF155xC.SecLV = Hc32F155CxxProgrammer.SecLV;
            mcuF155xC.securityConfig = Hc32F155CxxProgrammer.securityConfig;
            mcuF155xC.IspConnection = Hc32F155CxxProgrammer.IspConnection;
            mcuF155xC.APNum = Hc32F155CxxProgrammer.APNum;
            MCUList.Add(mcuF155xC);
            new Hc32F155CxxProgrammer();

            MCU mcuF155xA = new MCU();
            mcuF155xA.MCUName = Hc32F155AxxProgrammer.MCUName;
            mcuF155xA.FrequenceList = Hc32F155AxxProgrammer.FrequecyList;
            mcuF155xA.StartAddress = Hc32F155AxxProgrammer.StartAddress;
            mcuF155xA.RamStart = Hc32F155AxxProgrammer.RamStart;
            mcuF155xA.RamSize = Hc32F155AxxProgrammer.Ramsize;
            mcuF155xA.PageSize = Hc32F155AxxProgrammer.PageSize;
            mcuF155xA.PageCount = Hc32F155AxxProgrammer.PageCount;
            mcuF155xA.FlashSize = Hc32F155AxxProgrammer.FlashSize;
            mcuF155xA.BootloaderBaudrate = Hc32F155AxxProgrammer.BootloaderBaudrate;
            mcuF155xA.RamCodeBinFile = Hc32F155AxxProgrammer.RamCodeBinFile;
            mcuF155xA.WritePacketSize = Hc32F155AxxProgrammer.WritePacketSize;
            mcuF155xA.SecLV = Hc32F155AxxProgrammer.SecLV;
            mcuF155xA.securityConfig = Hc32F155AxxProgrammer.securityConfig;
            mcuF155xA.IspConnection = Hc32F155AxxProgrammer.IspConnection;
            mcuF155xA.APNum = Hc32F155AxxProgrammer.APNum;
            MCUList.Add(mcuF155xA);
            new Hc32F155AxxProgrammer();

            MCU mcuF4A8xI = new MCU();
            mcuF4A8xI.MCUName = ClassHC32F4A8xI.MCUName;
            mcuF4A8xI.FrequenceList = ClassHC32F4A8xI.FrequecyList;
            mcuF4A8xI.StartAddress = ClassHC32F4A8xI.StartAddress;
            mcuF4A8xI.RamStart = ClassHC32F4A8xI.RamStart;
            mcuF4A8xI.RamSize = ClassHC32F4A8xI.Ramsize;
            mcuF4A8xI.PageSize = ClassHC32F4A8xI.PageSize;
            mcuF4A8xI.PageCount = ClassHC32F4A8xI.PageCount;
            mcuF4A8xI.FlashSize = ClassHC32F4A8xI.FlashSize;
            mcuF4A8xI.BootloaderBaudrate = ClassHC32F4A8xI.BootloaderBaudrate;
            mcuF4A8xI.RamCodeBinFile = ClassHC32F4A8xI.RamCodeBinFile;
            mcuF4A8xI.WritePacketSize = ClassHC32F4A8xI.WritePacketSize;
            mcuF4A8xI.SecLV = ClassHC32F4A8xI.SecLV;
            mcuF4A8xI.securityConfig = ClassHC32F4A8xI.securityConfig;
            mcuF4A8xI.IspConnection = ClassHC32F4A8xI.IspConnection;
            mcuF4A8xI.APNum = ClassHC32F4A8xI.APNum;
            MCUList.Add(mcuF4A8xI);
            new ClassHC32F4A8xI();

            MCU mcuF4A8xG = new MCU();
            mcuF4A8xG.MCUName = ClassHC32F4A8xG.MCUName;
            mcuF4A8xG.FrequenceList = ClassHC32F4A8xG.FrequecyList;
            mcuF4A8xG.StartAddress = ClassHC32F4A8xG.StartAddress;
            mcuF4A8xG.RamStart = ClassHC32F4A8xG.RamStart;
            mcuF4A8xG.RamSize = ClassHC32F4A8xG.Ramsize;
            mcuF4A8xG.PageSize = ClassHC32F4A8xG.PageSize;
            mcuF4A8xG.PageCount = ClassHC32F4A8xG.PageCount;
            mcuF4A8xG.FlashSize = ClassHC32F4A8xG.FlashSize;
            mcuF4A8xG.BootloaderBaudrate = ClassHC32F4A8xG.BootloaderBaudrate;
            mcuF4A8xG.RamCodeBinFile = ClassHC32F4A8xG.RamCodeBinFile;
            mcuF4A8xG.WritePacketSize = ClassHC32F4A8xG.WritePacketSize;
            mcuF4A8xG.SecLV = ClassHC32F4A8xG.SecLV;
            mcuF4A8xG.securityConfig = ClassHC32F4A8xG.securityConfig;
            mcuF4A8xG.IspConnection = ClassHC32F4A8xG.IspConnection;
            mcuF4A8xG.APNum = ClassHC32F4A8xG.APNum;
            MCUList.Add(mcuF4A8xG);
            new ClassHC32F4A8xG();

            MCU mcuF334x8 = new MCU();
            mcuF334x8.MCUName = ClassHC32F334x8.MCUName;
            mcuF334x8.FrequenceList = ClassHC32F334x8.FrequecyList;
            mcuF334x8.StartAddress = ClassHC32F334x8.StartAddress;
            mcuF334x8.RamStart = ClassHC32F334x8.RamStart;
            mcuF334x8.RamSize = ClassHC32F334x8.Ramsize;
            mcuF334x8.PageSize = ClassHC32F334x8.PageSize;
            mcuF334x8.PageCount = ClassHC32F334x8.PageCount;
            mcuF334x8.FlashSize = ClassHC32F334x8.FlashSize;
            mcuF334x8.BootloaderBaudrate = ClassHC32F334x8.BootloaderBaudrate;
            mcuF334x8.RamCodeBinFile = ClassHC32F334x8.RamCodeBinFile;
            mcuF334x8.WritePacketSize = ClassHC32F334x8.WritePacketSize;
            mcuF334x8.SecLV = ClassHC32F334x8.SecLV;
            mcuF334x8.securityConfig = ClassHC32F334x8.securityConfig;
            mcuF334x8.IspConnection = ClassHC32F334x8.IspConnection;
            mcuF334x8.APNum = ClassHC32F334x8.APNum;
            MCUList.Add(mcuF334x8);
            new ClassHC32F334x8();

            MCU mcuF334xA = new MCU();
            mcuF334xA.MCUName = ClassHC32F334xA.MCUName;
            mcuF334xA.FrequenceList = ClassHC32F334xA.FrequecyList;
            mcuF334xA.StartAddress = ClassHC32F334xA.StartAddress;
            mcuF334xA.RamStart = ClassHC32F334xA.RamStart;
            mcuF334xA.RamSize = ClassHC32F334xA.Ramsize;
            mcuF334xA.PageSize = ClassHC32F334xA.PageSize;
            mcuF334xA.PageCount = ClassHC32F334xA.PageCount;
            mcuF334xA.FlashSize = ClassHC32F334xA.FlashSize;
            mcuF334xA.BootloaderBaudrate = ClassHC32F334xA.BootloaderBaudrate;
            mcuF334xA.RamCodeBinFile = ClassHC32F334xA.RamCodeBinFile;
            mcuF334xA.WritePacketSize = ClassHC32F334xA.WritePacketSize;
            mcuF334xA.SecLV = ClassHC32F334xA.SecLV;
            mcuF334xA.securityConfig = ClassHC32F334xA.securityConfig;
            mcuF334xA.IspConnection = ClassHC32F334xA.IspConnection;
            mcuF334xA.APNum = ClassHC32F334xA.APNum;
            MCUList.Add(mcuF334xA);
            new ClassHC32F334xA();

            MCU mcuM441xA = new MCU();
            mcuM441xA.MCUName = ClassHC32M441xAxx.MCUName;
            mcuM441xA.FrequenceList = ClassHC32M441xAxx.FrequecyList;
            mcuM441xA.StartAddress = ClassHC32M441xAxx.StartAddress;
            mcuM441xA.RamStart = ClassHC32M441xAxx.RamStart;
            mcuM441xA.RamSize = ClassHC32M441xAxx.Ramsize;
            mcuM441xA.PageSize = ClassHC32M441xAxx.PageSize;
            mcuM441xA.PageCount = ClassHC32M441xAxx.PageCount;
            mcuM441xA.FlashSize = ClassHC32M441xAxx.FlashSize;
            mcuM441xA.BootloaderBaudrate = ClassHC32M441xAxx.BootloaderBaudrate;
            mcuM441xA.RamCodeBinFile = ClassHC32M441xAxx.RamCodeBinFile;
            mcuM441xA.WritePacketSize = ClassHC32M441xAxx.WritePacketSize;
            mcuM441xA.SecLV = ClassHC32M441xAxx.SecLV;
            mcuM441xA.securityConfig = ClassHC32M441xAxx.securityConfig;
            mcuM441xA.IspConnection = ClassHC32M441xAxx.IspConnection;
            mcuM441xA.APNum = ClassHC32M441xAxx.APNum;
            MCUList.Add(mcuM441xA);
            new ClassHC32M441xAxx();

            MCU mcuM441xC = new MCU();
            mcuM441xC.MCUName = Hc32M441Programmer.MCUName;
            mcuM441xC.FrequenceList = Hc32M441Programmer.FrequecyList;
            mcuM441xC.StartAddress = Hc32M441Programmer.StartAddress;
            mcuM441xC.RamStart = Hc32M441Programmer.RamStart;
            mcuM441xC.RamSize = Hc32M441Programmer.Ramsize;
            mcuM441xC.PageSize = Hc32M441Programmer.PageSize;
            mcuM441xC.PageCount = Hc32M441Programmer.PageCount;
            mcuM441xC.FlashSize = Hc32M441Programmer.FlashSize;
            mcuM441xC.BootloaderBaudrate = Hc32M441Programmer.BootloaderBaudrate;
            mcuM441xC.RamCodeBinFile = Hc32M441Programmer.RamCodeBinFile;
            mcuM441xC.WritePacketSize = Hc32M441Programmer.WritePacketSize;
            mcuM441xC.SecLV = Hc32M441Programmer.SecLV;
            mcuM441xC.securityConfig = Hc32M441Programmer.securityConfig;
            mcuM441xC.IspConnection = Hc32M441Programmer.IspConnection;
            mcuM441xC.APNum = Hc32M441Programmer.APNum;
            MCUList.Add(mcuM441xC);
            new Hc32M441Programmer();

            MCU mcuL02x8 = new MCU();
            mcuL02x8.MCUName = ClassHC32L02x8.MCUName;
            mcuL02x8.FrequenceList = ClassHC32L02x8.FrequecyList;
            mcuL02x8.StartAddress = ClassHC32L02x8.StartAddress;
            mcuL02x8.RamStart = ClassHC32L02x8.RamStart;
            mcuL02x8.RamSize = ClassHC32L02x8.Ramsize;
            mcuL02x8.PageSize = ClassHC32L02x8.PageSize;
            mcuL02x8.PageCount = ClassHC32L02x8.PageCount;
            mcuL02x8.FlashSize = ClassHC32L02x8.FlashSize;
            mcuL02x8.BootloaderBaudrate = ClassHC32L02x8.BootloaderBaudrate;
            mcuL02x8.RamCodeBinFile = ClassHC32L02x8.RamCodeBinFile;
            mcuL02x8.WritePacketSize = ClassHC32L02x8.WritePacketSize;
            mcuL02x8.SecLV = ClassHC32L02x8.SecLV;
            mcuL02x8.securityConfig = ClassHC32L02x8.securityConfig;
            mcuL02x8.IspConnection = ClassHC32L02x8.IspConnection;
            mcuL02x8.APNum = ClassHC32L02x8.APNum;
            MCUList.Add(mcuL02x8);
            new ClassHC32L02x8();

            MCU mcuL12xA = new MCU();
            mcuL12xA.MCUName = ClassHC32L12xA.MCUName;
            mcuL12xA.FrequenceList = ClassHC32L12xA.FrequecyList;
            mcuL12xA.StartAddress = ClassHC32L12xA.StartAddress;
            mcuL12xA.RamStart = ClassHC32L12xA.RamStart;
            mcuL12xA.RamSize = ClassHC32L12xA.Ramsize;
            mcuL12xA.PageSize = ClassHC32L12xA.PageSize;
            mcuL12xA.PageCount = ClassHC32L12xA.PageCount;
            mcuL12xA.FlashSize = ClassHC32L12xA.FlashSize;
            mcuL12xA.BootloaderBaudrate = ClassHC32L12xA.BootloaderBaudrate;
            mcuL12xA.RamCodeBinFile = ClassHC32L12xA.RamCodeBinFile;
            mcuL12xA.WritePacketSize = ClassHC32L12xA.WritePacketSize;
            mcuL12xA.SecLV = ClassHC32L12xA.SecLV;
            mcuL12xA.securityConfig = ClassHC32L12xA.securityConfig;
            mcuL12xA.IspConnection = ClassHC32L12xA.IspConnection;
            mcuL12xA.APNum = ClassHC32L12xA.APNum;
            MCUList.Add(mcuL12xA);
            new ClassHC32L12xA();

            MCU mcuL031x8 = new MCU();
            mcuL031x8.MCUName = ClassHC32L031x8.MCUName;
            mcuL031x8.FrequenceList = ClassHC32L031x8.FrequecyList;
            mcuL031x8.StartAddress = ClassHC32L031x8.StartAddress;
            mcuL031x8.RamStart = ClassHC32L031x8.RamStart;
            mcuL031x8.RamSize = ClassHC32L031x8.Ramsize;
            mcuL031x8.PageSize = ClassHC32L031x8.PageSize;
            mcuL031x8.PageCount = ClassHC32L031x8.PageCount;
            mcuL031x8.FlashSize = ClassHC32L031x8.FlashSize;
            mcuL031x8.BootloaderBaudrate = ClassHC32L031x8.BootloaderBaudrate;
            mcuL031x8.RamCodeBinFile = ClassHC32L031x8.RamCodeBinFile;
            mcuL031x8.WritePacketSize = ClassHC32L031x8.WritePacketSize;
            mcuL031x8.SecLV = ClassHC32L031x8.SecLV;
            mcuL031x8.securityConfig = ClassHC32L031x8.securityConfig;
            mcuL031x8.IspConnection = ClassHC32L031x8.IspConnection;
            mcuL031x8.APNum = ClassHC32L031x8.APNum;
            MCUList.Add(mcuL031x8);
            new ClassHC32L031x8();

            // The drop-down is filled only after every descriptor is in MCUList, so item index i
            // and MCUList[i] describe the same chip.
            foreach (MCU mcu in MCUList)
            {
                ComboBox_TargetMCU.Items.Add(mcu.MCUName);
            }
            Version = "V1.10";
        }
        #endregion

        #region "烧录流程"
        /// <summary>
        /// Entry point for callers finishing a connection. It re-enables the controls without
        /// setting the failure flag.
        /// </summary>
        public void ConnectFinish()
        {
            RunFinishDisplay();
        }
        /// <summary>
        /// Entry point for callers reporting a connection failure. It sets the failure flag and
        /// re-enables the controls.
        /// </summary>
        public void ConnectError()
        {
            RunErrorDisplay();
        }

        /// <summary>
        /// 16-bit CRC over HexStrBytes[offset .. offset+lenght). It starts from 0xFFFF, folds each
        /// byte into the low byte of crc, and XORs the result with 0xFFFF at the end. An empty
        /// range leaves 0xFFFF, which the final XOR turns into 0x0000, so the result is {0x00,
        /// 0x00}.
        /// </summary>
        public byte[] Crc16Calc(byte[] HexStrBytes, int offset, int lenght)
        {
            ushort crc = 0xFFFF;
            for (int idx = offset; idx < offset + lenght; idx++)
            {
                byte data = HexStrBytes[idx];
                // Mixes the current byte into the low byte of the running CRC, then XORs the low
                // nibble into the high nibble before the shift-and-XOR update.
                data ^= (byte)(crc & 0xFF);
                data = (byte)(data ^ ((data & 0x0F) << 4));
                crc = (ushort)((crc >> 8) ^ (data << 8) ^ (data << 3) ^ (data >> 4));
            }
            crc ^= 0xFFFF;
            // BitConverter uses the machine's byte order, little-endian on Windows, so element 0
            // is the low byte. CheckSum_By_Seg rebuilds the value as (crc[1] << 8) + crc[0].
            return BitConverter.GetBytes(crc);
        }
        /// <summary>
        /// Byte-wide sum that wraps modulo 256, e.g. 0x80 + 0x90 = 0x110 gives 0x10.
        /// DownloadRamCodeData appends it after the RamCode image.
        /// </summary>
        public byte CheckSum(byte[] data, int offset, int lenght)
        {
            byte sum = 0;
            for (int idx = offset; idx < offset + lenght; idx++)
            {
                sum += data[idx];
            }
            return sum;
        }
        /// <summary>
        /// Sum of the bytes modulo 65536, e.g. 300 bytes of 0xFF give 76500 − 65536 = 0x2AD4.
        /// Verify's chip-side result is compared against sums built with this.
        /// </summary>
        public ushort CheckSumUInt16(byte[] data, int offset, int lenght)
        {
            ushort sum = 0;
            for (int idx = offset; idx < offset + lenght; idx++)
            {
                sum += data[idx];
            }
            return sum;
        }
        /// <summary>
        /// Counts the pages touched by [flashAddr, flashAddr+len). It rounds the start down to a
        /// page boundary and measures the span from there. Example with 512-byte pages, address
        /// 0x300 and length 0x300: pageStart 0x200, span 0x400, (0x3FF / 0x200) + 1 = 2 pages.
        /// </summary>
        private uint get_page_count_by_seg(uint flashAddr, uint len, uint page_size)
        {
            uint pageCount = 0;
            // Integer division then multiplication rounds down to the page boundary, e.g. 0x3FF
            // with 0x200 pages gives 0x200.
            uint pageStart = flashAddr / page_size * page_size;
            uint span = len + flashAddr - pageStart;
            if (span >= page_size)
            {
                // Ceiling division of span by page_size, written as (span − 1) / size + 1 so that
                // an exact multiple does not count an extra page.
                pageCount += (span - 1) / page_size + 1;
            }
            else
            {
                // A span shorter than one page, zero length included, still counts one page, so a
                // tiny segment is still erased and blank-checked.
                pageCount++;
            }
            return pageCount;
        }
        /// <summary>
        /// Writes all ones to the NVIC clear-enable and clear-pending registers, which disables and
        /// clears pending for every interrupt line on an ARMv7-M core. The reads that follow put
        /// ISER and ISPR into regValue, which is not inspected; only the access status counts. Any
        /// failed access returns -4.
        /// </summary>
        public int ClearTargetStatus()
        {
            uint regValue = 0;
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], ClassArmAdiv5.NVIC_ICER_ADR, UInt32.MaxValue) != 0) return -4;
            if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, ClassArmAdiv5.NVIC_ISER_ADR) != 0) return -4;
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], ClassArmAdiv5.NVIC_ICPR_ADR, UInt32.MaxValue) != 0) return -4;
            if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, ClassArmAdiv5.NVIC_ISPR_ADR) != 0) return -4;
            return 0;
        }
        /// <summary>
        /// Sets bit 24 of xPSR so the core executes in Thumb state when released. With bRest it
        /// also sets DEMCR bit 0 (vector catch on core reset in the ARMv7-M debug architecture) and
        /// writes AIRCR with key 0x05FA in the upper half and SYSRESETREQ (bit 2), so the chip
        /// resets and the core stops at the reset vector. Failed accesses return -4.
        /// </summary>
        public int SetThumbMode(bool bRest)
        {
            uint regValue = 0;
            if (mAdiV5.cortex_m_load_core_reg_u32(mV5Dap.ap[0], 16, ref regValue) != 0) return -4;   //xPSR
            regValue |= 0x01000000;                                                                   //Thumb位
            if (mAdiV5.cortex_m_store_core_reg_u32(mV5Dap.ap[0], 16, regValue) != 0) return -4;
            if (mAdiV5.cortex_m_load_core_reg_u32(mV5Dap.ap[0], 16, ref regValue) != 0) return -4;
            if (bRest)
            {
                if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, 0xE000EDFC) != 0) return -4;   //DEMCR
                regValue |= 1;
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0xE000EDFC, regValue) != 0) return -4;
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0xE000ED0C, 0xFA050004) != 0) return -4;   //AIRCR 系统复位
            }
            return 0;
        }
        /// <summary>
        /// Drives the probe's reset output. The under-reset case calls it with false and the
        /// release case with true, each followed by a 500 ms wait. Any other value pulses false
        /// then true with 500 ms between and no wait afterwards. A probe error returns 1.
        /// </summary>
        public byte ResetCMD(reset_types reset_Types)
        {
            if (reset_Types == reset_types.RESET_CNCT_UNDER_SRST)
            {
                if (DAP.cmsis_dap_sreset_output(false) != 0) return 1;
                SwdFlashTime = DateTime.Now;
                WaitTimeOutMS = 500;
                // This wait spins on GetTimeOutFlag without pumping the dispatcher, unlike
                // DelayMs. It also replaces SwdFlashTime and WaitTimeOutMS, so it must not run
                // between ProtocolSendCmdTo and the matching ProtocolWaitAckTo.
                while (!GetTimeOutFlag(SwdFlashTime, WaitTimeOutMS)) { }
            }
            else if (reset_Types == reset_types.RESET_CNCT_RELEASE_SRST)
            {
                if (DAP.cmsis_dap_sreset_output(true) != 0) return 1;
                SwdFlashTime = DateTime.Now;
                WaitTimeOutMS = 500;
                while (!GetTimeOutFlag(SwdFlashTime, WaitTimeOutMS)) { }
            }
            else
            {
                // Default case: assert, wait 500 ms, release. The caller gets control back right
                // after the release.
                if (DAP.cmsis_dap_sreset_output(false) != 0) return 1;
                SwdFlashTime = DateTime.Now;
                WaitTimeOutMS = 500;
                while (!GetTimeOutFlag(SwdFlashTime, WaitTimeOutMS)) { }
                if (DAP.cmsis_dap_sreset_output(true) != 0) return 1;
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 without touching the target, so a caller goes on as if the connection
        /// succeeded.
        /// </summary>
        public byte ConnectL005CMD()
        {
            return 0;
        }
        /// <summary>
        /// Connection sequence: pulse reset, connect the debug port, program the access port's CSW,
        /// halt, then let SetThumbMode set Thumb state and request a reset with vector catch, clear
        /// NVIC state, and read the PC as a final register check. It returns 1 or 3 on failure,
        /// logging and calling RunErrorDisplay first.
        /// </summary>
        public byte ConnectCMD()
        {
            uint regValue = 0;
            if (ResetCMD(reset_types.RESET_HAS_TRST) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            if (mAdiV5.dap_dp_connect(mV5Dap) != 0)
            {
                LogInfo("未找到目标芯片！", InfoColor.Red);
                RunErrorDisplay();
                return 1;
            }
            mAdiV5.mem_ap_setup_csw(ref mV5Dap.ap[0], 0x23000042);
            if (mAdiV5.cortex_m_halt(mV5Dap.ap[0]) != 0)
            {
                LogInfo("目标芯片Halt失败！", InfoColor.Red);
                RunErrorDisplay();
                return 3;
            }
            // The results of SetThumbMode and ClearTargetStatus are not tested; only the PC read
            // below decides between 0 and 1.
            SetThumbMode(true);
            ClearTargetStatus();
            if (mAdiV5.cortex_m_load_core_reg_u32(mV5Dap.ap[0], 15, ref regValue) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Connects while the chip is held in reset, then either erases the whole chip or refuses a
        /// secured chip, depending on the erase mode. It then points the PC at 0x20000000, the
        /// start of the Cortex-M SRAM region, and cycles reset around a reconnect so the core ends
        /// up halted with the PC set there. Every failure logs, shows the error state and returns
        /// 1.
        /// </summary>
        public byte Connect010And020CMD()
        {
            if (ResetCMD(reset_types.RESET_CNCT_UNDER_SRST) != 0)
            {
                LogInfo("Reset目标芯片失败！", InfoColor.Red);
                RunErrorDisplay();
                return 1;
            }
            // DelayMs keeps the dispatcher pumping, so the window stays responsive across the 100
            // ms gaps between reset edges.
            DelayMs(100);
            if (ResetCMD(reset_types.RESET_CNCT_RELEASE_SRST) != 0)
            {
                LogInfo("Reset目标芯片失败！", InfoColor.Red);
                RunErrorDisplay();
                return 1;
            }
            DelayMs(100);
            if (ResetCMD(reset_types.RESET_CNCT_UNDER_SRST) != 0)
            {
                LogInfo("Reset目标芯片失败！", InfoColor.Red);
                RunErrorDisplay();
                return 1;
            }
            DelayMs(100);
            // The debug port is connected while reset is still asserted from the step above.
            if (mAdiV5.dap_dp_connect(mV5Dap) != 0)
            {
                LogInfo("未找到目标芯片！", InfoColor.Red);
                RunErrorDisplay();
                return 1;
            }
            DelayMs(100);
            // Full erase happens here under the same flags that make EraseProcess010 skip chip
            // erase, so for this connection path chip erase is finished before any RamCode runs.
            if (!PageEraseIsChecked)
            {
                if (EraseIsChecked || ProgramIsChecked)
                {
                    if (M010ForceErase() != 0)
                    {
                        LogInfo("全擦除失败!", InfoColor.Red);
                        RunErrorDisplay();
                        return 1;
                    }
                    LogInfo("全擦除成功!");
                }
            }
            else
            {
                // With page erase selected, the chip's security state is read instead. A secured
                // chip cannot be page-erased, so the connection stops there.
                if (M010M020_GetSecurityStd(ref Encrypted) != 0)
                {
                    LogInfo("获取芯片加密状态失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
                if (Encrypted)
                {
                    LogInfo("芯片处于加密状态,无法支持页擦除！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
            }
            // The PC is set before reset is released. After the reconnect it is set again together
            // with Thumb state, because the reset between the two may have replaced the first
            // value.
            if (mAdiV5.cortex_m_store_core_reg_u32(mV5Dap.ap[0], 15, 0x20000000) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            if (ResetCMD(reset_types.RESET_CNCT_RELEASE_SRST) != 0)
            {
                LogInfo("Reset目标芯片失败！", InfoColor.Red);
                RunErrorDisplay();
                return 1;
            }
            DelayMs(500);
            if (ResetCMD(reset_types.RESET_CNCT_UNDER_SRST) != 0)
            {
                LogInfo("Reset目标芯片失败！", InfoColor.Red);
                RunErrorDisplay();
                return 1;
            }
            DelayMs(10);
            LogInfo("芯片重连！");
            // Second connect after the reset cycle, made while reset is asserted again.
            if (mAdiV5.dap_dp_connect(mV5Dap) != 0)
            {
                LogInfo("未找到目标芯片！", InfoColor.Red);
                RunErrorDisplay();
                return 1;
            }
            SetThumbMode(true);
            if (mAdiV5.cortex_m_store_core_reg_u32(mV5Dap.ap[0], 15, 0x20000000) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            if (ResetCMD(reset_types.RESET_CNCT_RELEASE_SRST) != 0)
            {
                LogInfo("Reset目标芯片失败！", InfoColor.Red);
                RunErrorDisplay();
                return 1;
            }
            DelayMs(100);
            // If halt reports an error, the halt state is checked once more after 10 ms, and only
            // a failure of that check fails the connection.
            if (mAdiV5.cortex_m_halt(mV5Dap.ap[0]) != 0)
            {
                DelayMs(10);
                if (mAdiV5.cortex_m_ishalt(mV5Dap.ap[0]) != 0)
                {
                    LogInfo("目标芯片Halt失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
            }
            ClearTargetStatus();
            return 0;
        }
        /// <summary>
        /// Returns 0 without touching the target.
        /// </summary>
        public byte Connect023CMD()
        {
            return 0;
        }
        /// <summary>
        /// Only connects the debug port. On failure it logs but does not call RunErrorDisplay, so
        /// the caller must show the error state itself.
        /// </summary>
        public byte ConnectL012CMD()
        {
            if (mAdiV5.dap_dp_connect(mV5Dap) != 0)
            {
                LogInfo("未找到目标芯片！", InfoColor.Red);
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Reads one status word at a fixed address and reports the chip as secured when any of its
        /// low three bits is set, e.g. 0x4 gives true and 0x8 gives false. A failed read returns -4
        /// and leaves bSecuritied untouched.
        /// </summary>
        private int M010M020_GetSecurityStd(ref bool bSecuritied)
        {
            uint regValue = 0;
            if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, 0x40010470) != 0) return -4;
            bSecuritied = (regValue & 7) != 0;
            return 0;
        }
        /// <summary>
        /// Writes 0 then 1 to a fixed register and reads it back. If bit 2 is clear, the method
        /// returns 0 at once. If bit 2 is set, it waits 100 ms, repeats the write pair, releases
        /// reset, waits 500 ms and reads again; bit 2 still set then returns 1. Failed accesses
        /// return 1.
        /// </summary>
        public byte M010ForceErase()
        {
            uint regValue = 0;
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0xE0042018, 0) != 0) return 1;
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0xE0042018, 1) != 0) return 1;
            if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, 0xE0042018) != 0) return 1;
            if ((regValue & 4) == 4)
            {
                DelayMs(100);
                regValue = 0;
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0xE0042018, 0) != 0) return 1;
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0xE0042018, 1) != 0) return 1;
                // Reset is released here because Connect010And020CMD asserted it before calling
                // this method.
                if (ResetCMD(reset_types.RESET_CNCT_RELEASE_SRST) != 0)
                {
                    LogInfo("Reset目标芯片失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
                DelayMs(500);
                if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, 0xE0042018) != 0) return 1;
                if ((regValue & 4) == 4) return 1;
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 without touching the target.
        /// </summary>
        public byte Decrypt()
        {
            return 0;
        }
        /// <summary>
        /// Same four-write sequence as DecryptProcessSH with the level bits zero, using the
        /// addresses in Encrypt022027Addrs. The status of the last write is not checked, so only
        /// the first three writes can make it return 1.
        /// </summary>
        public byte DecryptL022()
        {
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0x4000231C, 0x5A50) != 0) return 1;
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0x4000200C, 0x5A5A) != 0) return 1;
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0x4000200C, 0xA5A5) != 0) return 1;
            mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0x40002320, 0x1234CDEF);
            return 0;
        }
        /// <summary>
        /// Same sequence at the addresses in Encrypt034Addrs, where the first write goes to a RAM
        /// address rather than a peripheral one.
        /// </summary>
        public byte DecryptL034()
        {
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0x20003FF0, 0x5A50) != 0) return 1;
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0x40002008, 0x5A5A) != 0) return 1;
            if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0x40002008, 0xA5A5) != 0) return 1;
            mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], 0x40002320, 0x1234CDEF);
            return 0;
        }
        /// <summary>
        /// Shows the error state only when mConnectMode holds none of the three enum values, and
        /// returns 0 in every case.
        /// </summary>
        public byte DownloadRamCodeCMD(uint ramCodeAddress)
        {
            if (mConnectMode != ConnectMode.SWD_M && mConnectMode != ConnectMode.Uart_M && mConnectMode != ConnectMode.Jtag_M)
            {
                RunErrorDisplay();
            }
            return 0;
        }
        /// <summary>
        /// Copies the RamCode image plus its one-byte sum to RamStart through access port 0, e.g. a
        /// 2048-byte image is written as 2049 bytes. The crystal argument is not used. A write
        /// failure returns DownLoadRamFail.
        /// </summary>
        public byte DownloadRamCodeData(uint crystal)
        {
            // One byte longer than the image, to hold the CheckSum byte after it.
            byte[] ramCode = new byte[BinData.Length + 1];
            byte sum = CheckSum(BinData, 0, BinData.Length);
            Array.Copy(BinData, 0, ramCode, 0, BinData.Length);
            ramCode[BinData.Length] = sum;
            mV5Dap.ap[0].dap = mV5Dap;
            mV5Dap.ap[0].packed_transfers = false;
            mV5Dap.ap[0].memaccess_tck = 8;
            // ADIv5 only guarantees the TAR auto-increment within a 1 KB block, so incremented
            // transfers are split on 1024-byte boundaries.
            mV5Dap.ap[0].tar_autoincr_block = 1024;
            if (mAdiV5.WriteTargetMemoeyInc(mV5Dap.ap[0], SelectedMCU.RamStart, ramCode, (uint)ramCode.Length) != 0)
            {
                RunErrorDisplay();
                return (byte)FrameStatus.DownLoadRamFail;
            }
            return 0;
        }
        /// <summary>
        /// Starts the RamCode. It halts the core, loads the PC from the word at RamStart + 4,
        /// rewrites core register 20 to 0 with read-backs around the write, then releases, halts,
        /// reads the PC and releases again, leaving the core running. The first halt and the word
        /// read are not checked; register accesses and the final release return 1 on failure.
        /// </summary>
        public byte ExecuteCMD()
        {
            uint regValue = 0;
            mAdiV5.cortex_m_halt(mV5Dap.ap[0]);
            // RamStart + 4 is the second word of the image, the reset-handler slot of a Cortex-M
            // vector table, so the image must be laid out with its entry address there.
            mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, SelectedMCU.RamStart + 4);   //RamCode入口
            if (mAdiV5.cortex_m_store_core_reg_u32(mV5Dap.ap[0], 15, regValue) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            if (mAdiV5.cortex_m_load_core_reg_u32(mV5Dap.ap[0], 15, ref regValue) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            if (mAdiV5.cortex_m_load_core_reg_u32(mV5Dap.ap[0], 20, ref regValue) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            if (mAdiV5.cortex_m_store_core_reg_u32(mV5Dap.ap[0], 20, 0) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            if (mAdiV5.cortex_m_load_core_reg_u32(mV5Dap.ap[0], 20, ref regValue) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            mAdiV5.cortex_m_release(mV5Dap.ap[0]);
            mAdiV5.cortex_m_halt(mV5Dap.ap[0]);
            if (mAdiV5.cortex_m_load_core_reg_u32(mV5Dap.ap[0], 15, ref regValue) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            if (mAdiV5.cortex_m_release(mV5Dap.ap[0]) != 0)
            {
                RunErrorDisplay();
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 without touching the target; the same holds for CheckEncrypt below.
        /// </summary>
        public byte UploadCheckEncrypt()
        {
            return 0;
        }
        public byte CheckEncrypt()
        {
            return 0;
        }
        /// <summary>
        /// Page erase by segment when page erase is selected. In chip-erase mode nothing is done
        /// here, because Connect010And020CMD erases the chip under the same flags.
        /// </summary>
        public byte EraseProcess010()
        {
            if (EraseIsChecked || ProgramIsChecked)
            {
                if (PageEraseIsChecked)
                {
                    return Erase_By_Seg();
                }
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Erases only when erase or program is selected. Page mode erases just the pages the file
        /// segments touch; otherwise the whole chip is erased through the RamCode.
        /// </summary>
        public byte EraseProcess()
        {
            if (EraseIsChecked || ProgramIsChecked)
            {
                if (PageEraseIsChecked)
                {
                    return Erase_By_Seg();
                }
                return ChipErase();
            }
            return 0;
        }
        /// <summary>
        /// Sends a PageErase command for Address through the RamCode. Each attempt arms a 500 ms
        /// window (5 × 100), up to MAX_RETRY_CNT sends are tried until one succeeds, and then the
        /// acknowledge is awaited. A failed acknowledge returns PageEraseFail (0x44).
        /// </summary>
        public byte PageErase(uint Address)
        {
            int result;
            ClassFlashParam flashParam = new ClassFlashParam();
            uint retry = MAX_RETRY_CNT;
            flashParam.u32Addr = Address;
            flashParam.u32Len = 0;
            flashParam.enCmdId = en_cmd_id.PageErase;
            flashParam.pu32Data = IntPtr.Zero;
            for (; retry > 0; retry--)
            {
                result = ProtocolSendCmdTo(flashParam, 100);
                if (result == 0) break;
            }
            // The wait runs against the window armed by the last successful send.
            result = ProtocolWaitAckTo(ref flashParam);
            if (result != 0)
            {
                RunErrorDisplay();
                return (byte)FrameStatus.PageEraseFail;
            }
            return 0;
        }
        /// <summary>
        /// Same pattern as PageErase with address and length 0. The 2000 argument gives a 10 s
        /// window, since one command covers the whole flash. A failed acknowledge returns
        /// ChipEraseFail (0x43).
        /// </summary>
        public byte ChipErase()
        {
            int result;
            ClassFlashParam flashParam = new ClassFlashParam();
            uint retry = MAX_RETRY_CNT;
            flashParam.u32Addr = 0;
            flashParam.u32Len = 0;
            flashParam.enCmdId = en_cmd_id.ChipErase;
            flashParam.pu32Data = IntPtr.Zero;
            for (; retry > 0; retry--)
            {
                result = ProtocolSendCmdTo(flashParam, 2000);
                if (result == 0) break;
            }
            result = ProtocolWaitAckTo(ref flashParam);
            if (result != 0)
            {
                RunErrorDisplay();
                return (byte)FrameStatus.ChipEraseFail;
            }
            LogInfo("擦除目标芯片成功！");
            return 0;
        }
        /// <summary>
        /// Erases every page touched by each segment, one PageErase per page, and stops at the
        /// first failure. Progress runs from 10% upward: with 9 pages in total, totalPages is 10,
        /// step 1000, and the bar reads 11% to 19%.
        /// </summary>
        public byte Erase_By_Seg()
        {
            uint pageSize = Convert.ToUInt32(SelectedMCU.PageSize);
            int segCount = segsInfo.flashAddr.Count;
            byte result = 0;
            uint lastPage = UInt32.MaxValue;
            uint erasedCount = 0;
            // Starts at 1, not 0, so step stays finite with no segments and the last page lands
            // below 20%.
            uint totalPages = 1;
            uint pageAddr = 0;
            for (int seg = 0; seg < segCount; seg++)
            {
                totalPages += get_page_count_by_seg(segsInfo.flashAddr[seg], segsInfo.Len[seg], pageSize);
            }
            // 10000u / totalPages is integer division done before the conversion to float, e.g. 3
            // pages give totalPages 4 and step 2500.
            float step = 10000u / totalPages;
            for (int seg = 0; seg < segCount; seg++)
            {
                uint pageStart = segsInfo.flashAddr[seg] / pageSize * pageSize;
                uint pageCount = get_page_count_by_seg(segsInfo.flashAddr[seg], segsInfo.Len[seg], pageSize);
                for (uint page = 0; page < pageCount; page++)
                {
                    erasedCount++;
                    // Progress = 10 + erasedCount × step / 1000, i.e. up to about 10 percentage
                    // points spread over the pages.
                    ProgressBarvalue = 10 + (int)(erasedCount * step / 1000f);
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        ProgressBarRunAPI.Value = ProgressBarvalue;
                        ProgressBarRunTxt.Text = ProgressBarvalue.ToString() + "%";
                    }));
                    pageAddr = pageStart + page * pageSize;
                    // A page equal to the last page of the segment before is skipped, so two
                    // segments sharing a boundary page erase it only once.
                    if (lastPage != pageAddr)
                    {
                        result = PageErase(pageAddr);
                        if (result != 0)
                        {
                            LogInfo("页擦除芯片失败！");
                            return result;
                        }
                    }
                }
                // Remembered per segment, not per page, so only the final page of the previous
                // segment is compared against.
                lastPage = pageAddr;
                if (result != 0)
                {
                    LogInfo("页擦除芯片失败！");
                    return result;
                }
            }
            LogInfo("页擦除芯片成功！");
            return result;
        }
        /// <summary>
        /// Runs the segment-wise blank check only when that option is selected; otherwise it
        /// reports success.
        /// </summary>
        public byte BlankCheckProcess()
        {
            if (BlankIsChecked)
            {
                return BlankCheck_By_Seg();
            }
            return 0;
        }
        /// <summary>
        /// Sends a BlankCheck command over [Address, Address+Lenght) with an 8-byte unmanaged
        /// result buffer. The acknowledge fills word 0 from the RetResult slot and word 1 from the
        /// parameter block's address slot. Result becomes the low byte of word 0 and ErrAdd word 1.
        /// A failed acknowledge frees the buffer and returns 11; otherwise it returns 0.
        /// </summary>
        public byte BlankCheck(uint Address, uint Lenght, ref byte Result, ref int ErrAdd)
        {
            int[] checkResult = new int[2];
            // Eight bytes because ProtocolWaitAckTo copies wordCount + 1 = 2 ints into pu32Data
            // for a BlankCheck.
            IntPtr buffer = Marshal.AllocHGlobal(checkResult.Length * 4);
            ClassFlashParam flashParam = new ClassFlashParam();
            uint retry = MAX_RETRY_CNT;
            flashParam.u32Addr = Address;
            flashParam.u32Len = Lenght;
            flashParam.enCmdId = en_cmd_id.BlankCheck;
            flashParam.pu32Data = buffer;
            // The first send is tried once; only if it fails does the retry loop, with up to
            // MAX_RETRY_CNT more attempts, run.
            int status = ProtocolSendCmdTo(flashParam, 1000);
            if (status != 0)
            {
                for (; retry > 0; retry--)
                {
                    status = ProtocolSendCmdTo(flashParam, 1000);
                    if (status == 0) break;
                }
            }
            status = ProtocolWaitAckTo(ref flashParam);
            if (status != 0)
            {
                Marshal.FreeHGlobal(buffer);
                RunErrorDisplay();
                return 11;
            }
            // The result is copied out before FreeHGlobal, because the ints live only in the
            // unmanaged buffer.
            Marshal.Copy(buffer, checkResult, 0, checkResult.Length);
            Marshal.FreeHGlobal(buffer);
            Result = (byte)checkResult[0];
            ErrAdd = checkResult[1];
            if (Result == 0)
            {
                // The address is printed as 8 upper-case hex digits, e.g. ErrAdd 0x1234 shows as
                // 00001234.
                string resultText = "非空白0x" + Convert.ToString(ErrAdd, 16).ToUpper().PadLeft(8, '0');
                LogInfo("空白检查成功！检查结果：" + resultText, InfoColor.Red);
            }
            return 0;
        }
        /// <summary>
        /// Blank-checks whole pages around each segment and stops at the first one that is not
        /// blank or fails to check. A non-blank result returns BlankCheckFail (0x41), and a
        /// transfer failure returns BlankCheck's own code.
        /// </summary>
        public byte BlankCheck_By_Seg()
        {
            uint pageSize = Convert.ToUInt32(SelectedMCU.PageSize);
            int segCount = segsInfo.flashAddr.Count;
            // Starts at 1, so a file with no segments skips the loop and returns 1.
            byte result = 1;
            byte isBlank = 0;
            int errAddr = 0;
            LogInfo("空白检查");
            for (int seg = 0; seg < segCount; seg++)
            {
                uint pageStart = segsInfo.flashAddr[seg] / pageSize * pageSize;
                uint pageCount = get_page_count_by_seg(segsInfo.flashAddr[seg], segsInfo.Len[seg], pageSize);
                // The range is widened to full pages: a segment at 0x300 of length 0x300 with
                // 512-byte pages checks 0x200..0x5FF, 1024 bytes.
                result = BlankCheck(pageStart, pageCount * pageSize, ref isBlank, ref errAddr);
                if (isBlank == 0 || result != 0)
                {
                    RunErrorDisplay();
                    return result != 0 ? result : (byte)FrameStatus.BlankCheckFail;
                }
            }
            LogInfo("空白检查成功！检查结果：空白");
            return result;
        }
        /// <summary>
        /// Writes only when the disorder option is set, delegating to WriteDisorder with the same
        /// address and data.
        /// </summary>
        public byte WriteDisorderProcess(uint address, byte[] data)
        {
            if (DisOrderIsChecked)
            {
                WriteDisorder(address, data);
            }
            return 0;
        }
        /// <summary>
        /// Uses the same RamCode Write command as normal programming.
        /// </summary>
        public byte WriteDisorder(uint address, byte[] data)
        {
            return Write(address, data);
        }
        /// <summary>
        /// Sends ClearCheckSum only when programming is selected.
        /// </summary>
        public byte ClearCheckSumProcess()
        {
            if (ProgramIsChecked)
            {
                return ClearCheckSum();
            }
            return 0;
        }
        /// <summary>
        /// Sends a ClearCheckSum command with no address, length or data. The 100 argument arms 500
        /// ms windows, with one send plus up to MAX_RETRY_CNT retries, and a failed acknowledge
        /// logs and returns 1.
        /// </summary>
        public byte ClearCheckSum()
        {
            ClassFlashParam flashParam = new ClassFlashParam();
            uint retry = MAX_RETRY_CNT;
            flashParam.u32Addr = 0;
            flashParam.u32Len = 0;
            flashParam.enCmdId = en_cmd_id.ClearCheckSum;
            flashParam.pu32Data = IntPtr.Zero;
            int result = ProtocolSendCmdTo(flashParam, 100);
            if (result != 0)
            {
                for (; retry > 0; retry--)
                {
                    result = ProtocolSendCmdTo(flashParam, 100);
                    if (result == 0) break;
                }
            }
            result = ProtocolWaitAckTo(ref flashParam);
            if (result != 0)
            {
                LogInfo("校验和归零不成功！");
                RunErrorDisplay();
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Writes CurrentNumber as 4 bytes at NumberAdderss. Bytes whose address lies inside a file
        /// segment are patched into HexData, so Write_By_Seg must run after this method for them to
        /// reach flash. The other bytes are written on their own, or, for three chips matched by
        /// name, as one 4-byte write when no byte overlaps. Any overlap asks the user whether to
        /// continue.
        /// </summary>
        public byte AutoNumWrite()
        {
            if (!AutoNumIsChecked)
            {
                return 0;
            }
            byte result;
            // In page-erase mode the page holding the number is erased first, since the number may
            // lie outside the pages the file segments cover.
            if (PageEraseIsChecked)
            {
                result = PageErase(NumberAdderss);
                if (result != 0)
                {
                    LogInfo("自动编号页擦除不成功！");
                    RunErrorDisplay();
                    return result;
                }
            }
            bool writeWhole = SelectedMCU.MCUName == "HC32F460xExx/HC32F45xxExx" || SelectedMCU.MCUName == "HC32D390/HC32D391" || SelectedMCU.MCUName == "HC32F4A0";
            // The four bytes are in the machine's byte order, little-endian on Windows, e.g.
            // 0x11223344 gives 44 33 22 11.
            byte[] numberBytes = BitConverter.GetBytes(CurrentNumber);
            for (int k = 0; k < 4; k++)
            {
                AutoNumIn[k] = false;
                long byteAddr = NumberAdderss + k;
                for (int seg = 0; seg < segsInfo.Offset.Count; seg++)
                {
                    // Example: segment at 0x1000 of length 0x100, number at 0x10FE. Byte 0
                    // (0x10FE) and byte 1 (0x10FF) are inside, byte 2 (0x1100) is not.
                    if (byteAddr >= segsInfo.flashAddr[seg] && byteAddr < segsInfo.flashAddr[seg] + segsInfo.Len[seg])
                    {
                        AutoNumIn[k] = true;
                        // The index maps the flash address into HexData: segment Offset +
                        // (NumberAdderss − flashAddr) + k, e.g. Offset 0 gives HexData[0xFE] and
                        // HexData[0xFF] in the example above.
                        HexData[NumberAdderss - segsInfo.flashAddr[seg] + segsInfo.Offset[seg] + k] = numberBytes[k];
                        break;
                    }
                }
                // Non-overlapping bytes go out one at a time unless the chip is one of the
                // whole-word chips.
                if (!AutoNumIn[k] && !writeWhole)
                {
                    byte[] oneByte = new byte[] { numberBytes[k] };
                    result = Write((uint)byteAddr, oneByte);
                    if (result != 0)
                    {
                        LogInfo("自动编号写不成功！");
                        RunErrorDisplay();
                        return result;
                    }
                }
            }
            // Cancel in the dialog counts as a failed step and returns 1.
            if (AutoNumIn[0] | AutoNumIn[1] | AutoNumIn[2] | AutoNumIn[3])
            {
                if (MessageBox.Show("自动编号地址与用户代码重叠，是否继续操作？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                {
                    RunErrorDisplay();
                    return 1;
                }
            }
            else if (writeWhole)
            {
                // Reached only for the whole-word chips when no byte overlapped the file, so all
                // four bytes go out in one Write.
                result = Write(NumberAdderss, numberBytes);
                if (result != 0)
                {
                    LogInfo("自动编号写不成功！");
                    RunErrorDisplay();
                    return result;
                }
            }
            return 0;
        }
        /// <summary>
        /// Programs the file segments in "Normal" mode when programming is selected; the mcuType
        /// argument is not passed on.
        /// </summary>
        public byte WriteProcess(string mcuType)
        {
            if (ProgramIsChecked)
            {
                return Write_By_Seg("Normal");
            }
            return 0;
        }
        /// <summary>
        /// Copies each segment out of HexData and programs it at its flash address with the method
        /// mcuType selects, stopping at the first nonzero result. Progress starts at 25 and grows
        /// per finished segment. Example: three 1000-byte segments with 512-byte packets give 6
        /// packets, step 7500, and values 32, 40 and 47.
        /// </summary>
        public byte Write_By_Seg(string mcuType)
        {
            uint packetSize = SelectedMCU.WritePacketSize;
            int segCount = segsInfo.flashAddr.Count;
            byte[] segData = new byte[1];
            uint packetCount = 0;
            byte result = 0;
            uint writtenSegs = 0;
            LogInfo("开始编程！");
            for (int seg = 0; seg < segCount; seg++)
            {
                // Ceiling of Len / packetSize per segment, e.g. 1000 bytes with 512-byte packets
                // counts 2.
                if (segsInfo.Len[seg] > packetSize)
                {
                    packetCount += (segsInfo.Len[seg] - 1) / packetSize + 1;
                }
                else
                {
                    packetCount++;
                }
            }
            // Integer division before the float conversion, as in Erase_By_Seg; about 45
            // percentage points are spread over the packets.
            float step = 45000u / packetCount;
            uint progressBase = 25;
            for (int seg = 0; seg < segCount; seg++)
            {
                // The segment buffer is reused and resized only when the next segment has a
                // different length.
                if (segData.Length != segsInfo.Len[seg])
                {
                    Array.Resize(ref segData, (int)segsInfo.Len[seg]);
                }
                Array.Copy(HexData, segsInfo.Offset[seg], segData, 0L, segsInfo.Len[seg]);
                switch (mcuType)
                {
                    case "Normal":
                        result = Write(segsInfo.flashAddr[seg], segData);
                        break;
                    case "M010":
                    case "M012":
                        result = M010M012_Write(segData, segsInfo.flashAddr[seg], mcuType);
                        break;
                    case "L022":
                        break;
                }
                if (result != 0)
                {
                    break;
                }
                writtenSegs++;
                // Progress advances per segment, not per packet, so a single large segment jumps
                // in one step; timer_prog_Tick fills the gap meanwhile.
                ProgressBarvalue = (int)(progressBase + writtenSegs * step / 1000f);
            }
            if (result == 0)
            {
                LogInfo("编程成功！");
            }
            else
            {
                LogInfo("编程不成功！", InfoColor.Red);
                RunErrorDisplay();
            }
            return result;
        }
        /// <summary>
        /// Programs Data at Address through the RamCode in three phases: whole buffers of
        /// u32BufSize, then the remaining whole words, then 1–3 tail bytes. Example with 1030 bytes
        /// and a 512-byte buffer: 2 blocks, 6 bytes left, one 4-byte word and 2 tail bytes. A phase
        /// that runs out of retries returns 8. Empty Data sends nothing and returns 0.
        /// </summary>
        public byte Write(uint Address, byte[] Data)
        {
            int dataLen = Data.Length;
            ClassFlashParam flashParam = new ClassFlashParam();
            IntPtr bufferStart = Marshal.AllocHGlobal(Data.Length);
            IntPtr dataPtr = bufferStart;
            uint writeAddr = Address;
            // The buffer size comes from classPublicRamParam, so AutoProg must have set it before
            // any Write.
            uint bufSize = classPublicRamParam.u32BufSize;
            uint blockCount = (uint)dataLen / bufSize;
            uint wordCount = ((uint)dataLen % bufSize) >> 2;
            uint tailBytes = (uint)dataLen % bufSize % 4;
            uint retry = MAX_RETRY_CNT;
            // Data is staged in unmanaged memory because ProtocolSendCmd copies u32Len bytes from
            // pu32Data into the target buffer.
            Marshal.Copy(Data, 0, dataPtr, Data.Length);
            flashParam.enCmdId = en_cmd_id.Write;
            flashParam.u32Len = bufSize;
            flashParam.u32Addr = writeAddr;
            flashParam.pu32Data = dataPtr;
            /* 整包写入 */
            for (uint block = 0; block < blockCount; block++)
            {
                // ProtocolCmd sends and waits in one call. The 1000 argument gives each attempt a
                // 5 s window.
                for (; retry > 0; retry--)
                {
                    if (ProtocolCmd(flashParam, 1000) == 0) break;
                }
                if (retry == 0)
                {
                    Marshal.FreeHGlobal(bufferStart);
                    return 8;
                }
                // Both the source pointer and the flash address advance by one buffer, keeping
                // each packet's data aligned with its address.
                dataPtr += (int)bufSize;
                writeAddr += bufSize;
                flashParam.u32Addr = writeAddr;
                flashParam.pu32Data = dataPtr;
            }
            /* 按字写入剩余部分 */
            if (wordCount != 0)
            {
                // wordCount << 2 turns the word count back into bytes, e.g. 1 word is 4 bytes.
                uint wordBytes = wordCount << 2;
                flashParam.u32Addr = writeAddr;
                flashParam.u32Len = wordBytes;
                flashParam.pu32Data = dataPtr;
                flashParam.DataArr = Data;
                retry = MAX_RETRY_CNT;
                for (; retry > 0; retry--)
                {
                    if (ProtocolCmd(flashParam, 1000) == 0) break;
                }
                if (retry == 0)
                {
                    Marshal.FreeHGlobal(bufferStart);
                    return 8;
                }
                dataPtr += (int)wordBytes;
                writeAddr += wordBytes;
            }
            /* 写入不足一个字的尾部 */
            if (tailBytes != 0)
            {
                // The tail packet carries fewer than 4 bytes and gets a longer window, 7.5 s (5 ×
                // 1500).
                flashParam.u32Addr = writeAddr;
                flashParam.u32Len = tailBytes;
                flashParam.pu32Data = dataPtr;
                retry = MAX_RETRY_CNT;
                for (; retry > 0; retry--)
                {
                    if (ProtocolCmd(flashParam, 1500) == 0) break;
                }
                if (retry == 0)
                {
                    try
                    {
                        Marshal.FreeHGlobal(bufferStart);
                    }
                    catch (OutOfMemoryException)
                    {
                    }
                    return 8;
                }
            }
            try
            {
                Marshal.FreeHGlobal(bufferStart);
            }
            catch (OutOfMemoryException)
            {
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 without writing anything.
        /// </summary>
        private byte M010M012_Write(byte[] orgData, uint flashAddr, string mcuType)
        {
            return 0;
        }
        /// <summary>
        /// Runs the segment checksum comparison only when verify is selected.
        /// </summary>
        public byte VerifyProcess(string mcuType)
        {
            if (VerifyIsChecked)
            {
                return CheckSum_By_Seg(mcuType);
            }
            return 0;
        }
        /// <summary>
        /// Compares a 16-bit sum the RamCode computes over the flashed segments with a sum built on
        /// the host. "Normal" and "M012" sum all of HexData. "M010" also subtracts the serial
        /// number bytes written outside the file. "L022" compares against summed per-segment CRCs.
        /// On a match with auto numbering, the number advances and both number labels update.
        /// </summary>
        public byte CheckSum_By_Seg(string mcuType)
        {
            ushort chipSum = 0;
            ushort fileSum = 0;
            int segCount = segsInfo.flashAddr.Count;
            byte result = 0;
            ushort segSum = 0;
            switch (mcuType)
            {
                case "Normal":
                case "M012":
                    for (int seg = 0; seg < segCount; seg++)
                    {
                        result = Verify(segsInfo.flashAddr[seg], segsInfo.Len[seg], ref segSum);
                        if (result != 0) break;
                        chipSum += segSum;
                    }
                    // The file side sums all of HexData, not only the segment ranges, so both
                    // sides agree only when HexData holds nothing outside the segments.
                    fileSum += CheckSumUInt16(HexData, 0, HexData.Length);
                    break;
                case "M010":
                    for (int seg = 0; seg < segCount; seg++)
                    {
                        result = Verify(segsInfo.flashAddr[seg], segsInfo.Len[seg], ref segSum);
                        if (result != 0) break;
                        chipSum += segSum;
                    }
                    // The value subtracted is zero when any serial byte overlapped the file;
                    // otherwise it is the byte sum of CurrentNumber, e.g. 0x11223344 gives 0xAA.
                    chipSum -= (ushort)M010_AutoNum_Area_CheckSum();
                    fileSum = CheckSumUInt16(HexData, 0, HexData.Length);
                    break;
                case "L022":
                    for (int seg = 0; seg < segCount; seg++)
                    {
                        result = Verify(segsInfo.flashAddr[seg], segsInfo.Len[seg], ref segSum);
                        if (result != 0) break;
                        chipSum += segSum;
                        byte[] segData = new byte[(int)segsInfo.Len[seg]];
                        Array.ConstrainedCopy(HexData, (int)segsInfo.Offset[seg], segData, 0, (int)segsInfo.Len[seg]);
                        // For this type each segment's CRC, as a 16-bit value, is added to the
                        // file side.
                        byte[] crc = Crc16Calc(segData, 0, segData.Length);
                        fileSum += (ushort)((crc[1] << 8) + crc[0]);
                    }
                    break;
            }
            if (result == 0)
            {
                if (chipSum == fileSum)
                {
                    LogInfo("验证成功，验证结果是：匹配(0x" + Convert.ToString(chipSum, 16).ToUpper().PadLeft(4, '0') + ")");
                    if (AutoNumIsChecked)
                    {
                        // Example: CurrentNumber 100 with interval 2 gives HistoryNumber 100 and
                        // CurrentNumber 102 for the next chip.
                        HistoryNumber = CurrentNumber;
                        CurrentNumber += NumberInterval;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            Label_CurrentNumbers.Text = CurrentNumber.ToString();
                        }));
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            Label_HistoryNumbers.Text = HistoryNumber.ToString();
                        }));
                    }
                }
                else
                {
                    LogInfo("验证成功，验证结果是：不匹配" + Convert.ToString(chipSum, 16).ToUpper().PadLeft(4, '0') + "||" + Convert.ToString(fileSum, 16).ToUpper().PadLeft(4, '0'), InfoColor.Red);
                    RunErrorDisplay();
                    result = (byte)FrameStatus.VerifyFail;
                }
            }
            else
            {
                LogInfo("验证不成功！");
                RunErrorDisplay();
            }
            return result;
        }
        /// <summary>
        /// Returns 0 without touching the target.
        /// </summary>
        public byte VerifyL022(byte[] StartAddr, ushort lenght, ref ushort u16Checksum)
        {
            return 0;
        }
        /// <summary>
        /// Asks the RamCode for a CheckSum over [u32Addr, u32Addr+lenght) and returns the low 16
        /// bits of the first result word in u16Checksum. Failed sends or a failed acknowledge free
        /// the 8-byte buffer and return VerifyFail (0x42).
        /// </summary>
        public byte Verify(uint u32Addr, uint lenght, ref ushort u16Checksum)
        {
            IntPtr buffer = Marshal.AllocHGlobal(8);
            int result;
            ClassFlashParam flashParam = new ClassFlashParam();
            uint retry = MAX_RETRY_CNT;
            flashParam.u32Addr = u32Addr;
            flashParam.u32Len = lenght;
            flashParam.enCmdId = en_cmd_id.CheckSum;
            flashParam.pu32Data = buffer;
            result = ProtocolSendCmdTo(flashParam, 1000);
            while (retry > 0)
            {
                result = ProtocolSendCmdTo(flashParam, 1000);
                if (result == 0) break;
                retry--;
                if (retry == 0)
                {
                    Marshal.FreeHGlobal(buffer);
                    RunErrorDisplay();
                    return (byte)FrameStatus.VerifyFail;
                }
            }
            result = ProtocolWaitAckTo(ref flashParam);
            Marshal.FreeHGlobal(buffer);
            if (result == 0)
            {
                // The result is read from I32DataArr, which ProtocolWaitAckTo fills from the
                // RetResult slot; the unmanaged copy has already been freed.
                u16Checksum = (ushort)flashParam.I32DataArr[0];
                return 0;
            }
            RunErrorDisplay();
            return (byte)FrameStatus.VerifyFail;
        }
        /// <summary>
        /// Gives the part of the chip checksum that the auto-number bytes contribute when none of
        /// them overlaps the file. If any byte overlapped, it returns 0, because those bytes
        /// already sit in HexData.
        /// </summary>
        private short M010_AutoNum_Area_CheckSum()
        {
            if (AutoNumIn[0] | AutoNumIn[1] | AutoNumIn[2] | AutoNumIn[3])
            {
                return 0;
            }
            byte[] numberBytes = BitConverter.GetBytes(CurrentNumber);
            // Byte sum of the little-endian number, e.g. 0x11223344 gives 0x44 + 0x33 + 0x22 +
            // 0x11 = 0xAA.
            return (short)(numberBytes[0] + numberBytes[1] + numberBytes[2] + numberBytes[3]);
        }
        /// <summary>
        /// Returns 0 without touching the target.
        /// </summary>
        public byte AutoNumVerifyL022()
        {
            return 0;
        }
        /// <summary>
        /// For each serial byte written outside the file, has the chip checksum that single byte
        /// and compares it with the byte value, e.g. a byte 0x44 must come back as 0x0044. When all
        /// four bytes overlapped the file there is nothing to check, and it returns 0.
        /// </summary>
        public byte AutoNumVerify()
        {
            if (AutoNumIsChecked)
            {
                byte[] numberBytes = BitConverter.GetBytes(CurrentNumber);
                ushort chipSum = 0;
                ushort expectSum = 0;
                // True when at least one byte was written separately; those are the only ones
                // verified here.
                if (!AutoNumIn[0] | !AutoNumIn[1] | !AutoNumIn[2] | !AutoNumIn[3])
                {
                    for (int k = 0; k < 4; k++)
                    {
                        if (!AutoNumIn[k])
                        {
                            byte[] oneByte = new byte[] { numberBytes[k] };
                            ushort byteSum = 0;
                            // Each byte is verified as a one-byte range at NumberAdderss + k.
                            byte result = Verify((uint)(NumberAdderss + k), (uint)oneByte.Length, ref byteSum);
                            if (result == 0)
                            {
                                chipSum += byteSum;
                                expectSum += CheckSumUInt16(oneByte, 0, oneByte.Length);
                            }
                            else
                            {
                                LogInfo("自动编号：验证不成功！");
                                RunErrorDisplay();
                                return result;
                            }
                        }
                    }
                    // The four single-byte sums are added before comparing, so the check is on
                    // their total.
                    if (chipSum == expectSum)
                    {
                        LogInfo("自动编号：验证成功，验证结果是：匹配(0x" + Convert.ToString(expectSum, 16).ToUpper().PadLeft(4, '0') + ")");
                    }
                    else
                    {
                        LogInfo("自动编号：验证成功，验证结果是：不匹配", InfoColor.Red);
                        RunErrorDisplay();
                        return (byte)FrameStatus.VerifyFail;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// A nonzero EncryLv sends the RamCode's encrypt-set command through Encrypt. Otherwise,
        /// with reset selected, it only cycles the reset line.
        /// </summary>
        public byte EncryptProcess()
        {
            if (EncryLv != 0)
            {
                return Encrypt();
            }
            // The reset cycle is: assert, 300 ms, release. Each ResetCMD call also waits 500 ms,
            // so the whole cycle takes about 1.3 s.
            if (ResetEnIsChecked)
            {
                if (ResetCMD(reset_types.RESET_CNCT_UNDER_SRST) != 0)
                {
                    LogInfo("Reset目标芯片失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
                DelayMs(300);
                if (ResetCMD(reset_types.RESET_CNCT_RELEASE_SRST) != 0)
                {
                    LogInfo("Reset目标芯片失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// Sends one EncrySet command with no parameters and waits up to 500 ms (5 × 100) for it.
        /// Failure returns EncrySetErr (0x45). Afterwards it cycles reset when that option is set.
        /// </summary>
        public byte Encrypt()
        {
            ClassFlashParam flashParam = new ClassFlashParam();
            flashParam.u32Addr = 0;
            flashParam.u32Len = 0;
            flashParam.enCmdId = en_cmd_id.EncrySet;
            flashParam.pu32Data = IntPtr.Zero;
            if (ProtocolCmd(flashParam, 100) != 0)
            {
                RunErrorDisplay();
                return (byte)FrameStatus.EncrySetErr;
            }
            if (ResetEnIsChecked)
            {
                if (ResetCMD(reset_types.RESET_CNCT_UNDER_SRST) != 0)
                {
                    LogInfo("Reset目标芯片失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
                DelayMs(300);
                if (ResetCMD(reset_types.RESET_CNCT_RELEASE_SRST) != 0)
                {
                    LogInfo("Reset目标芯片失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// Sets the protection level by writing peripheral registers directly over the debug port,
        /// not through the RamCode. The type string picks the address triple, and the first word
        /// written is EncryLv with 0x5A50 ORed in. EncryLv 0 does nothing and returns 0.
        /// </summary>
        public byte EncryptProcessSH(string mcuType)
        {
            if (EncryLv == 0)
            {
                return 0;
            }
            UInt32[] secAddrs = null;
            // "002", "022" and "027" share one address triple; the other types each pick their
            // own.
            if (mcuType == "002" || mcuType == "022" || mcuType == "027") secAddrs = Encrypt022027Addrs;
            else if (mcuType == "034") secAddrs = Encrypt034Addrs;
            else if (mcuType == "018") secAddrs = Encrypt018Addrs;
            else if (mcuType == "048") secAddrs = Encrypt048Addrs;
            else if (mcuType == "050") secAddrs = Encrypt050Addrs;
            else if (mcuType == "045") secAddrs = Encrypt045Addrs;
            if (secAddrs != null)
            {
                // E.g. EncryLv 2 writes 0x5A52, and 3 writes 0x5A53.
                uint secValue = (uint)(EncryLv | 0x5A50);
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], secAddrs[0], secValue) != 0) return 1;
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], secAddrs[1], 0x5A5A) != 0) return 1;
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], secAddrs[1], 0xA5A5) != 0) return 1;
                mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], secAddrs[2], 0x1234CDEF);
            }
            LogInfo("加密成功!", InfoColor.Green);
            return 0;
        }
        /// <summary>
        /// Clears protection by writing the same sequence as EncryptProcessSH with level bits zero.
        /// It refuses in page-erase mode, logging and returning 1 before any write.
        /// </summary>
        public byte DecryptProcessSH(string mcuType)
        {
            if (PageEraseIsChecked)
            {
                LogInfo("芯片已加密!无法页擦!", InfoColor.Red);
                return 1;
            }
            LogInfo("芯片已加密!", InfoColor.Green);
            UInt32[] secAddrs = null;
            if (mcuType == "002" || mcuType == "022" || mcuType == "027") secAddrs = Encrypt022027Addrs;
            else if (mcuType == "034") secAddrs = Encrypt034Addrs;
            else if (mcuType == "018") secAddrs = Encrypt018Addrs;
            else if (mcuType == "048") secAddrs = Encrypt048Addrs;
            else if (mcuType == "050") secAddrs = Encrypt050Addrs;
            else if (mcuType == "045") secAddrs = Encrypt045Addrs;
            if (secAddrs != null)
            {
                // 0x5A50 is the encrypt word with its low nibble, the level, at zero.
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], secAddrs[0], 0x5A50) != 0) return 1;
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], secAddrs[1], 0x5A5A) != 0) return 1;
                if (mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], secAddrs[1], 0xA5A5) != 0) return 1;
                mAdiV5.WriteTargetMemoeyData(mV5Dap.ap[0], secAddrs[2], 0x1234CDEF);
            }
            LogInfo("解密成功!", InfoColor.Green);
            return 0;
        }
        /// <summary>
        /// Writes the selected protection levels into flash through the RamCode Write command,
        /// using SecLv1Cfg/SecLv2Cfg/SecLv3Cfg pairs of [flash address, 32-bit value]. Bits of
        /// EncryLv are tested independently, so 5 applies level 1 and level 3. Level 1 also writes
        /// ProtectCodeArr at ProtctCodeAddr.
        /// </summary>
        public byte EncryptProcess(string mcuType)
        {
            if (EncryLv == 0)
            {
                return 0;
            }
            // The descriptor's security configuration must name the same chip, and level 1 and
            // level 2 configurations must exist, before anything is written.
            if (SelectedMCU.securityConfig.MCUName != SelectedMCU.MCUName)
            {
                Console.WriteLine("Wrong Config!");
                RunErrorDisplay();
                return 1;
            }
            if (SelectedMCU.securityConfig.SecLv1Cfg == null)
            {
                Console.WriteLine("Wrong MCUType Or Config!");
                RunErrorDisplay();
                return 1;
            }
            if (SelectedMCU.securityConfig.SecLv2Cfg == null)
            {
                Console.WriteLine("Wrong MCUType Or Config!");
                RunErrorDisplay();
                return 1;
            }
            // The value goes out as 4 bytes in machine byte order, little-endian on Windows.
            if ((EncryLv & 1) == 1)
            {
                if (Write(SelectedMCU.securityConfig.SecLv1Cfg[0], BitConverter.GetBytes(SelectedMCU.securityConfig.SecLv1Cfg[1])) != 0)
                {
                    LogInfo("Lv1加密失败!", InfoColor.Red);
                    RunErrorDisplay();
                    return (byte)FrameStatus.EncrySetErr;
                }
                // The protect code is the 12 ASCII bytes AutoProg prepared.
                if (Write(SelectedMCU.securityConfig.ProtctCodeAddr, ProtectCodeArr) != 0)
                {
                    LogInfo("Lv1加密失败!", InfoColor.Red);
                    RunErrorDisplay();
                    return (byte)FrameStatus.EncrySetErr;
                }
                LogInfo("Lv1加密成功!", InfoColor.Green);
            }
            if ((EncryLv & 2) == 2)
            {
                // For the "M037" type the level 2 value is written at the level 1 address.
                if (mcuType == "M037")
                {
                    byte[] lv2Bytes = BitConverter.GetBytes(SelectedMCU.securityConfig.SecLv2Cfg[1]);
                    if (Write(SelectedMCU.securityConfig.SecLv1Cfg[0], lv2Bytes) != 0)
                    {
                        LogInfo("Lv2加密失败!");
                        RunErrorDisplay();
                        return (byte)FrameStatus.EncrySetErr;
                    }
                    LogInfo("Lv2加密成功!", InfoColor.Green);
                }
                else
                {
                    if (Write(SelectedMCU.securityConfig.SecLv2Cfg[0], BitConverter.GetBytes(SelectedMCU.securityConfig.SecLv2Cfg[1])) != 0)
                    {
                        LogInfo("Lv2加密失败!");
                        RunErrorDisplay();
                        return (byte)FrameStatus.EncrySetErr;
                    }
                    LogInfo("Lv2加密成功!", InfoColor.Green);
                }
            }
            // Level 3 is checked for its own configuration only when requested, and a missing one
            // returns 1 without the error display.
            if ((EncryLv & 4) == 4)
            {
                if (SelectedMCU.securityConfig.SecLv3Cfg == null)
                {
                    Console.WriteLine("Wrong MCUType Or Config!");
                    return 1;
                }
                if (Write(SelectedMCU.securityConfig.SecLv3Cfg[0], BitConverter.GetBytes(SelectedMCU.securityConfig.SecLv3Cfg[1])) != 0)
                {
                    LogInfo("Lv3加密失败!");
                    RunErrorDisplay();
                    return (byte)FrameStatus.EncrySetErr;
                }
                LogInfo("Lv3加密成功!", InfoColor.Green);
            }
            // The optional reset cycle runs only after all requested levels were written.
            if (ResetEnIsChecked)
            {
                if (ResetCMD(reset_types.RESET_CNCT_UNDER_SRST) != 0)
                {
                    LogInfo("Reset目标芯片失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
                DelayMs(300);
                if (ResetCMD(reset_types.RESET_CNCT_RELEASE_SRST) != 0)
                {
                    LogInfo("Reset目标芯片失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
                LogInfo("Reset目标芯片成功！", InfoColor.Green);
            }
            return 0;
        }
        /// <summary>
        /// Variant of EncryptProcess that writes each level's value three times in a row as 12
        /// bytes, e.g. 0xAABBCCDD becomes DD CC BB AA repeated three times. It requires all three
        /// configurations up front, even when level 3 is not requested, and its early configuration
        /// failures return 1 without the error display.
        /// </summary>
        public byte EncryptProcessC044(string mcuType)
        {
            if (EncryLv == 0)
            {
                return 0;
            }
            if (SelectedMCU.securityConfig.MCUName != SelectedMCU.MCUName)
            {
                Console.WriteLine("Wrong Config!");
                return 1;
            }
            if (SelectedMCU.securityConfig.SecLv1Cfg == null)
            {
                Console.WriteLine("Wrong MCUType Or Config!");
                return 1;
            }
            if (SelectedMCU.securityConfig.SecLv2Cfg == null)
            {
                Console.WriteLine("Wrong MCUType Or Config!");
                return 1;
            }
            if (SelectedMCU.securityConfig.SecLv3Cfg == null)
            {
                Console.WriteLine("Wrong MCUType Or Config!");
                return 1;
            }
            if ((EncryLv & 1) == 1)
            {
                // Three copies of the level value are packed into one 12-byte write.
                uint[] lv1Words = new uint[3];
                byte[] lv1Bytes = new byte[12];
                lv1Words[0] = SelectedMCU.securityConfig.SecLv1Cfg[1];
                lv1Words[1] = SelectedMCU.securityConfig.SecLv1Cfg[1];
                lv1Words[2] = SelectedMCU.securityConfig.SecLv1Cfg[1];
                // Buffer.BlockCopy copies the uint array's raw bytes in machine order,
                // little-endian on Windows.
                Buffer.BlockCopy(lv1Words, 0, lv1Bytes, 0, 12);
                if (Write(SelectedMCU.securityConfig.SecLv1Cfg[0], lv1Bytes) != 0)
                {
                    LogInfo("Lv1加密失败!", InfoColor.Red);
                    RunErrorDisplay();
                    return (byte)FrameStatus.EncrySetErr;
                }
                if (Write(SelectedMCU.securityConfig.ProtctCodeAddr, ProtectCodeArr) != 0)
                {
                    LogInfo("Lv1加密失败!", InfoColor.Red);
                    RunErrorDisplay();
                    return (byte)FrameStatus.EncrySetErr;
                }
            }
            if ((EncryLv & 2) == 2)
            {
                uint[] lv2Words = new uint[3];
                byte[] lv2Bytes = new byte[12];
                lv2Words[0] = SelectedMCU.securityConfig.SecLv2Cfg[1];
                lv2Words[1] = SelectedMCU.securityConfig.SecLv2Cfg[1];
                lv2Words[2] = SelectedMCU.securityConfig.SecLv2Cfg[1];
                Buffer.BlockCopy(lv2Words, 0, lv2Bytes, 0, 12);
                if (Write(SelectedMCU.securityConfig.SecLv2Cfg[0], lv2Bytes) != 0)
                {
                    LogInfo("Lv2加密失败!");
                    RunErrorDisplay();
                    return (byte)FrameStatus.EncrySetErr;
                }
            }
            if ((EncryLv & 4) == 4)
            {
                if (SelectedMCU.securityConfig.SecLv3Cfg == null)
                {
                    Console.WriteLine("Wrong MCUType Or Config!");
                    return 1;
                }
                uint[] lv3Words = new uint[3];
                byte[] lv3Bytes = new byte[12];
                lv3Words[0] = SelectedMCU.securityConfig.SecLv3Cfg[1];
                lv3Words[1] = SelectedMCU.securityConfig.SecLv3Cfg[1];
                lv3Words[2] = SelectedMCU.securityConfig.SecLv3Cfg[1];
                Buffer.BlockCopy(lv3Words, 0, lv3Bytes, 0, 12);
                if (Write(SelectedMCU.securityConfig.SecLv3Cfg[0], lv3Bytes) != 0)
                {
                    LogInfo("Lv3加密失败!");
                    RunErrorDisplay();
                    return (byte)FrameStatus.EncrySetErr;
                }
            }
            if (ResetEnIsChecked)
            {
                if (ResetCMD(reset_types.RESET_CNCT_UNDER_SRST) != 0)
                {
                    LogInfo("Reset目标芯片失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
                DelayMs(300);
                if (ResetCMD(reset_types.RESET_CNCT_RELEASE_SRST) != 0)
                {
                    LogInfo("Reset目标芯片失败！", InfoColor.Red);
                    RunErrorDisplay();
                    return 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// The next few methods each return 0 without touching the target.
        /// </summary>
        public byte Jump(byte[] Addr)
        {
            return 0;
        }
        public byte WriteRamCode(uint Crystal)
        {
            return 0;
        }
        public byte EncryptProcessL022()
        {
            return 0;
        }
        public byte UploadReadProcess()
        {
            return 0;
        }
        public byte ReadOutProtectionL006()
        {
            return 0;
        }
        /// <summary>
        /// Reads the level word at the address that Encrypt022027Addrs[0] also names. It requires
        /// every bit of 0x5A50 to be set, otherwise it returns 9, and takes the level from the low
        /// nibble, e.g. 0x5A52 gives 2. A failed read returns 4.
        /// </summary>
        public byte ReadOutProtectionL022(ref uint SecLV)
        {
            uint regValue = 0;
            if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, 0x4000231C) != 0) return 4;
            if ((regValue & 0x5A50) != 0x5A50) return 9;
            SecLV = regValue & 0x0F;
            return 0;
        }
        /// <summary>
        /// Reads the protection status word for the given type and decodes it by type. For "027", a
        /// low byte of 0xFF means level 0 and anything else level 1. The listed group takes the low
        /// two bits. The remaining types must show the 0x5A50 pattern (otherwise 9) and take the
        /// low nibble. A failed read returns 4.
        /// </summary>
        public byte ReadOutProtectionSH(string mcuType, ref uint SecLV)
        {
            uint regValue = 0;
            uint statAddr = 0;
            if (mcuType == "050") statAddr = ProtectStatAddr050;
            else if (mcuType == "018") statAddr = ProtectStatAddr018;
            else if (mcuType == "048") statAddr = ProtectStatAddr048;
            else if (mcuType == "045") statAddr = ProtectStatAddr045;
            else if (mcuType == "027") statAddr = ProtectStatAddr027;
            else if (mcuType == "022") statAddr = ProtectStatAddr022;
            else if (mcuType == "034") statAddr = ProtectStatAddr034;
            if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, statAddr) != 0) return 4;
            if (mcuType == "027")
            {
                // E.g. 0x000000FF gives level 0, and 0x000000FE gives 1.
                SecLV = (0xFF == (regValue & 0xFF)) ? 0u : 1u;
            }
            else if (mcuType == "045" || mcuType == "048" || mcuType == "050" || mcuType == "034" || mcuType == "018")
            {
                // E.g. a status word of 0x6 gives level 2.
                SecLV = regValue & 3;
            }
            else
            {
                if ((regValue & 0x5A50) != 0x5A50) return 9;
                SecLV = regValue & 0x0F;
            }
            return 0;
        }
        /// <summary>
        /// Same decode as ReadOutProtectionL022, read at ProtectStatAddr034.
        /// </summary>
        public byte ReadOutProtectionL034(ref uint SecLV)
        {
            uint regValue = 0;
            if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref regValue, ProtectStatAddr034) != 0) return 4;
            if ((regValue & 0x5A50) != 0x5A50) return 9;
            SecLV = regValue & 0x0F;
            return 0;
        }
        public byte WriteUpperRameCode()
        {
            return 0;
        }
        public byte RamJump(uint address)
        {
            return 0;
        }
        /// <summary>
        /// Fills [StartAddr, StartAddr+Length) with val through the debug port, reads it back and
        /// compares byte by byte. A mismatch or a failed transfer returns -4.
        /// </summary>
        private int CheckMem(uint StartAddr, uint Length, byte val)
        {
            byte[] pattern = new byte[(int)Length];
            byte[] readBack = new byte[(int)Length];
            for (int idx = 0; idx < pattern.Length; idx++)
            {
                pattern[idx] = val;
            }
            if (mAdiV5.WriteTargetMemoeyInc(mV5Dap.ap[0], StartAddr, pattern, Length) != 0) return -4;
            if (mAdiV5.ReadTargetMemoeyInc(mV5Dap.ap[0], StartAddr, readBack, Length) != 0) return -4;
            for (int idx = 0; idx < pattern.Length; idx++)
            {
                if (pattern[idx] != readBack[idx]) return -4;
            }
            return 0;
        }
        /// <summary>
        /// Runs CheckMem over the whole RAM once per pattern and returns RamCheckFail (0x39) at the
        /// first failure. Each pass overwrites RAM, so this must run before DownloadRamCodeData
        /// puts the RamCode at RamStart.
        /// </summary>
        public byte RamCheck()
        {
            // Five passes: all zeros, all ones, two alternating bit patterns, and one single-bit
            // value.
            byte[] patterns = { 0x00, 0xFF, 0x55, 0xAA, 0x10 };
            foreach (byte pattern in patterns)
            {
                if (CheckMem(SelectedMCU.RamStart, SelectedMCU.RamSize, pattern) != 0)
                {
                    RunErrorDisplay();
                    return (byte)FrameStatus.RamCheckFail;
                }
            }
            return 0;
        }
        /// <summary>
        /// These three methods return 0 without touching the target.
        /// </summary>
        public byte UploadReadOutProtectionL008()
        {
            return 0;
        }
        public byte ReadOutProtectionL008()
        {
            return 0;
        }
        public byte MCUResetM002()
        {
            return 0;
        }
        /// <summary>
        /// Marks the run as failed and unlocks the controls. The failure flag makes timer_prog_Tick
        /// stop advancing the bar and colour it OrangeRed. Dispatcher.Invoke waits until the
        /// controls have been updated.
        /// </summary>
        public void RunErrorDisplay()
        {
            // Written through MainForm1, the static handle the constructor sets to this window.
            MainForm1.ProgressBarFail = 1;
            this.Dispatcher.Invoke(new Action(() =>
            {
                ConnectedDisplay(false);
            }));
        }
        /// <summary>
        /// Unlocks the controls like RunErrorDisplay but leaves the failure flag alone, so the bar
        /// keeps its normal colour.
        /// </summary>
        public void RunFinishDisplay()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ConnectedDisplay(false);
            }));
        }
        /// <summary>
        /// Returns 0 without reading anything.
        /// </summary>
        public byte ReadData(byte[] Offset, byte Cnt)
        {
            return 0;
        }
        #endregion

        #region "RamCode通信协议"
        /// <summary>
        /// Posts one command to the RamCode. It halts the core, copies a Write payload into the
        /// target buffer, writes address, length, a zeroed result, a valid flag of 1 and the
        /// command id into the parameter block, then releases the core. Every failure returns 3.
        /// The valid flag set here is what ProtocolWaitAckTo later waits to see cleared.
        /// </summary>
        private int ProtocolSendCmd(ClassFlashParam FlashParam)
        {
            // Command ids of 14 and above are rejected before the core is touched.
            if ((int)FlashParam.enCmdId >= 14) return 3;
            if (mAdiV5.cortex_m_halt(mV5Dap.ap[0]) != 0) return 3;
            if (en_cmd_id.Write == FlashParam.enCmdId || en_cmd_id.WriteDisorder == FlashParam.enCmdId)
            {
                // Only Write and WriteDisorder carry data. They copy exactly u32Len bytes from
                // pu32Data, so the caller's unmanaged block must hold at least that many.
                byte[] writeBuf = new byte[(int)FlashParam.u32Len];
                Marshal.Copy(FlashParam.pu32Data, writeBuf, 0, (int)FlashParam.u32Len);
                if (mAdiV5.WriteTargetMemoeyInc(mV5Dap.ap[0], classPublicRamParam.u32BufStart, writeBuf, FlashParam.u32Len) != 0) return 3;
            }
            // Addresses and values are paired by index and written as one sequence.
            uint[] paramAddrs = new uint[5];
            uint[] paramValues = new uint[5];
            paramAddrs[0] = classPublicRamParam.u32Addr;
            paramAddrs[1] = classPublicRamParam.u32Len;
            paramAddrs[2] = classPublicRamParam.u32RetResult;
            paramAddrs[3] = classPublicRamParam.u32ValidFlag;
            paramAddrs[4] = classPublicRamParam.u32CmdId;
            paramValues[0] = FlashParam.u32Addr;
            paramValues[1] = FlashParam.u32Len;
            paramValues[2] = 0;
            // The valid flag goes up only here; ProtocolWaitAckTo treats it falling back to 0 as
            // completion.
            paramValues[3] = 1;
            paramValues[4] = (uint)FlashParam.enCmdId;
            if (mAdiV5.WriteTargetMemoeyDataSeq(mV5Dap.ap[0], paramAddrs, paramValues) != 0) return 3;
            // The core runs again only after the whole block is in place.
            if (mAdiV5.cortex_m_release(mV5Dap.ap[0]) != 0) return 3;
            return 0;
        }
        /// <summary>
        /// Send-and-wait in one call. The window is five times the argument, e.g. 1000 gives 5000
        /// ms. A send failure returns its code without waiting.
        /// </summary>
        private int ProtocolCmd(ClassFlashParam pstcFlashParam, uint u32TimeOutMs)
        {
            int result = ProtocolSendCmd(pstcFlashParam);
            if (result != 0) return result;
            SwdFlashTime = DateTime.Now;
            // The window starts after the send, so the time spent writing the block is not
            // counted.
            WaitTimeOutMS = 5 * u32TimeOutMs;
            return ProtocolWaitAckTo(ref pstcFlashParam);
        }
        /// <summary>
        /// Sends and arms the timeout window but does not wait. The caller must call
        /// ProtocolWaitAckTo next, with no ResetCMD in between, because ResetCMD replaces the
        /// window.
        /// </summary>
        private int ProtocolSendCmdTo(ClassFlashParam pstcFlashParam, uint u32TimeOutMs)
        {
            int result = ProtocolSendCmd(pstcFlashParam);
            if (result != 0) return result;
            SwdFlashTime = DateTime.Now;
            WaitTimeOutMS = 5 * u32TimeOutMs;
            return 0;
        }
        /// <summary>
        /// Polls the valid flag until the RamCode clears it or the window runs out, then checks the
        /// op-result word. Pass returns 0, EXE_UNSUPPORTED 17, any other value 2, a timeout 5, and
        /// a failed read 4. On success it fetches result words for commands that return data.
        /// </summary>
        private int ProtocolWaitAckTo(ref ClassFlashParam pstcFlashParam)
        {
            uint readAddr = 0;
            uint flag = 0;
            uint wordCount = 0;
            // Each loop pass is one debug-port read, so the number of polls depends on link speed
            // rather than a fixed interval.
            while (!GetTimeOutFlag(SwdFlashTime, WaitTimeOutMS))
            {
                if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref flag, classPublicRamParam.u32ValidFlag) != 0) return 4;
                // A cleared flag ends the loop after a single result read.
                if (flag == 0)
                {
                    if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref flag, classPublicRamParam.u32OpResult) != 0) return 4;
                    if (EXE_UNSUPPORTED == flag) return 17;
                    if (EXE_PASS != flag) return 2;
                    break;
                }
            }
            // After a timeout, flag still holds the last valid-flag reading rather than EXE_PASS,
            // so this returns 5.
            if (EXE_PASS != flag) return 5;     //超时未收到应答
            // A Read returns u32Len / 4 words from the data buffer, e.g. 64 bytes give 16 words.
            if (en_cmd_id.Read == pstcFlashParam.enCmdId)
            {
                wordCount = pstcFlashParam.u32Len >> 2;
                readAddr = classPublicRamParam.u32BufStart;
            }
            else if (en_cmd_id.CheckSum == pstcFlashParam.enCmdId || en_cmd_id.EncryCheck == pstcFlashParam.enCmdId || en_cmd_id.BlankCheck == pstcFlashParam.enCmdId)
            {
                // Checksum-style commands return one word from the RetResult slot.
                wordCount = 1;
                readAddr = classPublicRamParam.u32RetResult;
            }
            if (wordCount != 0)
            {
                // One int more than the words read. BlankCheck fills that extra slot, and pu32Data
                // must have room for (wordCount + 1) × 4 bytes, e.g. 8 bytes for one word.
                int[] readData = new int[(int)wordCount + 1];
                uint word = 0;
                for (uint idx = 0; idx < wordCount; idx++)
                {
                    if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref word, readAddr) != 0) return 4;
                    readData[(int)idx] = (int)word;
                    readAddr += 4;
                }
                pstcFlashParam.I32DataArr = new int[readData.Length];
                // The second BlankCheck word comes from the parameter block's address slot.
                if (en_cmd_id.BlankCheck == pstcFlashParam.enCmdId)
                {
                    if (mAdiV5.ReadTargetMemoryData(mV5Dap.ap[0], ref word, classPublicRamParam.u32Addr) != 0) return 4;
                    readData[1] = (int)word;
                }
                readData.CopyTo(pstcFlashParam.I32DataArr, 0);
                // The results land both in I32DataArr and in the caller's unmanaged buffer.
                Marshal.Copy(readData, 0, pstcFlashParam.pu32Data, readData.Length);
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Runs on each timerprog tick. While the value is between 25 and 64 and no failure is
        /// flagged, it adds one point, so the bar moves during programming even though Write_By_Seg
        /// reports only per segment. It then repaints the bar and turns it OrangeRed on failure.
        /// </summary>
        private void timer_prog_Tick(object sender, EventArgs e)
        {
            // The bar stops creeping at 65; the steps set later values themselves.
            if(ProgressBarvalue >= 25 && ProgressBarvalue <65 && ProgressBarFail != 1)  //[20-70]为读写段程度
            {
                ProgressBarvalue += 1;
            }            
            ProgressBarRunAPI.Value = ProgressBarvalue;
            ProgressBarRunTxt.Text = ProgressBarvalue.ToString() + "%";
            // The colour stays OrangeRed until AutoProg restores DefaultFg on the next run.
            if (1 == ProgressBarFail)
            {
                ProgressBarRunAPI.Foreground = Brushes.OrangeRed;
            }
        }
        #region "Hex编辑器"
        /// <summary>
        /// Applies the saved HexEdit settings at start-up. UpdateSetting has no case for
        /// ScrollVisibility, so that call leaves everything unchanged.
        /// </summary>
        private void UpdateAllSettings()
        {
            UpdateSetting(SettingEnum.HeaderVisibility);
            UpdateSetting(SettingEnum.ReadOnly);
            UpdateSetting(SettingEnum.ScrollVisibility);
        }

        /// <summary>
        /// Copies one saved setting onto the HexEdit control.
        /// </summary>
        private void UpdateSetting(SettingEnum setting)
        {
            switch (setting)
            {
                case SettingEnum.HeaderVisibility:
                    if (!Properties.Settings.Default.HeaderVisibility)
                        HexEdit.HeaderVisibility = Visibility.Collapsed;
                    else
                        HexEdit.HeaderVisibility = Visibility.Visible;

                    // Stores the visibility back as a bool, so the setting matches what the
                    // control shows.
                    Properties.Settings.Default.HeaderVisibility = HexEdit.HeaderVisibility == Visibility.Visible;
                    break;

                // Switching read-only mode clears pending edits and refreshes the view.
                case SettingEnum.ReadOnly:
                    HexEdit.ReadOnlyMode = Properties.Settings.Default.ReadOnly;
                    HexEdit.ClearAllChange();
                    HexEdit.RefreshView(false, true);
                    break;
            }
        }

        private enum SettingEnum
        {
            HeaderVisibility,
            ReadOnly,
            ScrollVisibility
        }

        //定义枚举中颜色，详见InfoColor
        public enum InfoColor
        {
            /// <summary>
            /// Colours LogInfo understands.
            /// </summary>
            Green, Red,
        }

        //状态栏显示信息，有颜色
        public void LogInfo(string Info, InfoColor Color)
        {
            // The message is added through BeginInvoke, so callers don't wait for the UI. Each
            // message becomes its own paragraph prefixed with the current time.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Only Red has its own branch. Every other value, Green included, takes the
                // default and is shown in black.
                switch (Color)
                {
                    case InfoColor.Red:
                        {
                            Run r1 = new Run
                            {
                                Text = "<--" + DateTime.Now.ToString() + "-->" + Info,
                                Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red)
                            };
                            Paragraph p = new Paragraph();
                            p.Inlines.Add(r1);
                            richTextBox_Info.Document.Blocks.Add(p);
                            //handle text updated.
                            richTextBox_Info.UpdateLayout();
                            //echos lastrow to end.
                            richTextBox_Info.ScrollToEnd();
                            break;
                        }
                    default:
                        {
                            Run r1 = new Run
                            {
                                Text = "<--" + DateTime.Now.ToString() + "-->" + Info,
                                Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black)
                            };
                            Paragraph p = new Paragraph();
                            p.Inlines.Add(r1);
                            richTextBox_Info.Document.Blocks.Add(p);
                            //handle text updated.
                            richTextBox_Info.UpdateLayout();
                            //echos lastrow to end.
                            richTextBox_Info.ScrollToEnd();
                            break;
                        }
                }
            }));
        }
        /// <summary>
        /// Black, time-stamped log line, added without waiting, like the coloured overload.
        /// </summary>
        public void LogInfo(string Info)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                //屏显提示
                Run r1 = new Run
                {
                    Text = "<--" + DateTime.Now.ToString() + "-->" + Info,
                    Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black)
                };
                Paragraph p = new Paragraph();
                p.Inlines.Add(r1);
                richTextBox_Info.Document.Blocks.Add(p);
                //handle text updated.
                richTextBox_Info.UpdateLayout();
                //echos lastrow to end.
                richTextBox_Info.ScrollToEnd();
            }));
        }

        #endregion
        #region "菜单栏功能"
        private void HexEdit_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Opens any file in the hex viewer only.
        /// </summary>
        private void Menu_1_1_Click(object sender, RoutedEventArgs e)//*******************************
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // HasValue is true after Cancel as well (the value is false then). With no file
            // chosen, the File.Exists check is what stops the load.
            if (dlg.ShowDialog().HasValue)
            {
                if (File.Exists(dlg.FileName))
                {
                    Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
                    HexEdit.FileName = dlg.FileName;
                    Application.Current.MainWindow.Cursor = null;
                }
            }
        }
        /// <summary>
        /// Saves the hex viewer's pending edits.
        /// </summary>
        private void Menu_1_2_Click(object sender, RoutedEventArgs e)//*******************************
        {
            HexEdit.SubmitChanges();
        }
        /// <summary>
        /// Closes the file shown in the hex viewer.
        /// </summary>
        private void Menu_1_3_Click(object sender, RoutedEventArgs e)//*******************************
        {
            HexEdit.CloseProvider();
        }

        /// <summary>
        /// Indexes MCUList with the drop-down index; this works because MCUInit filled both in the
        /// same order.
        /// </summary>
        private void Menu_2_1_Click(object sender, RoutedEventArgs e)//*******************************
        {
            MessageBox.Show(ComboBox_TargetMCU.SelectedIndex == -1 ? "未选择芯片类型!" : MCUList[ComboBox_TargetMCU.SelectedIndex].IspConnection);
        }
        private void Menu_2_2_Click(object sender, RoutedEventArgs e)//*******************************
        {
        }
        /// <summary>
        /// The library version comes from the LibUsbDotNet assembly name.
        /// </summary>
        private void Menu_2_3_Click(object sender, RoutedEventArgs e)//*******************************
        {
            MessageBox.Show("BririFen " + Version + "\r\nLibUsbDotNet " + LibUsbDotNetVersion, "关于");
        }
        #region "事件处理"
        /// <summary>
        /// Connect and disconnect toggle. When the button reads Connect, it sets the SWD clock from
        /// the clock box, opens the selected probe, and looks in its first configuration for an
        /// interface with a bulk OUT/IN endpoint pair. It then claims that interface, stores the
        /// endpoints in classCmsisDap, creates the DAP objects and enables the program button. If
        /// no interface qualifies, the device is closed and a failure is logged.
        /// </summary>
        private void Button_Click_ConnectDecive(object sender, RoutedEventArgs e)
        {
            int Index = cboDevices.SelectedIndex;
            if (Index == -1) return;
            richTextBox_Info.Document.Blocks.Clear();
            // The label is checked in both the English and the Chinese wording.
            if ((Button_Connect.Content.ToString() == "Connect") || (Button_Connect.Content.ToString() == "连接"))
            {
                // Any clock text other than 1M, 5M or 10M falls back to 1 MHz.
                if(Combobox_Clock.Text == "1M")
                {
                    classCmsisDap.speed_hz = 1000000;
                }
                else if (Combobox_Clock.Text == "5M")
                {
                    classCmsisDap.speed_hz = 5000000;
                }
                else if (Combobox_Clock.Text == "10M")
                {
                    classCmsisDap.speed_hz = 10000000;
                }
                else
                {
                    classCmsisDap.speed_hz = 1000000;
                }
                /********* get device & Config Info*********/
                IUsbDevice xdev = mDevList[Index];
                // Only the first configuration's interfaces are searched.
                LibUsbDotNet.Info.UsbConfigInfo configInfo = xdev.Configs[0];
                int max_config = xdev.Configs.Count;
                //Open configuration target device 打开设备
                if (!xdev.TryOpen()) return;
                /************ 枚取设备配置上下文 ********************/
                foreach (LibUsbDotNet.Info.UsbInterfaceInfo ui in configInfo.Interfaces)
                {
                    bool cmsis_dap_interface = false;
                    // Interfaces without a name string are skipped entirely.
                    if (ui.Interface != string.Empty && ui.Interface != null)
                    {
                        // A name containing "CMSIS-DAP" makes the interface a match by itself,
                        // once the endpoint check passes.
                        if (ui.Interface.Contains("CMSIS-DAP"))
                        {
                            cmsis_dap_interface = true;
                        }

                        // We need a V1 or V2 interface (两个批量端点: OUT + IN)
                        if (ui.Endpoints.Count >= 2 && (ui.Endpoints[0].Attributes & 3) == 2 && (ui.Endpoints[0].EndpointAddress & TRANFER_ENDPOINT) == 0
                            && (ui.Endpoints[1].Attributes & 3) == 2 && ((ui.Endpoints[1].EndpointAddress & TRANFER_ENDPOINT) == TRANFER_ENDPOINT)
                            )
                            {
                                /*************** cmsis待装配 ****************/
                                bool match = cmsis_dap_interface || cmsis_dap_usb_interface != -1 || configInfo.Interfaces.Count == 1;
                                // Attributes & 3 == 2 is the USB bulk transfer type, and bit 7 of
                                // the address marks IN. An interface passes when it is
                                // vendor-specific class 0/0 or matches by name, by
                                // cmsis_dap_usb_interface, or by being the only interface; only a
                                // match goes on to be claimed.
                                if ((ui.Class == ClassCode.VendorSpec && ui.SubClass == 0
                                    && ui.Protocol == 0) || match)
                                {
                                        /**************  枚举端点的各种数据 *********************/
                                        if (match)
                                        {
                                            // Endpoint 0 is the OUT endpoint and endpoint 1 the IN
                                            // endpoint, as the check above required.
                                            int interfaceNum = ui.Number;
                                            int ep_packetsize = ui.Endpoints[0].MaxPacketSize;
                                            int ep_out_addr = ui.Endpoints[0].EndpointAddress;
                                            int ep_in_addr = ui.Endpoints[1].EndpointAddress;
                                            int currentConfigValue = xdev.Configuration;
                                            // The configuration is changed only when the active
                                            // configuration value differs from the number of
                                            // configurations.
                                            if (max_config != currentConfigValue)
                                            {
                                                xdev.SetConfiguration(max_config);
                                            }
                                        /****************** *****************************/
                                        //Claim the interface
                                        xdev.ClaimInterface(interfaceNum);
                                        // packet_size is one more than the endpoint's maximum
                                        // packet size.
                                        classCmsisDap.packet_size = (ushort)(ep_packetsize + 1); //pakSize
                                        classCmsisDap.bdata.usb_ctx = context;      //<-这个就是usb_ctx 变量
                                        // The probe layer works on the native handle and endpoint
                                        // addresses stored here.
                                        classCmsisDap.bdata.dev_handle = xdev.DeviceHandle;
                                        classCmsisDap.bdata.ep_out = (uint)ep_out_addr;
                                        classCmsisDap.bdata.ep_in = (uint)ep_in_addr;
                                        classCmsisDap.bdata.inter = interfaceNum;
                                        /*********************************************************/
                                        //更新Button信息
                                        if (Button_Connect.Content.ToString() == "Connect")
                                        {
                                          Button_Connect.Content = "Disconnect";
                                        }
                                        if (Button_Connect.Content.ToString() == "连接")
                                        {
                                          Button_Connect.Content = "断开连接";
                                        }
                                        /*************************开始配置CMSIS-DAP*****************************/


                                        mCore = new Core();
                                        // A fresh core, backend and DAP are created on every
                                        // connect; ResetCMD and the AutoProg setup use the DAP
                                        // object.
                                        Backend = new CMSISDapBackend(xdev);
                                        DAP = new CMSISDap(xdev, classCmsisDap ,Backend);
                                        /*******************************/
                                        if(DAP.Cmsis_dap_init() != 0)
                                        {
                                            LogInfo("与设备失去连接！请重新启动！", InfoColor.Red);
                                            return;
                                        }
                                        /**********************************/
                                        Button_AutoProg.IsEnabled = true;            //程序加载完毕，激活一键编程按钮
                                        LogInfo("设备打开成功！");
                                        return;
                                    }
                                }
                        }
                    }
                }
                // Reached when no interface qualified; the device opened above is closed again.
                xdev.Close();
                LogInfo("设备打开失败！请检查设备，并升级固件到最新！");
            }
            //*************断开设备连接********************************************
            else
            {
                Button_Click_DisConnectDevice(sender, e);
            }
        }
        /// <summary>
        /// Shuts the probe down through DAP and restores the Connect label and the disabled program
        /// button. DAP must exist, i.e. a connect must have succeeded. Window_Closed also calls
        /// this with a null event argument.
        /// </summary>
        private void Button_Click_DisConnectDevice(object sender, RoutedEventArgs e)
        {
            int Index = cboDevices.SelectedIndex;
            IUsbDevice device = mDevList[Index];
            // A nonzero result leaves the labels as they are and logs an error instead.
            if(DAP.cmsis_dap_quit(device)==0)
            {
                //更新Button信息
                if (Button_Connect.Content.ToString() == "Disconnect")
                {
                    Button_Connect.Content = "Connect";
                }
                if (Button_Connect.Content.ToString() == "断开连接")
                {
                    Button_Connect.Content = "连接";
                }
                Button_AutoProg.IsEnabled = false;
                LogInfo("设备关闭！");
            }
            else
            {
                LogInfo("与CMSIS DAP连接异常！请重新启动！", InfoColor.Red);
            }
        }
        /// <summary>
        /// Prepares and starts a programming run. It resolves the chosen descriptor, rebuilds the
        /// debug-port objects, lays out the RamCode parameter block, loads the RamCode and the user
        /// file, validates the security and auto-number inputs, copies all options into the static
        /// flags, locks the controls, starts the progress timer and raises OnConnect. Every
        /// validation failure logs, shows the error state and returns before OnConnect.
        /// </summary>
        private void Button_Click_AutoProg(object sender, RoutedEventArgs e)//检查文件路径
        {
            #region "选择芯片"
                if (ComboBox_TargetMCU.SelectedIndex == -1)
                {
                    MessageBox.Show("未选择芯片类型!");
                    return;
                }
                // One drop-down entry has no descriptor of its own and is served by another
                // entry's descriptor, looked up under that other name.
                if (ComboBox_TargetMCU.Text != "HC32D390/HC32D391") 
                {
                    SelectedMCU = MCUList.Where((mcu) =>
                        mcu.MCUName == ComboBox_TargetMCU.Text).First();
                }
                else if(ComboBox_TargetMCU.Text == "HC32D390/HC32D391")
                {
                    SelectedMCU = MCUList.Where((mcu) =>
                        mcu.MCUName == "HC32F460xExx/HC32F45xxExx").First();
                }
                // No probe selected means nothing further is done, and no error is shown.
                if (cboDevices.SelectedIndex == -1) return;
                    // The array elements are assigned in place, which requires adiv5_ap to be a
                    // value type. Here dap still refers to the previous Adiv5_dap, or null on the
                    // first run; it is corrected for ap[0] once the new object exists.
                    adiv5_ap[] pAps = new adiv5_ap[SelectedMCU.APNum];
                    for (int i=0; i < SelectedMCU.APNum;i ++)
                    {
                        pAps[i].dap = mV5Dap;
                        pAps[i].ap_num = (byte)i;
                        pAps[i].memaccess_tck = 0xFF;
                        pAps[i].tar_autoincr_block = 0x400;
                        pAps[i].csw_default = ClassArmAdiv5.CSW_AHB_DEFAULT;
                    }
                    // A new debug-port object is built per run, so a chip with a different APNum
                    // gets a matching port array.
                    mV5Dap = new Adiv5_dap(pAps);

                    Adi_v5_swd swd = new Adi_v5_swd(mCortexDap, mCore, DAP);
                    // The access layer is rebuilt over the current DAP, so the connect button must
                    // have run first.
                    mAdiV5= new ClassArmAdiv5(swd);
                    mV5Dap.ap[0].dap = mV5Dap;

            #endregion
                   /**********************RamCode通信接口参数配置****************************/
            UInt32 u32BufAddr = SelectedMCU.RamStart + PROCO_BLOCK_ADDR_OFFSET;
            UInt32 u32BufSize = SelectedMCU.WritePacketSize;
            classPublicRamParam.u32Addr       = u32BufAddr;
            // Each field holds the target address of a word slot in the block, not a value.
            classPublicRamParam.u32Len        = u32BufAddr + 4;
            classPublicRamParam.u32RetResult  = u32BufAddr + 8;
            classPublicRamParam.u32ValidFlag  = u32BufAddr + 12;
            classPublicRamParam.u32CmdId      = u32BufAddr + 16;
            classPublicRamParam.u32OpResult   = u32BufAddr + 20;
            // The buffer starts 28 bytes into the block. Its size is the descriptor's
            // WritePacketSize, which is what Write uses to split data into packets.
            classPublicRamParam.u32BufStart   = u32BufAddr + 28;
            classPublicRamParam.u32BufSize    = u32BufSize;
                    /**************************************/
            #region "一键烧录"
            if ((Button_AutoProg.Content.ToString() == "启动烧写") || (Button_AutoProg.Content.ToString() == "AutoProg"))
                {
                    #region "Load Bin"
                    // The RamCode is an embedded resource named after the assembly plus
                    // RamCodeBinFile. If it is absent, GetManifestResourceStream returns null, the
                    // BinaryReader constructor throws, and the catch reports the missing file.
                    try
                    {
                        String DllAssemblyName = Assembly.GetExecutingAssembly().GetName().Name.ToString();
                        Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream
                            (DllAssemblyName + "." + SelectedMCU.RamCodeBinFile);
                        BinaryReader filetoread = new BinaryReader(stream);
                        BinData = new byte[stream.Length];
                        // A single Read call is used to fill BinData from the resource stream.
                        filetoread.Read(BinData, 0, (int)stream.Length);
                        filetoread.Close();
                        stream.Close();
                    }
                    catch
                    {
                        LogInfo("RamCode Bin文件缺失！", InfoColor.Red);
                        RunErrorDisplay();
                        return;
                    }
                    #endregion
                    #region "Load hex or bin"
                    // An empty path is rejected before the extension is examined.
                    if (TextBox_HexFile.Text == "")
                    {
                        LogInfo("请选择需要烧录的文件！", InfoColor.Red);
                        RunErrorDisplay();
                        return;
                    }
                    // The extension is compared in lower case, so .HEX and .hex are treated the
                    // same.
                    string filter = Path.GetExtension(TextBox_HexFile.Text).TrimStart('.').ToLowerInvariant();
                    if (filter == "hex")
                    {
                        if (0 != file_processer.IntelHexFormatDecode(TextBox_HexFile.Text, ref HexData, segsInfo))
                        {
                            LogInfo("Hex文件格式错误！", InfoColor.Red);
                            RunErrorDisplay();
                            return;
                        }
                    }
                    else if (filter == "bin")
                    {
                        // A bin file becomes one segment: it starts at the typed address, covers
                        // the whole file at HexData offset 0, and has the plain byte sum as its
                        // CheckSum entry.
                        segsInfo.flashAddr.Clear();
                        segsInfo.Offset.Clear();
                        segsInfo.Len.Clear();
                        segsInfo.CheckSum.Clear();
                        /* 加载Bin文件 */
                        BinProcess_obj.ReadBinFile(TextBox_HexFile.Text);
                        HexData = BinProcess_obj.BinData;
                        /* 写入起始地址 */
                        UInt32 BinStarAddr = 0x00000000;
                        // A bin file has no addresses of its own, so the start address must be
                        // typed in.
                        if(TextBox_BinStarAddr.Text =="")
                        {
                            LogInfo("未指定Bin文件地址！", InfoColor.Red);
                            RunErrorDisplay();
                            return;
                        }
                        else
                        {
                            try
                            {
                                // Parsed as hex through Int32, so up to 8 digits are accepted, and
                                // values of 0x80000000 and above wrap to negative and come back
                                // unchanged by the UInt32 cast, e.g. "80000000" gives 0x80000000.
                                BinStarAddr = (UInt32)Convert.ToInt32(TextBox_BinStarAddr.Text, 16);
                            }
                            catch 
                            {
                                LogInfo("错误: Bin文件地址非法，请重新填写", InfoColor.Red);
                                TextBox_BinStarAddr.SelectAll();
                                TextBox_BinStarAddr.Focus();
                                RunErrorDisplay();
                                return;
                            }
                        }
                        /* 加载数据相关 */
                        segsInfo.flashAddr.Add(BinStarAddr);
                        segsInfo.Len.Add((uint)HexData.Count());
                        segsInfo.Offset.Add(0);
                        segsInfo.CheckSum.Add (0);
                        // The sum goes into a uint and does not wrap until more than 16 million
                        // bytes of 0xFF.
                        for (UInt32 i = 0; i < HexData.Length; i++)
                            segsInfo.CheckSum[0] += Convert.ToUInt32(HexData[i]);
                    }
                    else
                    {
                        LogInfo("请选择Hex或Bin文件！", InfoColor.Red);
                        RunErrorDisplay();
                        return;
                    }
                    /* 核查文件大小 */
                    int segs_num = segsInfo.flashAddr.Count;
                    // Only the last segment's end is compared with PageSize × PageCount, e.g. 512
                    // × 64 = 0x8000 rejects a segment ending at 0x8001. One chip name is exempt
                    // from this check.
                    if ((segsInfo.flashAddr[segs_num - 1] + segsInfo.Len[segs_num - 1]) >(Convert.ToInt32(SelectedMCU.PageSize)* Convert.ToInt32(SelectedMCU.PageCount))
                        &&(SelectedMCU.MCUName!="HC32K11x"))
                    {
                        LogInfo("文件错误！长度超出所选芯片Flash大小。", InfoColor.Red);
                        RunErrorDisplay();
                        return;
                    }
                    #endregion
                    #region "安全性设定"
                    /* 安全性设定 */
                    if ((SelectedMCU.MCUName == "HC32F460xExx/HC32F45xxExx") || (SelectedMCU.MCUName == "HC32D390/HC32D391")
                        || (SelectedMCU.MCUName == "HC32F120") || (SelectedMCU.MCUName == "HC32M120") || (SelectedMCU.MCUName == "HC32A4A0xI/HC32F4A0xI/HC32F4A2xI")|| (SelectedMCU.MCUName == "HC32F4A0xG")
                        || (SelectedMCU.MCUName == "HC32F4A8xGxx") || (SelectedMCU.MCUName == "HC32F4A8xIxx/HC32A4A8xIxx") || (SelectedMCU.MCUName == "HC32M441xAxx/HC32A441xAxx")
                        || (SelectedMCU.MCUName == "HC32M441xCxx/HC32A441xCxx") || (SelectedMCU.MCUName == "HC32F448xAxx/HC32A448xAxx") || (SelectedMCU.MCUName == "HC32F448xCxx/HC32A448xCxx")
                       || (SelectedMCU.MCUName == "HC32F472xCxx/HC32A472xCxx") || (SelectedMCU.MCUName == "HC32F472xExx/HC32A472xExx") || (SelectedMCU.MCUName == "HC32K11x")
                       || (SelectedMCU.MCUName == "HC32F115x8"))
                    {
                        // For the chips listed above, a checked level 1 requires a protect code
                        // that encodes to exactly 12 ASCII bytes.
                        if (CheckBox_Lv1.IsChecked == true)
                        {
                            if (String.IsNullOrEmpty(TextBox_ProtectCode.Text))
                            {
                                LogInfo("密码不能为空，请填写", InfoColor.Red);
                                TextBox_ProtectCode.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            // Encoding.ASCII turns each non-ASCII character into one '?' byte, so
                            // the length check counts characters.
                            ProtectCodeArr = Encoding.ASCII.GetBytes(TextBox_ProtectCode.Text);
                            if (ProtectCodeArr.Length != 12)
                            {
                                LogInfo("密码必须为96位（12个字符），请重新填写", InfoColor.Red);
                                TextBox_ProtectCode.Focus();
                                RunErrorDisplay();
                                return;
                            }
                        }
                        // Disorder needs programming selected and chip erase chosen; page erase
                        // mode is rejected.
                        if (CheckBox_Disorder.IsChecked == true)
                        {
                            if (CheckBox_Program.IsChecked == false)
                            {
                                LogInfo("加密功能需要与编程功能一起使用", InfoColor.Red);
                                CheckBox_Program.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            if(RadioButton_PageErase.IsChecked == true)
                            {
                                LogInfo("选中片擦除才能使用加密功能", InfoColor.Red);
                                RunErrorDisplay();
                                return;
                            }
                        }
                    }
                    #endregion
                    #region "自动编号"
                    // The first run with auto numbering (empty current-number label) parses and
                    // validates the text boxes. Later runs reload the values from the label and
                    // text boxes without checks.
                    if (CheckBox_AutoNumber.IsChecked == true)
                    {
                        // After a successful verify the label holds the next number, so it is
                        // empty only before the first run or after Button_Restore_Click.
                        if (Label_CurrentNumbers.Text == "")
                        {
                            // At most 5 hex digits, i.e. addresses up to 0xFFFFF.
                            if ((TextBox_NumberAddress.Text == "") || (TextBox_NumberAddress.Text.Length > 5))
                            {
                                LogInfo("错误: 参数不能为空，请填写! 或参数长度超过5", InfoColor.Red);
                                TextBox_NumberAddress.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            if ((TextBox_StartNumber.Text == "") || (TextBox_StartNumber.Text.Length > 10))
                            {
                                LogInfo("错误: 参数不能为空，请填写! 或参数长度超过10", InfoColor.Red);
                                TextBox_StartNumber.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            if ((TextBox_Interval.Text == "") || (TextBox_Interval.Text.Length > 3))
                            {
                                LogInfo("错误: 参数不能为空，请填写! 或参数长度超过3", InfoColor.Red);
                                TextBox_Interval.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            try
                            {
                                // The address is hexadecimal, while the start number and interval
                                // below are decimal.
                                NumberAdderss = Convert.ToUInt32(TextBox_NumberAddress.Text, 16);
                            }
                            catch
                            {
                                LogInfo("错误: 参数格式错误，请重新填写", InfoColor.Red);
                                TextBox_NumberAddress.SelectAll();
                                TextBox_NumberAddress.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            try
                            {
                                StartNumber = Convert.ToUInt32(TextBox_StartNumber.Text, 10);
                            }
                            catch
                            {
                                LogInfo("错误: 起始编号参数不能大于0xFFFFFFFF，请重新填写", InfoColor.Red);
                                TextBox_StartNumber.SelectAll();
                                TextBox_StartNumber.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            if (StartNumber > UInt32.MaxValue)
                            {
                                LogInfo("错误: 起始编号参数不能大于0xFFFFFFFF，请重新填写", InfoColor.Red);
                                TextBox_StartNumber.SelectAll();
                                TextBox_StartNumber.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            try
                            {
                                NumberInterval = Convert.ToUInt32(TextBox_Interval.Text, 10);
                            }
                            catch
                            {
                                LogInfo("错误: 参数格式错误，请重新填写", InfoColor.Red);
                                TextBox_Interval.SelectAll();
                                TextBox_Interval.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            if ((StartNumber + ((UInt64)NumberLength * NumberInterval)) > UInt32.MaxValue)
                            {
                                LogInfo("错误: 编号(起始编号 + 编号次数 * 编号步进)不能大于0xFFFFFFFF，请重新填写", InfoColor.Red);
                                TextBox_Interval.SelectAll();
                                TextBox_Interval.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            // The four number bytes must end inside PageSize × PageCount, e.g.
                            // with 0x8000 bytes of flash, 0x7FFC is accepted and 0x7FFD rejected.
                            if ((Convert.ToUInt32(SelectedMCU.PageSize) * Convert.ToUInt32(SelectedMCU.PageCount)) < (NumberAdderss + 4))
                            {
                                LogInfo("错误: 地址超过所选芯片Flash大小，请重新填写", InfoColor.Red);
                                TextBox_NumberAddress.SelectAll();
                                TextBox_NumberAddress.Focus();
                                RunErrorDisplay();
                                return;
                            }
                            //初始编号赋值
                            CurrentNumber = StartNumber;
                            // Once the first number is set, the auto-number box is locked, so the
                            // series can't be changed until Button_Restore_Click or a chip change.
                            Label_CurrentNumbers.Text = CurrentNumber.ToString();
                            CheckBox_AutoNumber.IsEnabled = false;
                        }
                        else
                        {
                            // Later runs continue from the displayed number, which CheckSum_By_Seg
                            // advanced after the previous chip verified.
                            StartNumber = Convert.ToUInt32(Label_CurrentNumbers.Text, 10);
                            CurrentNumber = Convert.ToUInt32(Label_CurrentNumbers.Text, 10);
                            NumberAdderss = Convert.ToUInt32(TextBox_NumberAddress.Text, 16);
                            NumberInterval = Convert.ToUInt32(TextBox_Interval.Text, 10);
                        }
                    }
                    #endregion
                    #region "ProcessAssignment"
                    /* 读取操作选项 */
                    EraseIsChecked = CheckBox_Erase.IsChecked == true;
                    // Page erase is on whenever the chip-erase radio button is not checked.
                    PageEraseIsChecked = !(RadioButton_ChipErase.IsChecked == true);
                    BlankIsChecked = CheckBox_Blank.IsChecked == true;
                    ProgramIsChecked = CheckBox_Program.IsChecked == true;
                    VerifyIsChecked = CheckBox_Verify.IsChecked == true;
                    ResetEnIsChecked = CheckBox_Reset.IsChecked == true;
                    DisOrderIsChecked = CheckBox_Disorder.IsChecked == true;
                    AutoNumIsChecked = CheckBox_AutoNumber.IsChecked == true;
                    /* 加密等级 */
                    EncryLv = 0;
                    // For this family the level is the highest box checked (1, 2 or 3). Every
                    // other chip gets a bit mask, e.g. Lv1 and Lv3 give 5.
                    if (ComboBox_TargetMCU.Text.ToUpper().Contains("HC32F002"))
                    {
                        if (CheckBox_Lv1.IsChecked == true) EncryLv = 1;
                        if (CheckBox_Lv2.IsChecked == true) EncryLv = 2;
                        if (CheckBox_Lv3.IsChecked == true) EncryLv = 3;
                    }
                    else
                    {
                        if (CheckBox_Lv1.IsChecked == true) EncryLv |= 1;
                        if (CheckBox_Lv2.IsChecked == true) EncryLv |= 2;
                        if (CheckBox_Lv3.IsChecked == true) EncryLv |= 4;
                    }
                    // The bar, its colour and the failure flag are reset before the controls are
                    // locked.
                    ProgressBarRunAPI.Value = 0;               //设置进度条,0%
                    ProgressBarRunAPI.Foreground = DefaultFg;        //设置进度条,颜色恢复
                    MainForm1.ProgressBarFail = 0;                   //可以显示进度条
                    // The wait cursor is cleared by ConnectedDisplay(false) when a step ends.
                    this.Cursor = Cursors.Wait;
                    /* 擦写控件开关异或切换 */
                    ConnectedDisplay(true);
                    // MCUArgs carries SelectedMCU to the OnConnect handlers, which are raised
                    // after the timer has started.
                    MCUArgs.TargetMCU = SelectedMCU;
                    #endregion
                    #region "进度条相关代码"
                    // The timer is stopped first so the new interval applies from a clean start.
                    timerprog.Stop();//先停止,在赋值
                    UInt32 len = 0;
                    foreach (UInt32 val in segsInfo.Len)
                    {
                        len += val;
                    }
                    double time_interval_val = 0;
                    // Below 50000 bytes a tick is 0.3 s. Above that, len / 40 is integer division
                    // before dividing by 50000.0, e.g. 400000 bytes give 0.2 s per tick, so the 40
                    // points from 25 to 65 take about 8 s.
                    if (len < 50000) { time_interval_val = 0.3; }
                    else { time_interval_val = len / 40 / 50000.0; }
                    timerprog.Interval = TimeSpan.FromSeconds(time_interval_val);
                    timerprog.Start();
                    #endregion
                    /* 开始烧录代码 */
                    OnConnect(sender,MCUArgs);
                }
            #endregion
        }
        #endregion
        /*******************************************************************/
        #region "沃通信"
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a probe opens it briefly through addDevice to read its descriptors.
            if (cboDevices.SelectedIndex >= 0)
            {
                addDevice(mDevList[cboDevices.SelectedIndex], cboDevices.Text);
            }
        }
        /// <summary>
        /// Takes the version from the assembly's full name, which has the form "Name,
        /// Version=x.y.z.w, Culture=…, PublicKeyToken=…". Returns null if no Version part is found.
        /// </summary>
        public static string LibUsbDotNetVersion
        {
            get
            {
                // Each comma-separated part is split on '=' and the name compared
                // case-insensitively after trimming.
                string[] attribs = Assembly.GetAssembly(typeof(LibUsbDotNet.LibUsb.UsbDevice)).FullName.Split(',');
                foreach (string s in attribs)
                {
                    string[] attrib = s.Split('=');
                    string attribName = attrib[0];
                    if (attribName.ToLower().Trim() == "version")
                    {
                        return attrib[1].Trim();
                    }
                }
                // Reached only when no part is named version.
                return null;
            }
        }
        /// <summary>
        /// Re-lists the probes whose IDs match CMSISDap.ProductId and VendorId, selects the first
        /// one if any, and puts the connect button back to its Connect label with programming
        /// disabled. It runs at start-up and on every USB arrival or removal.
        /// </summary>
        private void refreshDeviceList()
        {
            // Each refresh replaces mDevList, so cboDevices indices always refer to the newest
            // list.
            mDevList = context.List(CMSISDap.ProductId, CMSISDap.VendorId);
            cboDevices.Items.Clear();
            foreach (IUsbDevice info in mDevList)
                cboDevices.Items.Add(info);
            // With no probe, SelectedIndex -1 makes the connect and program handlers return early.
            if (mDevList.Count == 0)
                cboDevices.SelectedIndex = -1;
            else
            {
                cboDevices.SelectedIndex = 0;
                LogInfo("编程操作前，需先连接设备！请点击对应按键");
            }
            //更新Button信息
            if (Button_Connect.Content.ToString() == "Disconnect")
            {
                Button_Connect.Content = "Connect";
            }
            if (Button_Connect.Content.ToString() == "断开连接")
            {
                Button_Connect.Content = "连接";
            }
            // The program button stays disabled until the connect button succeeds again.
            Button_AutoProg.IsEnabled = false;
        }

        /// <summary>
        /// Opens the device to walk its configuration, interface and endpoint descriptors, keeps it
        /// in mUsbDevice and closes it again. If it can't be opened, the method returns without
        /// changing anything.
        /// </summary>
        private void addDevice(IUsbDevice deviceReg, string display)
        {
            if (!deviceReg.TryOpen())
                return;
            // mUsbDevice keeps referring to the device after it is closed.
            mUsbDevice = deviceReg;
            string[] sa = mUsbDevice.Info.ToString().Split(new char[] { '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries);
            foreach (LibUsbDotNet.Info.UsbConfigInfo c in mUsbDevice.Configs)
            {
                foreach (LibUsbDotNet.Info.UsbInterfaceInfo iface in c.Interfaces)
                {
                    iface.ToString().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (LibUsbDotNet.Info.UsbEndpointInfo ep in iface.Endpoints)
                    {
                        ep.ToString().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
            }
            // Closing here leaves the device free for the connect handler to open.
            mUsbDevice.Close();
        }
        #endregion
        /// <summary>
        /// Picks a hex or bin file. A hex file is decoded at once into HexData and segsInfo, shown
        /// in the hex viewer, and the bin start-address box is disabled. A bin file is only shown,
        /// and the address box is enabled. AutoProg decodes the file again on each run.
        /// </summary>
        private void Button_Click_FileBrowse(object sender, RoutedEventArgs e)
        {
            //初始化
            OpenFileDialog file = new OpenFileDialog();
            file.Filter = "Hex(*.hex)|*.hex|Bin(*.bin)|*.bin";
            file.FileName = "";
            // Cancel leaves the current path unchanged.
            if (file.ShowDialog() == true)
            {
                TextBox_HexFile.Text = file.FileName;
                string filter = Path.GetExtension(file.FileName).TrimStart('.').ToLowerInvariant();
                if (filter == "hex")
                {
                    // On a decode error the path stays in the text box, and AutoProg reports the
                    // error again when run.
                    if (0 != file_processer.IntelHexFormatDecode(TextBox_HexFile.Text, ref HexData, segsInfo))
                    {
                        LogInfo("Hex文件格式错误！", InfoColor.Red);
                        return;
                    }
                    /* 加载hex文件 */
                    HexEdit.FileName = TextBox_HexFile.Text;
                    // Hex records carry their own addresses, so the typed start address is not
                    // needed.
                    TextBox_BinStarAddr.IsEnabled = false;
                }
                else if (filter == "bin")
                {
                    /* 加载bin文件 */
                    HexEdit.FileName = TextBox_HexFile.Text;
                    // A bin file has no addresses, so the start address becomes editable.
                    TextBox_BinStarAddr.IsEnabled = true;
                    return;
                }

            }
            else
            {
                return;
            }
        }

        private void ComboDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string TargetMcuType = ComboBox_TargetMCU.SelectedValue.ToString();
        }

        /// <summary>
        /// Runs when a chip is picked from the drop-down. It sets SelectedMCU, shows the level 2/3
        /// boxes according to the descriptor's SecLV, limits disorder and page erase for certain
        /// chips, and resets every option, the auto-number series and the file fields. Picking a
        /// chip therefore always starts from a clean configuration.
        /// </summary>
        private void ComboBox_TargetMCU_DropDownClosed(object sender, EventArgs e)//选择不同芯片之后关联关系
        {
            string StrMcuName = ComboBox_TargetMCU.Text;
            if (StrMcuName == "")
            {
                return;
            }
            // The same name substitution as in AutoProg: one entry uses another entry's
            // descriptor.
            if (StrMcuName != "HC32D390/HC32D391")
            {
                SelectedMCU = MCUList.Where((mcu) => mcu.MCUName == StrMcuName).First();
            }
            else if(StrMcuName == "HC32D390/HC32D391")
            {
                SelectedMCU = MCUList.Where((mcu) => mcu.MCUName == "HC32F460xExx/HC32F45xxExx").First();
            }
            else
            {
                return;
            }
            /* 恢复启用状态 */
            CheckBox_Lv1.IsEnabled = true;
            CheckBox_Lv2.IsEnabled = false;
            CheckBox_Lv3.IsEnabled = false;
            CheckBox_Lv2.Visibility = Visibility.Hidden; //仅在2级有效,隐藏CheckBox_Lv2
            CheckBox_Lv3.Visibility = Visibility.Hidden; //仅在2级有效,隐藏CheckBox_Lv3
            CheckBox_Disorder.Visibility = Visibility.Hidden; //仅在2级有效，隐藏组合控件CheckBox_Disorder + TextBox_Disorder
            TextBox_Disorder.Visibility = Visibility.Hidden; //仅在2级有效，隐藏组合控件CheckBox_Disorder + TextBox_Disorder

            // SecLV 2 shows level 2 only; SecLV 3 shows both level 2 and level 3.
            if (SelectedMCU.SecLV >= 2)
            {
                CheckBox_Lv2.IsEnabled = true;
                CheckBox_Lv2.Visibility = Visibility.Visible; //仅在2级有效,显示CheckBox_Lv2
            }
            if (SelectedMCU.SecLV == 3)
            {
                CheckBox_Lv3.IsEnabled = true;
                CheckBox_Lv3.Visibility = Visibility.Visible; //仅在3级有效,显示CheckBox_Lv3
            }
            // Disorder is enabled for one chip but stays hidden, like on every other chip.
            if (SelectedMCU.MCUName == "HC32F460xExx/HC32F45xxExx")
            {
                CheckBox_Disorder.IsEnabled = true;
                CheckBox_Disorder.Visibility = Visibility.Hidden; //隐藏组合控件CheckBox_Disorder + TextBox_Disorder
                TextBox_Disorder.Visibility = Visibility.Hidden; //隐藏组合控件CheckBox_Disorder + TextBox_Disorder
            }
            else
            {
                CheckBox_Disorder.IsEnabled = false;
            }

            // Page erase is disabled for one family. Nothing here re-enables it for other chips;
            // ConnectedDisplay(false) does that at the end of a run.
            if (SelectedMCU.MCUName.Contains("HC32F155"))
            {
                RadioButton_PageErase.IsEnabled = false;
            }
            /*恢复复选框，单选框状态*/
            CheckBox_Erase.IsChecked = true;
            // Chip erase is the default after every chip change.
            RadioButton_ChipErase.IsChecked = true;
            CheckBox_Blank.IsChecked = true;
            CheckBox_Program.IsChecked = true;
            CheckBox_Verify.IsChecked = true;
            CheckBox_Disorder.IsChecked = false;
            TextBox_Disorder.Text = string.Empty;
            /********************************/
            CheckBox_Lv1.IsChecked = false;
            CheckBox_Lv2.IsChecked = false;
            CheckBox_Lv3.IsChecked = false;
            /* 清除自动编号缓存 */
            CheckBox_AutoNumber.IsEnabled = true;
            // Clearing the current-number label means the next run parses the auto-number fields
            // again.
            CheckBox_AutoNumber.IsChecked = false;
            TextBox_NumberAddress.Text = string.Empty;
            TextBox_StartNumber.Text = string.Empty;
            TextBox_Interval.Text = string.Empty;
            Label_CurrentNumbers.Text = string.Empty;
            Label_HistoryNumbers.Text = string.Empty;
            /* 恢复hex文件选择占位符 */
            TextBox_HexFile.Text = string.Empty;
            // The bin start address is cleared with the file path, so a new file needs a new
            // address.
            TextBox_BinStarAddr.Text = string.Empty;
        }
        /// <summary>
        /// Locks the run-related controls when connectflag is true and unlocks them when false.
        /// Disorder and the auto-number text boxes end up disabled either way; only the auto-number
        /// checkbox handlers enable those boxes again. SelectedMCU must be set, because its name is
        /// read here.
        /// </summary>
        public void ConnectedDisplay(bool connectflag)
        {
            /*切换擦写加密控件开关*/
            ComboBox_TargetMCU.IsEnabled = !connectflag; //禁用芯片选择
            TextBox_HexFile.IsEnabled = !connectflag;    //禁用文件选择
            FileBrowse.IsEnabled = !connectflag;         //禁用浏览
            RadioButton_ChipErase.IsEnabled = !connectflag;       //禁用芯片擦除
            RadioButton_PageErase.IsEnabled = !connectflag;       //禁用页擦除
            

            // This family keeps page erase disabled even when the controls are unlocked.
            if (SelectedMCU.MCUName.Contains("HC32F155"))
            {
                RadioButton_PageErase.IsEnabled = false;
            }
            CheckBox_AutoNumber.IsEnabled = !connectflag;//禁用自动编号

            /* 切换擦写控件开关异或状态 */
            CheckBox_Erase.IsEnabled = !connectflag;
            CheckBox_Blank.IsEnabled = !connectflag;
            CheckBox_Program.IsEnabled = !connectflag;
            CheckBox_Verify.IsEnabled = !connectflag;
            /* 切换安全性相关控件 */
            CheckBox_Lv1.IsEnabled = !connectflag;
            CheckBox_Lv2.IsEnabled = !connectflag;
            CheckBox_Lv3.IsEnabled = !connectflag;
            /* 禁用打乱排序功能 */
            CheckBox_Disorder.IsEnabled = false;
            TextBox_Disorder.IsEnabled = false;
            /* 切换通信连接 */
            Button_Connect.IsEnabled = !connectflag;
            // The auto-number fields stay disabled after a run until the checkbox is toggled.
            TextBox_NumberAddress.IsEnabled = false;
            TextBox_StartNumber.IsEnabled = false;
            TextBox_Interval.IsEnabled = false;

            // The wait cursor set by AutoProg is cleared only when unlocking.
            if (connectflag == false)
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Hooks the window's message loop so device arrival and removal can refresh the probe
        /// list.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource hwndSource = (PresentationSource.FromVisual(this) as HwndSource);
            if (hwndSource != null) hwndSource.AddHook(DeveiceChanged);
        }

        /// <summary>
        /// Refreshes the probe list on WM_DEVICECHANGE arrival or removal. handled is left false,
        /// so other hooks and the default handling still see the message.
        /// </summary>
        private IntPtr DeveiceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                switch (wParam.ToInt32())
                {
                    case DBT_DEVICEARRIVAL:
                        refreshDeviceList();
                        break;
                    case DBT_DEVICEREMOVECOMPLETE:
                        refreshDeviceList();
                        break;
                }
            }
            // Returning zero with handled unset lets normal processing continue.
            return IntPtr.Zero;
        }
        /// <summary>
        /// Waits mm milliseconds while pumping the dispatcher through DoEvents, so the window keeps
        /// repainting and handling input during the wait. It returns at once for zero or negative
        /// values.
        /// </summary>
        public static void DelayMs(int mm)
        {
            DateTime starTime = DateTime.Now;
            while (starTime.AddMilliseconds(mm) > DateTime.Now)
            {
                // Each pass handles pending dispatcher work, which is what keeps log lines and the
                // progress bar updating during hardware waits.
                DispatcherHelper.DoEvents();
            }
        }
        /// <summary>
        /// True once StartMM lies at least WaitTimeMM milliseconds in the past. A wait of 0 is true
        /// at once, so a poll loop with a zero window never reads the target.
        /// </summary>
        public static bool GetTimeOutFlag(DateTime StartMM, uint WaitTimeMM)
        {
            if ((DateTime.Now - StartMM).TotalMilliseconds >= WaitTimeMM)
                return true;
            else return false;
        }
        /// <summary>
        /// Reinterprets the ints as bytes in machine order through an unmanaged buffer, e.g.
        /// {0x11223344} gives 44 33 22 11 on Windows. The output is always 4 bytes per int.
        /// </summary>
        public static byte[] IntArrToByteArr(int[] intArr)
        {
            int len = 4 * intArr.Length;                          //partial array length in bytes
            byte[] byteArr = new byte[len];                       //partial byte array
            IntPtr buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(len);//partial buffer

            // The round trip through unmanaged memory does the reinterpretation; the buffer is
            // freed before returning.
            System.Runtime.InteropServices.Marshal.Copy(intArr, 0, buf, intArr.Length);// IntPtr as int[]
            System.Runtime.InteropServices.Marshal.Copy(buf, byteArr, 0, byteArr.Length);// int[] as byte[]

            System.Runtime.InteropServices.Marshal.FreeHGlobal(buf);//free memory

            return byteArr;
        }
        /// <summary>
        /// Packs bytes into ints in machine order. A length that isn't a multiple of 4 is rounded
        /// up to cover the last partial int, e.g. 5 bytes give 9 / 4 = 2 ints; 8 bytes stay 2 ints.
        /// </summary>
        public static int[] ByteArrToIntArr(byte[] ByteArr)
        {
            int byte_len = ByteArr.Length;
            // Adding 4 and then dividing by 4 rounds up for lengths of 1–3 past a multiple of 4.
            if (byte_len % 4 != 0)
            {
                byte_len += 4;
            }
            // Integer division fixes the int count after the rounding above.
            int[] tempArr = new int[byte_len / 4];                       //partial byte array
            IntPtr buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(byte_len);//partial buffer
            System.Runtime.InteropServices.Marshal.Copy(ByteArr, 0, buf, ByteArr.Length);// int[] as byte[]
            System.Runtime.InteropServices.Marshal.Copy(buf, tempArr, 0, tempArr.Length);// IntPtr as int[]
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buf);//free memory
            return tempArr;
        }
        #region "功能函数"
        private void richTextBox_Info_TextChanged_1(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// The checked and unchecked handlers share the same body, so the three auto-number text
        /// boxes follow the box in both directions.
        /// </summary>
        private void CheckBox_AutoNumber_Checked(object sender, RoutedEventArgs e)
        {
            if (CheckBox_AutoNumber.IsChecked == true)
            {
                TextBox_NumberAddress.IsEnabled = true;
                TextBox_StartNumber.IsEnabled = true;
                TextBox_Interval.IsEnabled = true;
            }
            else
            {
                TextBox_NumberAddress.IsEnabled = false;
                TextBox_StartNumber.IsEnabled = false;
                TextBox_Interval.IsEnabled = false;
            }
        }

        /// <summary>
        /// The protect code box is enabled only when the chip supports level 2 or higher, has a
        /// security configuration, and level 1 is checked; focus moves into it when it opens.
        /// </summary>
        private void CheckBox_Lv1_Checked(object sender, RoutedEventArgs e)
        {
            if ((SelectedMCU.SecLV >= 2) && (SelectedMCU.securityConfig != null))
            {
                if (CheckBox_Lv1.IsChecked == true)
                {
                    TextBox_ProtectCode.IsEnabled = true;
                    TextBox_ProtectCode.Focus();
                }
                else
                {
                    TextBox_ProtectCode.IsEnabled = false;
                }
            }
            else
            {
                TextBox_ProtectCode.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same rule as the checked handler, without moving focus.
        /// </summary>
        private void CheckBox_Lv1_Unchecked(object sender, RoutedEventArgs e)
        {
            if ((SelectedMCU.SecLV >= 2) && (SelectedMCU.securityConfig != null))
            {
                if (CheckBox_Lv1.IsChecked == true)
                {
                    TextBox_ProtectCode.IsEnabled = true;
                }
                else
                {
                    TextBox_ProtectCode.IsEnabled = false;
                }
            }
            else
            {
                TextBox_ProtectCode.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirror of the checked handler, so unchecking disables the three text boxes.
        /// </summary>
        private void CheckBox_AutoNumber_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CheckBox_AutoNumber.IsChecked == true)
            {
                TextBox_NumberAddress.IsEnabled = true;
                TextBox_StartNumber.IsEnabled = true;
                TextBox_Interval.IsEnabled = true;
            }
            else
            {
                TextBox_NumberAddress.IsEnabled = false;
                TextBox_StartNumber.IsEnabled = false;
                TextBox_Interval.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears the auto-number series and unlocks its checkbox, so the next run parses the
        /// number fields again as a fresh series.
        /// </summary>
        private void Button_Restore_Click(object sender, RoutedEventArgs e)
        {
            Label_CurrentNumbers.Text = string.Empty;
            Label_HistoryNumbers.Text = string.Empty;
            TextBox_NumberAddress.Text = string.Empty;
            TextBox_StartNumber.Text = string.Empty;
            TextBox_Interval.Text = string.Empty;
            CheckBox_AutoNumber.IsEnabled = true;
            CheckBox_AutoNumber.IsChecked = false;
        }

        /// <summary>
        /// Disconnects the probe on close when the button label shows a live connection, in either
        /// language.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            //更新Button信息
            if (Button_Connect.Content.ToString() == "Disconnect")
            {
                Button_Click_DisConnectDevice(sender,null);
            }
            if (Button_Connect.Content.ToString() == "断开连接")
            {
                Button_Click_DisConnectDevice(sender, null);
            }
        }
        #endregion

        /// <summary>
        /// The disorder text box follows the disorder checkbox; the unchecked handler below has the
        /// same body.
        /// </summary>
        private void CheckBox_Disorder_Checked(object sender, RoutedEventArgs e)
        {
            if (CheckBox_Disorder.IsChecked == true)
            {
                TextBox_Disorder.IsEnabled = true;
            }
            else
            {
                TextBox_Disorder.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirror of the checked handler.
        /// </summary>
        private void CheckBox_Disorder_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CheckBox_Disorder.IsChecked == true)
            {
                TextBox_Disorder.IsEnabled = true;
            }
            else
            {
                TextBox_Disorder.IsEnabled = false;
            }
        }

        private void TextBox_Disorder_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void CheckBox_Lv1_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// For a chip with SecLV 2 or higher and a security configuration, ticking disorder opens
        /// the Disorder dialog modally and then shows DisorderEx in the text box.
        /// </summary>
        private void CheckBox_Disorder_Click(object sender, RoutedEventArgs e)
        {
            if ((SelectedMCU.SecLV >= 2) && (SelectedMCU.securityConfig != null))
            {
                if (CheckBox_Disorder.IsChecked == true)
                {
                    Disorder pageDisorder = new Disorder();
                    pageDisorder.ShowDialog();
                    // Convert.ToString with base 16 gives lower-case digits without a prefix, e.g.
                    // 0x1A2B shows as 1a2b.
                    TextBox_Disorder.Text = Convert.ToString(DisorderEx, 16);
                }
            }
        }
    }
}
