namespace Jalbevio.Development.RAP
{
	/// <summary>
	/// Prototype for function handling input from the data link
	/// </summary>
	public delegate void MessageHandler(byte[] data, int length);
}
