using System;





namespace Jalbevio.Development.dfuLib
{
	/// <summary>
	/// Class for receiving dfu status updates.
	/// </summary>
	public class DfuInfoEventArgs : EventArgs
	{
		/// <summary>
		/// Read-only fields, so handlers cannot change the update they receive.
		/// </summary>
		public readonly string infoMsg;
		public readonly int percent;
		public readonly DFUThreadContext context;

		/// <summary>
		/// constructor
		/// </summary>
		public DfuInfoEventArgs(string msg, ref DFUThreadContext ctx)
		{
			infoMsg = msg;
			// The percentage is taken from the context when the event is created.
			percent = ctx.Percent;
			context = ctx;
		}
	}
}
