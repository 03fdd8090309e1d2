/*
 * Declares a callback that receives an array of RemoteDataDef entries and a count.
 */
namespace Jalbevio.Development.RAP
{
	public delegate void RemoteUpdateCallback(RemoteDataDef[] rdds, int count);
}
