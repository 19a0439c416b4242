/*
 * Fixed register address tables and basic enums for the device family. Zone bases are 128
 * registers apart starting at 512, PID bases 128 apart starting at 2048, and profile bases 256
 * apart starting at 4096. SensingZone picks its PID and profile bases by zone ID.
 */
namespace Peldenor.Configuration.CN6xx
{
    public class CN6xxDef
    {
        public static ushort[] ZoneBases =
       {
            512,
            640,
            768,
            896,
            1024,
            1152,
            1280,
            1408,
            1536,
            1664,
            1792,
            1920,
        };

        /// <summary>
        /// Six entries, indexed by zone ID in SensingZone, so only IDs 0 to 5 have a PID block; for
        /// example, zone 2 starts at 2304.
        /// </summary>
        public static ushort[] PIDBases =
       {
            2048,
            2176,
            2304,
            2432,
            2560,
            2688,
        };


        /// <summary>
        /// A profile block is 256 registers wide, enough for MaxSegment × SizeOfSegment = 20 × 6 =
        /// 120 registers.
        /// </summary>
        public static ushort[] ProfileBases =
        {
            4096,
            4352,
            4608,
            4864,
            5120,
            5376,
        };

        public static ushort SensorStatusBase = (ushort)CN6xxFunctionRegisters.SYSTEM_STATUS_BASE;


        public static int MaxSegment = 20;

        public static int SizeOfSegment = 6;


    }


    public enum CN6xxModels
    {
        DP606A = 1,
        DP612A = 2,
        CN616A = 3,
    }

    public enum CN6xxSensorTypes
    {
        ThermoCouple,
        RTD2Wire,
        RTD3Wire,
        Current,
        Voltage,
    }

    public enum CN6xxSensorStatus
    {
        VALID,
        OUT_OF_RANGE_LOW,
        OUT_OF_RANGE_HIGH,
        SHORT_CIRCUIT,
        OPEN_CIRCUIT,
    }


}
