// Interface to an object provided only to satisfy
// this wrapper class. This is optional, just part
// of the design intent behind the class.

namespace Jalbevio.Development.RAP
{
	/// <summary>
	/// Wraps a single value as an untyped object.
	/// </summary>
	public interface IObjectServer
	{
		object DataObjectValue
		{
			get;
			set;
		}
	}
}
