using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using System.Net.Sockets;

namespace Jalbevio.Development.RAP
{
    /// <summary>
    /// ClientManager encaptulates all the functions and modules(ClientConnection, RemoteDataClient, RemoteDataLink)
    /// to performe the connection with device
    /// It has two works:
    /// 1. All functions in RAP for loadRemoteDefs, Settings, etc are running into another thread (worked thread start in LoadDataDefs)
    /// 2. Another thread start in Timer1Tick for keepping alive packets to device
    /// 
    /// InputBuffer and OutputBuffer are thread-safe to be access since it has one-read and one-wrtie.
    /// 
    /// NOTE: it's casting as char in MonitorInputCallback and MonitorOutputCallback because
    /// these two callback is callback from RAP dll. If we are using C++ code, these two callback 
    /// will be simply used char(variables in RAP are using this type).
    /// In .NET, only string and char are using two or one two represent the character. You cannot simply use char and assigned
    /// integer number to get the character.
    /// </summary>
    public class ClientManager
    {
        const uint UPDATE_INTERVAL = 3000;
        /// <summary>
        /// Status codes are negative so they cannot be mistaken for the 0-100 percentage that
        /// GetReloadStatus returns.
        /// </summary>
        public const int CM_WORKER_INACTIVE = -1;
        public const int CM_WORKER_ACTIVE = -2;
        public const int CM_WORKER_SUCCESSFUL = -3;
        public const int CM_WORKER_FAILED = -4;
        public const int CM_RELINK_FAILED = -5;

        ClientConnection cc;
        RemoteDataClient rdc;
        RemoteDataLink dl;
        /// <summary>
        /// Ring capacities. One slot stays empty, so at most 99999 input and 9999 output characters
        /// are held.
        /// </summary>
        public const int MAX_INPUT =100000;
        public const int MAX_OUTPUT =10000;
        char[] inputBuffer;
        char[] outputBuffer;
        string deviceVersion="";
        string deviceName="";
        bool onlineMonitor;
        System.Timers.Timer timer1;
        uint receiveCount;
        Thread workerThread=null;
        int workerDefStatus=CM_WORKER_INACTIVE;
        bool forceReload;
        string settingsFilePath;
        uint propertyFlags;
        int inputCount=0;
        int inputReadPtr=0;
        int inputWritePtr=0;
        int outputCount=0;
        int outputReadPtr=0;
        int outputWritePtr=0;

        public ClientManager(ClientConnection cc, RemoteDataClient rdc)
        {
            this.cc = cc;
            this.rdc = rdc;

            inputBuffer = new char[MAX_INPUT];
            outputBuffer = new char[MAX_OUTPUT];

            dl = cc.DataLink;
            dl.AddInputMonitor(new MonitorInput(MonitorInputCallback));
            dl.AddOutputMonitor(new MonitorOutput(MonitorOutputCallback));

            timer1 = new System.Timers.Timer(UPDATE_INTERVAL);
            timer1.Elapsed += new System.Timers.ElapsedEventHandler(Timer1Tick);
                        

        }
       
        public void Shutdown()
        {
            timer1.Enabled = false;
            timer1.Dispose();
            cc.Shutdown();
        }

        
        /// <summary>
        /// Runs on a thread-pool thread. The timer is off during the tick so a slow ping cannot
        /// overlap the next tick.
        /// </summary>
        void Timer1Tick(object sender, System.Timers.ElapsedEventArgs args)
        {
            timer1.Enabled = false;
            if (onlineMonitor && cc.IsOnline)
            {
                // A ping goes out only when nothing arrived since the last tick, since any
                // received traffic shows the link is alive. With the counter at 120 at both ticks,
                // a ping is sent.
                if (cc.ReceiveCounter == receiveCount)
                {
                    cc.PingDevice(ref deviceName);
                }
                
                receiveCount = cc.ReceiveCounter;
            }
            timer1.Enabled = true;
        }

        public void EnableOnlineMonitor(bool enable)
        {
            onlineMonitor = enable;
            timer1.Enabled = enable;
            // Resets the baseline so the first tick only counts traffic received after enabling.
            receiveCount = cc.ReceiveCounter;
        }

       
        // single worker thread, call GetReloadStatus to check for progress:
        // it returns a percent value from 0-100 while the worker is active or after it succeeded,
        // otherwise CM_WORKER_INACTIVE or CM_WORKER_FAILED.
        // when you get a failed do a re-connect.
        // use only one thread to prevent any data library call to interrupt with an reload.
        public string DeviceVersion()
        {
            // Runs on the caller's thread, outside the single worker.
            deviceVersion = rdc.GetVersionStr();
            return deviceVersion;
        }

        public bool ReloadDataDefinitions(bool forceReload)
        {            
            if (workerThread == null)
            {
                this.forceReload = forceReload;
                // Set before the thread starts so GetReloadStatus reports this job's progress, not
                // the previous job's result.
                workerDefStatus = CM_WORKER_ACTIVE;
                workerThread = new Thread(LoadDataDefs);
                workerThread.Priority = ThreadPriority.BelowNormal;
                workerThread.Start();
                return true;
            }
            else
                return false;
        }

        public bool SaveSettings(string filePath, uint flags)
        {
            if (workerThread == null)
            {
                settingsFilePath = filePath;
                propertyFlags = flags;
                workerDefStatus = CM_WORKER_ACTIVE;
                workerThread = new Thread(SaveSettingsToFile);      
                workerThread.Start();
                return true;
            }
            else
                return false;
            
        }

        public bool RestoreSettings(string filePath)
        {
            if (workerThread == null )
            {
                settingsFilePath = filePath;               
                workerDefStatus = CM_WORKER_ACTIVE;
                workerThread = new Thread(RestoreSettingsFromFile);                
                workerThread.Start();
                return true;
            }
            else
                return false;
        }

        internal void LoadDataDefs()
        {               
            if (rdc.LoadRemoteDefs(forceReload))
            {
                deviceVersion = rdc.GetVersionStr();
                workerDefStatus = CM_WORKER_SUCCESSFUL;
            }
            else
            {
                workerDefStatus = CM_WORKER_FAILED;
            }
            // Cleared after the status is set. Until then ReloadDataDefinitions, SaveSettings and
            // RestoreSettings all refuse to start a job.
            workerThread = null;         
        }

        internal void SaveSettingsToFile()
        {            
            if (rdc.SaveConfiguration(settingsFilePath, propertyFlags))
                workerDefStatus = CM_WORKER_SUCCESSFUL;
            else
                workerDefStatus = CM_WORKER_FAILED;
            workerThread = null;
        }

        internal void RestoreSettingsFromFile()
        {            
            if (rdc.RestoreConfiguration(settingsFilePath))
                workerDefStatus = CM_WORKER_SUCCESSFUL;
            else
                workerDefStatus = CM_WORKER_FAILED;

            workerThread = null;
        }

        public int GetReloadStatus()
        {
            // Success is reported as the percentage, so callers never receive
            // CM_WORKER_SUCCESSFUL; only inactive and failed come back as negative codes.
            if (workerDefStatus == CM_WORKER_ACTIVE || workerDefStatus == CM_WORKER_SUCCESSFUL)
                return (int)rdc.PercentProcessed();
            else
                return workerDefStatus;          
        }

        public void MonitorInputCallback(byte data)
        {
            // The cast maps each byte 0-255 to the character with the same code, e.g. 0x41 becomes
            // 'A'.
            char c = (char)data;
            int writeptr;
            writeptr = inputWritePtr + 1;
            if (writeptr >= MAX_INPUT)
                writeptr = 0;
            // Both pointers name the last slot written or read, so equal pointers mean empty and
            // one slot always stays free. When the next slot is the read slot the buffer is full
            // and the new byte is dropped; older bytes are never overwritten.
            if (writeptr != inputReadPtr)
            {
                // The byte is stored before the write pointer moves, so the reader never sees the
                // pointer ahead of the data.
                inputBuffer[writeptr] = c;
                inputWritePtr = writeptr;
                inputCount++;
            }

        }

        public void MonitorOutputCallback(byte data)
        {
            char c = (char)data;
            int writeptr;
            writeptr = outputWritePtr + 1;
            if (writeptr >= MAX_OUTPUT)
                writeptr = 0;
            if (writeptr != outputReadPtr)
            {
                outputBuffer[writeptr] = c;
                outputWritePtr = writeptr;
                outputCount++;
            }
        }

        public bool InputAvailable()
        {
            return (inputReadPtr != inputWritePtr);
        }

        public bool OutputAvailable()
        {
            return (outputReadPtr!=outputWritePtr);
        }

        /// <summary>
        /// Advances first, then reads, because the read pointer marks the last slot consumed. data
        /// is left unchanged when false is returned.
        /// </summary>
        public bool GetMonitorInput(ref char data)
        {
            if (inputReadPtr != inputWritePtr)
            {

                inputReadPtr++;
                if (inputReadPtr >= MAX_INPUT)
                    inputReadPtr = 0;
                data = inputBuffer[inputReadPtr];
                return true;
            }

            return false;
        }

        public bool GetMonitorOutput(ref char data)
        {
            if (outputReadPtr != outputWritePtr)
            {
                outputReadPtr++;
                if (outputReadPtr >= MAX_OUTPUT)
                    outputReadPtr = 0;
                data = outputBuffer[outputReadPtr];
                return true;
            }
            return false;

        }

    }
}
