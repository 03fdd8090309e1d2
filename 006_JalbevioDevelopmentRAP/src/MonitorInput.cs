namespace Jalbevio.Development.RAP
{
	/// <summary>
	/// Prototype for function monitoring input from the data link
	/// </summary>
	public delegate void MonitorInput(byte data);
}
