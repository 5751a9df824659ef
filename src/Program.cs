/*
 * Runs a console test harness that drives a native pump and card-reader library through P/Invoke.
 * Main calls two library functions, starts a separate thread that builds a 16-pump startup
 * configuration and hands it to StartPumpController, waits one second, then prints the menu and
 * loops forever reading one key at a time. Each key sends prices, authorizations, payout, stop or
 * resume for the pump in CurrentPumpNumber, or fills a struct from the library by ref and prints
 * it. The interop structs use sequential layout, so their field order and fixed array sizes must
 * match what the library expects. Ctrl+C calls ShutdownDLL before the process ends.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ConsoleScratchpad
{
    /// <summary>
    /// Holds the native bindings, the interop types and the menu loop as static members, so every
    /// method shares the same CurrentPumpNumber and NUM_OF_HOSES.
    /// </summary>
    class Program
    {
        #region External_Functions

        /// <summary>
        /// DllImport binds lazily: the library is loaded and the export is looked up on the first
        /// call to each method. A missing library or export therefore throws DllNotFoundException
        /// or EntryPointNotFoundException at that call, not at startup. All bindings use Cdecl, so
        /// the caller clears the arguments from the stack after each call.
        /// </summary>
        [DllImport("testpielibs", EntryPoint = "SomeFunction", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SomeFunction(string a);
    
        /// <summary>
        /// Main calls this once and discards the result, so it only proves that the library loads
        /// and the export resolves.
        /// </summary>
        [DllImport("testpielibs", EntryPoint = "echoint", CallingConvention = CallingConvention.Cdecl)]
        private static extern int echoint(int a);

        [DllImport("testpielibs", EntryPoint = "sum", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sum(int a, int b);

        /// <summary>
        /// Both structs are passed by value, so the marshaler copies the whole layout for the call,
        /// including the 16 embedded pump configs. Nothing the library writes into them comes back
        /// to the caller.
        /// </summary>
        [DllImport("testpielibs", EntryPoint = "StartPumpController", CallingConvention = CallingConvention.Cdecl)]
        private static extern void StartPumpController(DISPENSER_CFG_t Ptr, pump_startup_config_struct Ptr2);

        [DllImport("testpielibs", EntryPoint = "TestNoPtr", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TestNoPtr(int brand, ref test_struct Ptr);

        [DllImport("testpielibs", EntryPoint = "TestGlobalData", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TestGlobalData();

        [DllImport("testpielibs", EntryPoint = "SendPrices", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SendPrices(price_struct Ptr);

    
        [DllImport("testpielibs", EntryPoint = "SendAuth", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SendAuth(auth_struct Ptr);
  
        
      /// <summary>
      /// The C# name SendDeauth and the EntryPoint string differ. Renaming either side must keep
      /// the EntryPoint string exactly equal to the name the library exports, or the first call
      /// throws EntryPointNotFoundException.
      /// </summary>
      [DllImport("testpielibs", EntryPoint = "SendDeatuh", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SendDeauth(int Ptr);

        [DllImport("testpielibs", EntryPoint = "PayoutSale", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PayoutSale(int p_num);

        [DllImport("testpielibs", EntryPoint = "GetSaleInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetSaleInfo(ref sale_struct Ptr);

        [DllImport("testpielibs", EntryPoint = "ShutdownDLL", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ShutdownDLL();

        /// <summary>
        /// The exported name in EntryPoint differs from the C# method name. Only the EntryPoint
        /// string has to match the library's export.
        /// </summary>
        [DllImport("testpielibs", EntryPoint = "GetPumpStaus", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetPumpStatus(ref pump_status_struct Ptr);

        [DllImport("testpielibs", EntryPoint = "StopPump", CallingConvention = CallingConvention.Cdecl)]
        private static extern void StopPump(int pNum);
   
        [DllImport("testpielibs", EntryPoint = "ResumePump", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ResumePump(int pNum);

        [DllImport("testpielibs", EntryPoint = "GetPumpTotals", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetPumpTotals(ref pump_totals_struct Ptr);

        [DllImport("testpielibs", EntryPoint = "GetError", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetError(ref error_struct Ptr);

        [DllImport("testpielibs", EntryPoint = "SetBlendRatio", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetBlendRatio(blend_ratio_struct Ptr);

        [DllImport("testpielibs", EntryPoint = "StartCardController", CallingConvention = CallingConvention.Cdecl)]
        private static extern void StartCardController(DISPENSER_CFG_t Ptr);

        [DllImport("testpielibs", EntryPoint = "ConfigurePumpDLL", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ConfigurePumpDLL(pump_config_struct Ptr);

        [DllImport("testpielibs", EntryPoint = "GetDispenserInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetDispenserInfo(ref pump_info_struct Ptr);

        [DllImport("testpielibs", EntryPoint = "StoreKeyConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern void StoreKeyConfig(CardKeyConfigurationEntryStruct Ptr);

        [DllImport("testpielibs", EntryPoint = "ReaderDisplay", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReaderDisplay(CardDisplayEntryStruct Ptr);

        [DllImport("testpielibs", EntryPoint = "ReaderBeep", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReaderBeep(CardBeeperEntryStruct Ptr);

        [DllImport("testpielibs", EntryPoint = "ReaderStoreEntryType", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReaderStoreEntryType(key_entry_struct Ptr);

        [DllImport("testpielibs", EntryPoint = "ReaderGetQueCounts", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReaderGetQueCounts(ref QueCountStruct Ptr);

        /// <summary>
        /// Reader queue reads take a ref struct that holds fixed-size byte arrays. The marshaler
        /// copies those arrays back after the call. The matching ReaderClearTop* call is a separate
        /// export.
        /// </summary>
        [DllImport("testpielibs", EntryPoint = "ReaderGetKeyQue", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReaderGetKeyQue(ref CardKeyEntryStruct Ptr);

        [DllImport("testpielibs", EntryPoint = "ReaderClearTopKeyQue", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReaderClearTopKeyQue();

        [DllImport("testpielibs", EntryPoint = "ReaderGetTrackQue", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReaderGetTrackQue(ref CardTrackEntryStruct Ptr);

        [DllImport("testpielibs", EntryPoint = "ReaderClearTopTrackQue", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReaderClearTopTrackQue();

        [DllImport("testpielibs", EntryPoint = "ReaderPrintJob", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReaderPrintJob(CardPrintEntryStruct Ptr);

        [DllImport("testpielibs", EntryPoint = "ForceError", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ForceError();

        [DllImport("testpielibs", EntryPoint = "SampleFunction1", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SampleFunction1();

        #endregion External_Functions

        const int Keysize = 256;
        const int DerivationIterations = 1000;

        /// <summary>
        /// Sizes both the startup config array and the loop in PumpControllerThreadFunc. It must
        /// equal the SizeConst of pump_startup_config_struct.startup_configs, or marshaling that
        /// array fails.
        /// </summary>
        const int LOCAL_PUMP_QUANTITY = 16;
        /// <summary>
        /// SizeConst of pump_info_struct.infoString.
        /// </summary>
        const int INFO_STREAM_DATA_SIZE = 420;
        const int MAX_KEY_SIZE = 25;
        const int MAX_TRACK1_SIZE = 81;
        const int MAX_TRACK2_SIZE = 41;
        const int MAX_TRACK3_SIZE = 109;
        const int MAX_CHIP_CARD_DATA_SIZE = 4096;
        const int PRINT_BUFFER_SIZE = 990;
        /// <summary>
        /// SizeConst of CardPrintEntryStruct.PrintBuffer; PRINT_BUFFER_SIZE on the line above is a
        /// separate value.
        /// </summary>
        const int PRINT_BUFFER_SIZE_FINAL = 1000;
        const int ERROR_MESSAGE_SIZE = 1000;
        /// <summary>
        /// Upper bound for the pump number the menu cycles through with '+' and '-'. It is kept
        /// separate from LOCAL_PUMP_QUANTITY, though both are 16.
        /// </summary>
        const int MAX_PUMP_NUMBER = 16;


        #region Enums

        /// <summary>
        /// Values 0 through 3, which fit the byte field Bennet_B2FO in pump_config_struct.
        /// </summary>
        enum Bennett2fOverride_t
        {
            B2FO_8 = 0,
            B2FO_7 = 1,
            B2FO_DISALLOWED = 2,
            B2FO_reserved = 3
        }


        enum CardDeviceType_t
        {

            CARD_SWIPE_DEVICE = 0x53,

            CARD_RFID_DEVICE = 0x52,

            CARD_BARCODE_DEVICE = 0x42,

            CARD_CHIP_CARD_DEVICE = 0x45,

            CARD_CONTACTLESS_DEVICE = 0x43

        };


        enum DeviceType_t
        {
            PUMP_DEVICE = 0x50,

            ATG_DEVICE = 0x41,

            PS_DEVICE = 0x53,

            CARD_DEVICE = 0x43
        }

        /// <summary>
        /// Each value is the character code of its menu key. ProcessDiagMenu switches on the
        /// upper-cased key as an int, so 'a' and 'A' both select STOP. These keys must stay in step
        /// with the keys listed in DiagMenuEntries.
        /// </summary>
        enum DiagMenuOptions
        {
            PLUS = '+',
            MINUS = '-',
            PRICES1 = '1',
            PRICES2 = '2',
            AUTH_FILLUP = '3',
            AUTH_PREPAY = '4',
            PAYOUT = '5',
            STATUS = '6',
            SALE_INFO = '7',
            TOTALS = '8',
            STOP = 'A',
            RESUME = 'B'
        }

        /// <summary>
        /// DoAuth sends MOP_FILLUP for a fill-up and MOP_DOLLAR for a dollar preset, as an int in
        /// auth_struct.MOP.
        /// </summary>
        enum MOP_t
        {
            MOP_DOLLAR = 0,
            MOP_VOLUME = 1,
            MOP_FILLUP = 2,
            MOP_NEW_PRESET = 3
        };

        /// <summary>
        /// The values travel as ints in DISPENSER_CFG_t.connectionType; PumpControllerThreadFunc
        /// uses PT_SERIAL.
        /// </summary>
        enum PortType_t
        {
            PT_NONE = 0x6E,

            PT_TERM1 = 0x54,

            PT_SERIAL = 0x53,

            PT_ETH_CLIENT = 0x63,

            PT_ETH_SERVER = 0x73,

            PT_ETH_DBOX = 0x64,

            PT_make_32bits = 0x12345678
        }

        enum PrintJobType
        {
            PRINT_HEADER = 0x48,

            PRINT_FOOTER = 0x46,

            PRINT_RECEIPT = 0x52
        };



        /// <summary>
        /// Only BRAND_NONE has an explicit value, and each later entry counts up by one. The
        /// entries therefore run from 200 to BRAND_EMR3 = 229, which matches MAX_BRAND, and
        /// MIN_BRAND aliases BRAND_NONE. That makes 30 values, matching NUM_BRANDS. Inserting an
        /// entry renumbers every brand after it, which changes the int sent in
        /// DISPENSER_CFG_t.brand; for example, BRAND_WAYNE_PUMP is now 204.
        /// </summary>
        enum PumpBrandCodes_t
        {

            BRAND_NONE = 200,

            BRAND_GILBARCO_PUMP,

            BRAND_GILBARCO_CRIND,

            BRAND_GILBARCO_ETHERNET_CRIND,

            BRAND_WAYNE_PUMP,

            BRAND_WAYNE_LEGACY_CAT,

            BRAND_WAYNE_SECURE_IXCAT,

            BRAND_WAYNE_ETHERNET_IXCAT,

            BRAND_TOKHEIM,

            BRAND_SCHLUMBERGER,

            BRAND_GENERIC,

            BRAND_BENNETT,

            BRAND_KRAUS,

            BRAND_TATSUNO,

            BRAND_NUOVO_PIGNONE,

            BRAND_DEER,

            BRAND_DONGHWA,

            BRAND_UNIVERSAL_EPSCO_deprecated,

            BRAND_CALCOPAK,

            BRAND_MECHANICAL,

            BRAND_PITERM_deprecated,

            BRAND_PMC,

            BRAND_GASBOY,

            BRAND_ORPAK_485,

            BRAND_ORPAK_ETH,

            BRAND_BENNETT_485,

            BRAND_BENNETT_READER,

            BRAND_VERIFONE,

            BRAND_MECHANICAL_RELAY,

            BRAND_EMR3,

            MIN_BRAND = 200,

            MAX_BRAND = 229,

            NUM_BRANDS = 30
        };

        /// <summary>
        /// Counts up from 0 with no explicit values; the result goes into the byte ModelType in
        /// pump_config_struct.
        /// </summary>
        enum PumpModelType_t
        {
            UNKNOWN_MODEL_TYPE,

            GILBARCO_MODULAR,

            GILBARCO_LEGACY,

            BENNETT_1_HANDLE_SPD,

            BENNETT_1_HANDLE_SPD_6000,

            BENNETT_3_HANDLE_MPD,

            BENNETT_3_HANDLE_MPD_8000,

            BENNETT_1_HANDLE_BLENDER,

            BENNETT_2_HANDLE_BLENDER,

            KRAUS_KRAUS_HEAD,

            KRAUS_MTI_HEAD,

            TOKHEIM_162,

            TOKHEIM_262,

            TOKHEIM_MMD,

            TOKHEIM_TCS,

            TOKHEIM_TCS_BLENDER,

            TOKHEIM_TCS_VARIABLE_BLENDER
        };

        enum ReaderKeyType_t
        {
            RKT_UNDEFINED = 0x00,
            RKT_NUMERIC = 0x01,
            RKT_DES_NUMERIC = 0x02,
            RKT_FUNCTION = 0x03,
            RKT_AN_ALPHA_ONLY = 0x04,
            RKT_AN_NUMERIC_ONLY = 0x05,
            RKT_AN_ALPHA_NUMERIC = 0x06,
            RKT_SECURE_PROMPT_NUMERIC = 0x07
        }

        /// <summary>
        /// DoAuth maps isCredit to TIER_CREDIT (0) and otherwise to TIER_CASH (1). SaleInfoFunc
        /// compares against TIER_CREDIT.
        /// </summary>
        enum TIER_t
        {
            TIER_CREDIT = 0,
            TIER_CASH = 1
        };

        #endregion Enums

        #region Structs
        /// <summary>
        /// Six ints followed by two doubles. The doubles start at offset 24, which is already
        /// 8-aligned, so sequential layout adds no padding between them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct auth_struct
        {
            public int pumpNum;
            public int hoseNum;
            public int IsHoseLock;
            public int MHLFlag;
            public int MOP;
            public int tier;
            public double DolPreset;
            public double VolPreset;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct blend_ratio_struct
        {
            public int pumpNum;
            public int hoseNum;
            public int blendRatio;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CardBeeperEntryStruct
        {
            public Int32 DeviceNumber;
            public Int32 BeepCount;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct CardDisplayEntryStruct
        {
            public Int32 DeviceNumber;
            public UInt32 ByteCount;
            /// <summary>
            /// A string field in a sequential struct marshals as a pointer to a null-terminated
            /// narrow-character copy, not as an inline buffer. The library only sees that copy
            /// during the call.
            /// </summary>
            public string DisplayDataPtr;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct CardKeyConfigurationEntryStruct
        {
            public Int32 DeviceNumber;
            public byte KeyPadType;
            public UInt32 ByteCount;
            /// <summary>
            /// ByValArray arrays are stored inline. The managed array must be allocated with at
            /// least SizeConst elements, or passing the struct throws.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public byte[] KeyConfigBuffer;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct CardKeyEntryStruct
        {
            public Int32 DeviceNumber;
            public UInt32 ByteCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_KEY_SIZE)]
            public byte[] KeyBuffer;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct CardPrintEntryStruct
        {
            public Int32 DeviceNumber;
            public Int32 PrintJob;
            public UInt32 ByteCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = PRINT_BUFFER_SIZE_FINAL)]
            public byte[] PrintBuffer;
        };

        /// <summary>
        /// The library fills this through ReaderGetTrackQue by ref. Every array is inline, so the
        /// native layout is two ints, then 81, 41 and 109 track bytes, then an int count, then 4096
        /// chip bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CardTrackEntryStruct
        {
            public Int32 DeviceNumber;
            public Int32 DeviceType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_TRACK1_SIZE)]
            public byte[] Track1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_TRACK2_SIZE)]
            public byte[] Track2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_TRACK3_SIZE)]
            public byte[] Track3;
            public Int32 ChipCardDataCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHIP_CARD_DATA_SIZE)]
            public byte[] ChipCardData;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPENSER_CFG_t
        {
            public int index;
            public int brand;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] ethernet_addr;
            public int comNumber;
            public int connectionType;
        };

        /// <summary>
        /// Under the default character set, each char field and char array element marshals as one
        /// byte, so flag is one byte followed by padding before DeviceNumber.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct error_struct
        {
            public char flag;       // memory initialized flag
            public int DeviceNumber;
            public int DeviceType;
            public int ErrorCode;
            public int Operation;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public char[] ErrorMsg;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public char[] SectionID;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct key_entry_struct
        {
            public int deviceNum;
            public int keyType;
            public int echo;
            public int no_cursor;
            public int secure_prompt;
            public int secure_prompt_id;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct price_struct
        {
            public int pumpNum;
            public int hoseNum;
            public double CreditPPG;
            public double CashPPG;
        };

        /// <summary>
        /// Fifteen one-byte fields with no padding. PumpControllerThreadFunc embeds 16 of these
        /// inline in pump_startup_config_struct and sends them to the library.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct pump_config_struct
        {
            public byte DeviceNumber;
            public byte VolumeDP;
            public byte DollarDP;
            public byte PPUDP;
            public byte NumOfDisplays;
            public byte ModelType;
            public byte IsGallons;

            public byte Gilbarco_SFC;
            public byte Gilbarco_HoseTest;
            public byte Wayne_BCD;
            public byte Wayne_MOPButtons;
            public byte Wayne_SingleHose;
            public byte Bennet_B2FO;
            public byte Deer_4DigitPreset;
            public byte PMC_VolumePreset;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct pump_info_struct
        {
            public int pumpNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = INFO_STREAM_DATA_SIZE)]
            public char[] infoString;
        }

        /// <summary>
        /// An inline array of exactly LOCAL_PUMP_QUANTITY configs. The managed array must hold at
        /// least that many elements when the struct is marshaled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct pump_startup_config_struct
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = LOCAL_PUMP_QUANTITY)]
            public pump_config_struct[] startup_configs;
        };

        /// <summary>
        /// GetStatus sets pumpNumber as input, and the library fills the other ints. Each flag is
        /// printed as the raw int it returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct pump_status_struct
        {
            public int pumpNumber;       //  1 (pump controller)
            public int pump_exists;    // flag false for blanked out pump that should not be polled
            public int sale_complete;  // { false, true }, set to true after end of transaction data has been received
            public int flowing;     // { false, true }, set to true after receiving "enter pump start" event.
            public int drive_away;  // { false, true }, set to true after receiving "enter drive away" event.
            public int stopped;     // { false, true }, set to true after receiving "enter stropped" event.
            public int off_hook;    // { false, true }, informational, used to estimate activity
            public int logged_on;   // informational, might retire
            public int auth_sent;   // flag is true after auth (for dispenser control block)
            public int armed;       // { false, true }, informational, similar to on_hook, might retire
            public int customer_made_selection; //RESERVED FUTURE USE
            public int hose_handle;   //RESERVED FUTURE USE
        };

        /// <summary>
        /// Two ints, then three 8-byte totals, then totalsType, the two prices and a trailing byte.
        /// Sequential layout keeps this order, so reordering fields changes the offsets the library
        /// writes to. totalsType holds a character code; see GetTotals.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct pump_totals_struct
        {
            public int pumpNumber;
            public int hoseNumber;
            public ulong VolTotals;
            public ulong CashTotals;
            public ulong CreditTotals;
            public int totalsType;
            public uint CashPPG;
            public uint CreditPPG;
            public byte Blend;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct QueCountStruct
        {
            public int TrackEntryCount;
            public int KeyEntryCount;
            public int PacketInEntryCount;
            public int KeyConfigEntryCount;
            public int DisplayEntryCount;
            public int PreloadMsgEntryCount;
            public int BeeperEntryCount;
            public int PrintEntryCount;
            public int PacketOutEntryCount;
            public int CashInEntryCount;
            public int CashOutEntryCount;
            public int ErrorEntryCount;
        };

        /// <summary>
        /// Five ints, then two doubles. Under default packing, 4 bytes of padding follow
        /// salePreset, so saleDollar starts at offset 24; the final int comes after saleVolume.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct sale_struct
        {
            public int pumpNum;
            public int hose;
            public int MOP;
            public int salePPU;
            public int salePreset;
            public double saleDollar;
            public double saleVolume;
            public int totalsType;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct test_struct
        {
            public int test_int;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string test_string;
            public int test_int2;
        }

        #endregion Structs

        private static bool isPumpsideOpen = false;

        private static bool isFormClosing = false;

        private static Thread OLESocketThread = null;
        private static Thread PumpControllerThread = null;

        private static bool AUTO_START_OLE = true;
        private static bool AUTO_START_PUMPSIDE = true;
        private static bool AUTO_START_CARDSIDE = false;

        /// <summary>
        /// Selects how many hoses the price senders cover. At 3, SendPricesFunc and SendPricesFunc2
        /// send hoses 1 to 3 and skip their hose-4 block.
        /// </summary>
        private static int NUM_OF_HOSES = 3;
        /// <summary>
        /// ShowDiagMenu prints these in array order. Each key must equal a DiagMenuOptions value
        /// for the printed label to match what ProcessDiagMenu does. The '+', '-', '?' and ESC keys
        /// are handled but not listed.
        /// </summary>
        private static DiagMenuEntry[] DiagMenuEntries = new DiagMenuEntry[] {
                new DiagMenuEntry('1',"Prices 1") ,
                new DiagMenuEntry('2',"Prices 2") ,
                new DiagMenuEntry('3',"Fillup") ,
                new DiagMenuEntry('4',"Prepay") ,
                new DiagMenuEntry('5',"Payout"),
                new DiagMenuEntry('6',"Status"),
                new DiagMenuEntry('7',"Sale Info"),
                new DiagMenuEntry('8',"Totals"),
                new DiagMenuEntry('A',"Stop"),
                new DiagMenuEntry('B',"Resume") };

        /// <summary>
        /// The pump every menu action targets. ProcessDiagMenu keeps it within 1..MAX_PUMP_NUMBER
        /// by wrapping at both ends.
        /// </summary>
        private static int CurrentPumpNumber = 1;


        /// <summary>
        /// A key and the label ShowDiagMenu prints beside it.
        /// </summary>
        private struct DiagMenuEntry
        {
            public char theKey;
            public string MenuOption;

            public DiagMenuEntry(char key, string menuOption) { theKey = key; MenuOption = menuOption; }
        }

        static void Main(string[] args)
        {
            // The handler does not set Cancel, so after ShutdownDLL returns, Ctrl+C still ends the
            // process. This is the only path in the shown code that calls ShutdownDLL.
            Console.CancelKeyPress += delegate {
                    Console.Write("\nLEAVING with CLEAN UP\n");
                     ShutdownDLL();
            };

            // These first two calls load the library before the controller thread starts, so a
            // missing library or export fails here on the main thread.
            SampleFunction1();

            echoint(4);

            // StartPumpController runs on its own foreground thread, so the menu loop proceeds
            // even if that call does not return.
            StartPumpControllerThread();

            // The menu appears one second after the thread starts, so the controller has that
            // second before any key can send a command to it.
            Thread.Sleep(1000);

            ShowDiagMenu();
            // The loop never breaks. Each pass blocks in Console.ReadKey until one key arrives.
            while (true)  // problem with this is that we can miss messages so we should see if we get teh notification when data is available
            {
                // had to use readkey as readline locks us up waiting for teh CR
                ProcessDiagMenu();
            }

        }

        /// <summary>
        /// Prints the current pump and then each DiagMenuEntries item in the form "[key] label".
        /// </summary>
        private static void ShowDiagMenu()
        {
            Console.WriteLine("\n Fueling Position {0}\n", CurrentPumpNumber);
            foreach (DiagMenuEntry DME in DiagMenuEntries)
            {
                Console.WriteLine("[{0}] {1}", DME.theKey, DME.MenuOption);
            }
        }

        // This function is designed to evaluate 1 key press and return so that the main loop can do idle operations
        private static void ProcessDiagMenu()
        {

            // do we need to protect the retrieving of key values from event gateways interfering?
            ConsoleKeyInfo choice = Console.ReadKey(true);
            // Upper-casing first lets lowercase 'a' and 'b' reach STOP and RESUME. Keys matched by
            // no case, and the listed punctuation and '0' and '9' cases, return without doing
            // anything.
            switch ((int)Char.ToUpper(choice.KeyChar))
            {
                case (int)DiagMenuOptions.PRICES1:
                    SendPricesFunc( CurrentPumpNumber);
                    Console.WriteLine("Prices Sent");
                    break;
                case (int)DiagMenuOptions.PRICES2:
                    SendPricesFunc2(CurrentPumpNumber);
                    Console.WriteLine("Prices Sent");
                    break;
                case (int)DiagMenuOptions.AUTH_FILLUP:
                    // Fill-up on hose 0 at the credit tier. The dollar argument is ignored when
                    // isFillup is true.
                    DoAuth(CurrentPumpNumber, 0, true, true, 0);
                    Console.WriteLine("Fillup Sent");
                    break;
                case (int)DiagMenuOptions.AUTH_PREPAY:
                    // Dollar preset of 1000 on hose 0 at the credit tier. DoAuth converts the uint
                    // to the double DolPreset.
                    DoAuth(CurrentPumpNumber, 0, false, true, 1000);
                    Console.WriteLine("Prepay Sent");
                    break;
                case (int)DiagMenuOptions.PAYOUT:
                    DoPayout(CurrentPumpNumber);
                    Console.WriteLine("Payout Sent");
                    break;
                case (int)DiagMenuOptions.STATUS:     // Status
                    GetStatus(CurrentPumpNumber);
                    break;
                case (int)DiagMenuOptions.SALE_INFO:    // Sale Info
                    SaleInfoFunc(CurrentPumpNumber);
                    break;
                case (int)DiagMenuOptions.TOTALS:    // Totals
                    // Totals are always requested for hose 1 of the current pump.
                    GetTotals(CurrentPumpNumber, 1);
                    break;
                case (int)DiagMenuOptions.STOP:    // STOP
                    DoStop(CurrentPumpNumber);
                    Console.WriteLine("Stop Sent");
                    break;
                case (int)DiagMenuOptions.RESUME:    // RESUME
                    DoResume(CurrentPumpNumber);
                    Console.WriteLine("Resume Sent");
                    break;
                case (int)DiagMenuOptions.PLUS:    // Increment Pump
                    // Wraps from MAX_PUMP_NUMBER back to 1. For example, at pump 16, '+' gives 17,
                    // which resets to 1, and the menu is reprinted with the new number.
                    CurrentPumpNumber++;
                    if (CurrentPumpNumber > MAX_PUMP_NUMBER) CurrentPumpNumber = 1;
                    ShowDiagMenu();
                    break;
                case (int)DiagMenuOptions.MINUS:    // Decrement Pump
                    // Wraps from 1 to MAX_PUMP_NUMBER. For example, at pump 1, '-' gives 0, which
                    // becomes 16.
                    CurrentPumpNumber--;
                    if (CurrentPumpNumber < 1) CurrentPumpNumber = MAX_PUMP_NUMBER;
                    ShowDiagMenu();
                    break;
                // Character code 27 is the Escape key, which shares the reprint with '?'.
                case 27:    // ESC - Display Menu
                case '?':
                    ShowDiagMenu();
                    break;
                case ',':
                    break;
                case '.':
                    break;

                case '/':
                    break;
                case '0':
                    break;
                case '9':
                    break;

                case ':':
                    break;
                case ';':
                    break;
                case '<':
                    break;
                case '=':
                    break;
                case '>':
                    break;
 
                case '@':
                    break;
            }

        }

        /// <summary>
        /// Stores the thread in PumpControllerThread and starts it. It does not wait for the thread
        /// to finish.
        /// </summary>
        private static void StartPumpControllerThread()
        {
            PumpControllerThread = new Thread(PumpControllerThreadFunc);
            PumpControllerThread.Start();
        }

        /// <summary>
        /// Builds the dispenser and per-pump configs entirely in managed code, then makes the
        /// single StartPumpController call. Both structs are passed by value, so later changes to
        /// these locals never reach the library.
        /// </summary>
        public static void PumpControllerThreadFunc()
        {
            DISPENSER_CFG_t dispconfig = new DISPENSER_CFG_t();
            pump_startup_config_struct pump_config = new pump_startup_config_struct();

            // Brand BRAND_WAYNE_PUMP (204) on serial port 3, with index 0. ethernet_addr is not
            // assigned here.
            dispconfig.brand = (int)PumpBrandCodes_t.BRAND_WAYNE_PUMP;
            dispconfig.comNumber = 3;
            dispconfig.connectionType = (int)PortType_t.PT_SERIAL;
            dispconfig.index = 0;

            // Exactly LOCAL_PUMP_QUANTITY elements, which matches the inline array size the
            // marshaler requires for this field.
            pump_config.startup_configs = new pump_config_struct[LOCAL_PUMP_QUANTITY];

            for (int i = 0; i < LOCAL_PUMP_QUANTITY; i++)
            {
                // Zeroes the entry, then sets DeviceNumber 1 through 16 and DollarDP 2, VolumeDP 3
                // and PPUDP 3. Every other field stays 0; for example, i = 0 gives DeviceNumber 1.
                InitializeConfig(ref pump_config.startup_configs[i]);

                pump_config.startup_configs[i].DeviceNumber = (byte)(i + 1);
                pump_config.startup_configs[i].DollarDP = 2;
                pump_config.startup_configs[i].VolumeDP = 3;
                pump_config.startup_configs[i].PPUDP = 3;

            }

            StartPumpController(dispconfig, pump_config);
        }

        /// <summary>
        /// Sets every field to 0 through the ref, so callers only assign the fields that differ
        /// from zero.
        /// </summary>
        private static void InitializeConfig(ref pump_config_struct Ptr)
        {
            Ptr.DeviceNumber = 0;
            Ptr.VolumeDP = 0;
            Ptr.DollarDP = 0;
            Ptr.PPUDP = 0;
            Ptr.NumOfDisplays = 0;

            Ptr.ModelType = 0;
            Ptr.IsGallons = 0;

            Ptr.Gilbarco_SFC = 0;
            Ptr.Gilbarco_HoseTest = 0;

            Ptr.Wayne_BCD = 0;
            Ptr.Wayne_MOPButtons = 0;
            Ptr.Wayne_SingleHose = 0;

            Ptr.Bennet_B2FO = 0;

            Ptr.Deer_4DigitPreset = 0;
            Ptr.PMC_VolumePreset = 0;
        }

        private static int[] ParseIPAddr(string IPstr)
        {
            int[] address = new int[4];
            int index = 0;
            bool isValid = true;

            for (int count = 0; count < IPstr.Length && isValid; count++)
            {
                char currChar = IPstr[count];

                if (index >= 4)
                {
                    Console.WriteLine(string.Format("Too many periods in IP:\n\"{0}\"", IPstr));
                    isValid = false;
                }
                else if (currChar == '.')
                {
                    index++;
                }
                else if (!IsInt(currChar))
                {
                    Console.WriteLine(string.Format("Invalid character \"{0}\" found.", currChar));
                    isValid = false;
                }
                else
                {
                    // Shifts the slot's value one decimal place and adds the digit. For example,
                    // in "25", the '2' makes the slot 2, then the '5' makes it 2 * 10 + 5 = 25.
                    address[index] *= 10;
                    address[index] += currChar - '0';
                }
            }

            if (!isValid)
            {
                // On any error, the partly parsed slots are cleared, so a caller gets either a
                // full parse or four zeros.
                for (int count = 0; count < 4; count++) address[count] = 0;
            }

            return address;
        }

        private static bool IsInt(char ch)
        {
            if (ch >= '0' && ch <= '9') return true;
            return false;
        }

        /// <summary>
        /// Sends one SendPrices call per hose, up to NUM_OF_HOSES and at most 4, each with a fixed
        /// cash and credit price. The same struct is reused, since each call receives its own copy.
        /// </summary>
        private static void SendPricesFunc(int pNum)
        {

            price_struct price = new price_struct();

            price.pumpNum = pNum;
            price.hoseNum = 1;
            price.CashPPG = 1111.0;
            price.CreditPPG = 2222.0;

            SendPrices(price);

            if (NUM_OF_HOSES > 1)
            {
                price.pumpNum = pNum;
                price.hoseNum = 2;
                price.CashPPG = 3333.0;
                price.CreditPPG = 4444.0;

                SendPrices(price);
            }

            if (NUM_OF_HOSES > 2)
            {
                price.pumpNum = pNum;
                price.hoseNum = 3;
                price.CashPPG = 5555.0;
                price.CreditPPG = 6666.0;

                SendPrices(price);
            }


            if (NUM_OF_HOSES > 3)
            {
                price.pumpNum = pNum;
                price.hoseNum = 4;
                price.CashPPG = 7777.0;
                price.CreditPPG = 8888.0;

                SendPrices(price);
            }

        }

        /// <summary>
        /// Same hose-by-hose sequence as SendPricesFunc, but with a second set of fixed prices, so
        /// keys '1' and '2' can switch between two known price sets.
        /// </summary>
        private static void SendPricesFunc2(int pNum)
        {

            price_struct price = new price_struct();

            price.pumpNum = pNum;
            price.hoseNum = 1;
            price.CashPPG = 1234.0;
            price.CreditPPG = 2345.0;

            SendPrices(price);

            if (NUM_OF_HOSES > 1)
            {
                price.pumpNum = pNum;
                price.hoseNum = 2;
                price.CashPPG = 3456.0;
                price.CreditPPG = 4567.0;

                SendPrices(price);
            }

            if (NUM_OF_HOSES > 2)
            {
                price.pumpNum = pNum;
                price.hoseNum = 3;
                price.CashPPG = 5678.0;
                price.CreditPPG = 6789.0;

                SendPrices(price);
            }


            if (NUM_OF_HOSES > 3)
            {
                price.pumpNum = pNum;
                price.hoseNum = 4;
                price.CashPPG = 7890.0;
                price.CreditPPG = 8901.0;

                SendPrices(price);
            }

        }

        /// <summary>
        /// Fill-up sends MOP_FILLUP with both presets at 0. Otherwise it sends MOP_DOLLAR with
        /// DolPreset set to dol and VolPreset at 0. Hose lock and MHLFlag are always 0.
        /// </summary>
        private static void DoAuth(int pNum, int hNum, bool isFillup, bool isCredit, uint dol)
        {
            auth_struct auth = new auth_struct();

            auth.pumpNum = pNum;
            auth.hoseNum = hNum;
            auth.IsHoseLock = 0; //does not support hose lock
            auth.MHLFlag = 0;

            if (isFillup)
            {
                auth.MOP = (int)MOP_t.MOP_FILLUP;
                auth.DolPreset = 0.0;
                auth.VolPreset = 0.0;
            }
            else
            {
                auth.MOP = (int)MOP_t.MOP_DOLLAR;
                auth.DolPreset = dol;
                auth.VolPreset = 0.0;
            }

            if (isCredit) auth.tier = (int)TIER_t.TIER_CREDIT;
            else auth.tier = (int)TIER_t.TIER_CASH;

            SendAuth(auth);
        }

        private static void DoPayout(int pNum)  // payout
        {
            PayoutSale(pNum);
        }

        /// <summary>
        /// Only pumpNumber is set before the call. The library fills the rest, and each field is
        /// printed as its raw int value.
        /// </summary>
        private static void GetStatus(int pNum)  // status
        {
            pump_status_struct status = new pump_status_struct();
            string message = string.Empty;

            status.pumpNumber = pNum;

            GetPumpStatus(ref status);


            message = string.Format("Pump #{0} Status:\n", status.pumpNumber);
            message += string.Format("\nExists: {0}", status.pump_exists);

            message += string.Format("\nOff Hook: {0}", status.off_hook);

            message += string.Format("\nLogged On: {0}", status.logged_on);
            message += string.Format("\nArmed: {0}", status.armed);

            message += string.Format("\nAuthorized: {0}", status.auth_sent);
            message += string.Format("\nSale Complete: {0}", status.sale_complete);

            message += string.Format("\nFlowing: {0}", status.flowing);
            message += string.Format("\nDrive Away: {0}", status.drive_away);
            message += string.Format("\nStopped: {0}", status.stopped);

            message += string.Format("\nCustomer Made Selection: {0}", status.customer_made_selection);
            message += string.Format("\nHose Handle: {0}", status.hose_handle);

            Console.WriteLine(message);
        }

        /// <summary>
        /// Requests the sale for pNum through a ref struct that the library fills. The MOP field
        /// holds the sale's tier: TIER_CREDIT is shown as CREDIT, any other tier as CASH.
        /// </summary>
        private static void SaleInfoFunc(int pNum)
        {
            sale_struct sale = new sale_struct();
            string message = string.Empty;

            // pumpNum is the only input. Every field printed afterwards, including pumpNum, is
            // what the library left in the struct.
            sale.pumpNum = pNum;

            GetSaleInfo(ref sale);

            message = "Sale Info:\n";
            message += string.Format("\nPump Number: {0}", sale.pumpNum);
            message += string.Format("\nHose Number: {0}", sale.hose);
            // The label printed comes from the MOP field, which holds the tier, so it shows how
            // the sale was paid.
            if (sale.MOP == (int)TIER_t.TIER_CREDIT)
                message += "\nMOP: CREDIT";
            else message += "\nMOP: CASH";
            // PPU and Preset are printed as raw ints, and the dollar and volume as doubles,
            // exactly as the library returned them.
            message += string.Format("\nPPU: {0}", sale.salePPU);
            message += string.Format("\nPreset: {0}", sale.salePreset);
            message += string.Format("\nSale Dollar: {0}", sale.saleDollar);
            message += string.Format("\nSale Volume: {0}", sale.saleVolume);

            Console.WriteLine(message);
        }

        /// <summary>
        /// Sends pump and hose as inputs in the ref struct, then prints the three totals and a
        /// label for totalsType. The totals are printed as raw integers.
        /// </summary>
        private static void GetTotals(int pNum, int hNum)
        {
            pump_totals_struct totals = new pump_totals_struct();
            string message = string.Empty;
            string typeText = string.Empty;

            totals.pumpNumber = pNum;
            totals.hoseNumber = hNum;

            GetPumpTotals(ref totals);

            message = string.Format("Pump #{0}, Hose #{1} Totals:\n", totals.pumpNumber, totals.hoseNumber);
            message += string.Format("\nVolume: {0}", totals.VolTotals);
            message += string.Format("\nCredit: {0}", totals.CreditTotals);
            message += string.Format("\nCash: {0}", totals.CashTotals);

            // The cases compare against character codes, not small numbers. For example, a
            // totalsType of 50 matches '2' and prints "Money Totals Only (2)". A value of 2
            // matches no case and prints "Unknown" with a control character.
            switch (totals.totalsType)
            {
                case '0':
                    typeText = "Totals Not Available";
                    break;
                case '1':
                    typeText = "Pump Busy";
                    break;
                case '2':
                    typeText = "Money Totals Only";
                    break;
                case '3':
                    typeText = "Cash/Chredit Totals";
                    break;
                default:
                    typeText = "Unknown";
                    break;

            }

            // Casting to char prints the code as the character the cases matched on, such as 3 for
            // 51.
            message += string.Format("\nTotals Type: {0} ({1})", typeText, (char)totals.totalsType);

            Console.WriteLine(message);

        }

        /// <summary>
        /// Forwards only the pump number; the library call returns nothing to report.
        /// </summary>
        private static void DoStop(int pNum)  // stop
        {
            StopPump(pNum);
        }

        private static void DoResume(int pNum)  // resume
        {
            ResumePump(pNum);

        }

    }
}
