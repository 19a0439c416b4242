using System;
using System.Linq;

namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// Addresses are fixed by the device map, and each one is spaced by its value width. The U16
    /// counters sit 2 apart from 0xEFD0. The U32 DEVICE_ID at 0xEFE8 covers 0xEFE8-0xEFEB, so
    /// FW_VERSION starts at 0xEFEC. Renumbering a member points reads at a different register.
    /// </summary>
    public enum SS_Interface_Registers
    {
        /// <summary>
        /// U16 - Read Error Counter, zero during boot/read
        /// </summary>
        READ_ERRORS = 0xEFD0,

        /// <summary>
        /// U16 - Write Error Counter, zero during boot/read
        /// </summary>
        WRITE_ERRORS = 0xEFD2,

        /// <summary>
        /// U16 - Indirect Error Counter, zero during boot/read
        /// </summary>
        INDIRECT_ERRORS = 0xEFD4,

        /// <summary>
        /// U16 - Read retry counter number of read retries, zero during boot/read
        /// </summary>
        READ_RETRY = 0xEFD6,

        /// <summary>
        /// U16 - Write retry counter number of write retries, zero during boot/read
        /// </summary>
        WRITE_RETRY = 0xEFD8,

        /// <summary>
        /// Number of read cycles
        /// </summary>
        READ_CYCLES = 0xEFDA,

        /// <summary>
        /// Number of write cycles
        /// </summary>
        WRITE_CYCLES = 0xEFDC,


        /// <summary>
        /// U32 Device ID copy from index registers
        /// </summary>
        DEVICE_ID = 0xEFE8,

        /// <summary>
        /// U16 - copy of version from Index Register
        /// </summary>
        FW_VERSION = 0xEFEC,

        /// <summary>
        /// U16 - copy of the hardware version from Index Register
        /// </summary>
        HW_VERSION = 0xEFEE,

        /// <summary>
        /// U8 - Base device type:
        /// 1 = ED module,
        /// more device types here
        /// </summary>
        DEVICE_TYPE = 0xEFF0,

        /// <summary>
        /// U8 performs immediate system control functions
        /// bit 0 = 1 - performs factory reset
        /// bit 1 = 1 - performs device reset
        /// bit 2 = 1 - clears statistical counters only.
        /// </summary>
        SYSTEM_CONTROL = 0xEFF1,

        
        /// <summary>
        /// U8 I2C Slave address - reserved for internal I2C bus management
        /// </summary>
        I2C_ADDRESS = 0xEFF2,

        /// <summary>
        /// U8 - I2C bus speed in Kbps.
        /// Min = 1; Max 255 Default = 10 Kbps
        /// </summary>
        I2C_SPEED = 0xEFF3,


        /// <summary>
        /// U8 - Serial port configuration
        /// In general format is NN_PPP_MM - NN specifies 
        /// speed - one of the values below
        /// PPP specifies Parity - ODD/EVEN/NONE
        /// MM specifies stop bits - One or Two
        /// 
        /// Speed Selectors - general values.  Not all supported/allowed for all devices
        ///  VALUE - YY SPEED
        ///  01 - Quad Modbus
        ///  02 - 4800 bps
        ///  03 - 9600 bps
        ///  04 - 19200 bps
        ///  05 - 38400 bps
        ///  06 - 57600 bps
        ///  07 - 115200 bps
        ///  08 - 230400 bps
        /// </summary>
        SERIAL_CONFIG = 0xEFF4,

        /// <summary>
        /// U8 - Modbus address.
        /// </summary>
        MODBUS_ADDRESS = 0xEFF5,

        /// <summary>
        /// U8 - modbus address range.
        /// 0 = full modbus address range of 0x01 to 0xff is enabled subject to other switches.
        /// 1 = no change to modbus address.
        /// 0x20 - 0x5F = range of addresses 0x20 to 0x5f if enabled subject to other switches.
        /// 0x61 - 0xff = range of addreses 0x61 to 0xff if enabled subject to other switches.
        /// </summary>
        MODBUS_ADDR_RANGE = 0xEFF6,

        /// <summary>
        /// U8 - system status register used for IO Devices - available to firmware - not yet defined
        /// </summary>
        SYSTEM_STATUS = 0xEFF7,

        /// <summary>
        /// U16 - Manufacturing date in ???YYMMDD format
        /// </summary>
        MAN_DATE = 0xEFF8,

        /// <summary>
        /// Total number of power on hours - increments once an hour while device is powered on.
        /// </summary>
        USER_HOURS = 0xEFF9,

        /// <summary>
        /// U16 - operating time in seconds - counts up to 18 hours and resets.
        /// </summary>
        OPERATING_TIME = 0xEFFA,

        /// <summary>
        /// U16 - encoded core version number XX.YY.ZZ.NNNNN
        /// Where XX is the archtype
        /// Yy is device type
        /// Zz is architecture version
        /// NNNNN is sw version number in compact format.
        /// </summary>
        CORE_VERSION = 0xEFFC,

        /// <summary>
        /// U8 - reserved for IO Device Use.
        /// </summary>
        RESERVE_1 = 0xEFFE,

        /// <summary>
        /// U8 - modbus gateway control, 0 == no forwarding to modbus address.
        /// 1 - forward all gateway to modbus address, 0x20 - 0x5F - forward gateway /valid modbus address
        /// 
        /// </summary>
        GATEWAY_CONTROL = 0xEFFF,


    }

    /// <summary>
    /// These are single-bit flags in a ushort, combined with bitwise OR, e.g. VERBOSE_MODE |
    /// CLI_MODE_ENABLED = 0x0050. The enum has no [Flags] attribute, so ToString of a combination
    /// prints a number rather than names. The reset and clear bits here are 0x0200, 0x0400 and
    /// 0x1000, unlike bits 0-2 of the SYSTEM_CONTROL register, so values from one must not be
    /// written to the other.
    /// </summary>
    public enum SS_Interface_Control_Flags : ushort
    {
        /// <summary>
        /// Enables interrupt upon process change
        /// </summary>
        INTR_PROCESS_MODE = 0x0001,

        /// <summary>
        /// Enable interrupt upon notification
        /// </summary>
        INTR_NOTIFY_MODE = 0x0002,

        /// <summary>
        /// enable verbose mode - protocol reports
        /// register, direction, data or error received
        /// </summary>
        VERBOSE_MODE = 0x0010,

        /// <summary>
        /// Reserved to enable Hex format for verbose mode 1/NA
        /// </summary>
        HEX_FORMAT = 0x0020,

        /// <summary>
        /// Enable Command Line Interface Mode on CLI port
        /// </summary>
        CLI_MODE_ENABLED = 0x0040,

        /// <summary>
        /// performs factory reset to IO devices
        /// </summary>
        FACTORY_RESET = 0x0200,

        /// <summary>
        /// Resets the IO device - looks like an off/on cycle
        /// </summary>
        DEVICE_RESET = 0x0400,

        /// <summary>
        /// clears  the statistical counters except user hours.
        /// </summary>
        CLEAR_STATS = 0x1000,

        /// <summary>
        /// requests IO device enter bootmode
        /// </summary>
        BOOT_MODE = 0x4000,
    }

}
