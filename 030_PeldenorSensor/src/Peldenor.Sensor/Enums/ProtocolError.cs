/*
 * Protocol errors use -1 for no response; decode errors count up from zero.
 */
namespace Peldenor.Sensor
{
    public enum ProtocolError
    {
        ERR_NONE = 0,
        NORSP_ERROR = -1
    }

    public enum DecodeError
    {
        NONE = 0,
        Invalid_Response,
        Invalid_Register,
        GENERIC_ERROR
    }
}
