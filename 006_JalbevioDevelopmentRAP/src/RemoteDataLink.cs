/*
 * Sets the contract a data link meets: open, close, send bytes with an optional checksum, and
 * register message handlers and byte monitors.
 */
namespace Jalbevio.Development.RAP
{
	public interface RemoteDataLink
	{
		bool Open();
		void Close();
		bool SendData(byte[] toSend, bool addChecksum);
		string PortName
		{
			get;			
			set;
		}
		int BaudRate
		{
			get;			
			set;
		}
		void AddMessageHandler(MessageHandler handler);
		void AddInputMonitor(MonitorInput inputMon);
		void AddOutputMonitor(MonitorOutput outputMon);
	}

}
