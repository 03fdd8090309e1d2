/*
 * Lists the transport kinds a link can be, with NONE as its own member.
 */
namespace Jalbevio.Development.RAP
{
	public enum LinkType
	{	USB,
		BT_SERIAL,
		BT_RFCOMM,
		TCPIP,
		NONE,
	}
}
