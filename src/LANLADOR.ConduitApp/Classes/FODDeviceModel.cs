/*
 * Enumerates known device models; Unknown comes first, so it is the default value.
 */
namespace LANLADOR.ConduitApp.Classes
{
	public enum FodDeviceModel
	{
        Unknown,
        FS300,
        FS200,
        TS100,
        FOCIS_Lightning,
        FOCIS_Flex2
    }
}
