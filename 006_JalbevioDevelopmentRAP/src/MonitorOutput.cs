namespace Jalbevio.Development.RAP
{
	/// <summary>
	/// Prototype for function monitoring output from the data link
	/// </summary>
	public delegate void MonitorOutput(byte data);
}
