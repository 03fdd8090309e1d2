/*
 * Declares a callback shape that takes only an integer data identifier.
 */
namespace Jalbevio.Development.RAP
{
	public delegate void DefaultValueMethod(int dataID);
}
