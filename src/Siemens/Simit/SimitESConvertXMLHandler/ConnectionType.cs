/*
 * Connection kinds, plus DEFAULT and NOTSUPPORTED marker values.
 */
namespace Siemens.Simit.SimitESConvertXMLHandler
{
    public enum ConnectionType
    {
        TCP,
        UDP,
        ISOonTCP,
        S7,
        S7H,
        DEFAULT,
        NOTSUPPORTED
    }
}
