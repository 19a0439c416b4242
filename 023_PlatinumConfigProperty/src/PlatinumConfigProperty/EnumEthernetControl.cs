/*
 * Ethernet setting addresses from 1568 to 1583, one apart except that ETH_CONTINUOUS_DATA_PERIO at
 * 1572 is followed by 1574, leaving 1573 unassigned.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumEthernetControl
    {
        ETH_PROTOCOL = 1568,
        ETH_RECOGNITION_CHARACTER = 1569,
        ETH_DATA_FLOW = 1570,
        ETH_ECHO_MODE = 1571,
        ETH_CONTINUOUS_DATA_PERIO = 1572,
        ETH_DATA_FORMAT_STATUS = 1574,
        ETH_DATA_FORMAT_READING = 1575,
        ETH_DATA_FORMAT_PEAK = 1576,
        ETH_DATA_FORMAT_VALLEY = 1577,
        ETH_DATA_FORMAT_UNIT = 1578,
        ETH_LINE_FEED = 1579,
        ETH_SEPARATION_CHAR = 1580,
        ETH_DEVICE_ADDRESS = 1581,
        ETH_MODBUS_MODE = 1582,
        ETH_MODBUS_EOF = 1583
    }
}
