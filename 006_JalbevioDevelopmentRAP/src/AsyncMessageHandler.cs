namespace Jalbevio.Development.RAP
{
	/// <summary>
	/// Prototype for function handling input from the data link
	/// </summary>
	public delegate void AsyncMessageHandler(byte[] data, int length); 		
	public delegate void AsyncMsgReceived();
}
