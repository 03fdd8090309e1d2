using System;
using System.Text;
using System.IO.Pipes;

namespace Jalbevio.Development.Utils
{
    /// <summary>
    /// This class, along with the monitor support class "MonitorServer"
    /// are used to provide a rudimentary monitor to show the progress 
    /// of an E4ProgrammerLib in progress.
    /// Update the status of the process through its various operations.
    /// </summary>
    public class MonitorClient
    {
        private string _pipeName;                   //name of the output pipe
        /// <summary>
        /// Each message opens its own connection, so a monitor that is absent costs up to this many
        /// milliseconds per message.
        /// </summary>
        private int _timeOutMS;                     //pipe conection timeout (there's no monitor there at all!)

        public MonitorClient(string pipeName, int timeOutMS)
        {
            _pipeName = pipeName;
            _timeOutMS = timeOutMS;
        }

        public void SendHeading(string content)
        {
            SendCodedMessage("<HEADING>", content);
        }

        public void SendStatus(string content)
        {
            SendCodedMessage("<STATUS>", content);
        }

        public void SendWarning(string content)
        {
            SendCodedMessage("<WARNING>", content);
        }

        public void SendError(string content)
        {
            SendCodedMessage("<ERROR>", content);
        }

        public void SendDoneOK(string content)
        {
            SendCodedMessage("<DONE>", content);
        }

        public void SendDoneFailed(string content)
        {
            SendCodedMessage("<FAILED>", content);
        }

        /// <summary>
        /// The token is prefixed directly to the text with no separator, e.g. "&lt;STATUS&gt;" +
        /// "Erasing" gives "&lt;STATUS&gt;Erasing".
        /// </summary>
        private void SendCodedMessage(string token, string content)
        {
            string message = token + content;
            Send(message);
        }

        /// <summary>
        /// Every message opens a new pipe. True only means the connect succeeded and the write
        /// began; the result of the write is not known here.
        /// </summary>
        private bool Send(string message)
        {
            bool sendOk = false;

            try
            {
                NamedPipeClientStream pipe;

                pipe = new NamedPipeClientStream(
                    ".", _pipeName,
                    PipeDirection.Out, PipeOptions.Asynchronous);

                pipe.Connect(_timeOutMS);

                byte[] buffer = Encoding.UTF8.GetBytes(message);

                // Asynchronously send message from byte-array
                pipe.BeginWrite(buffer, 0, buffer.Length, new AsyncCallback(AsyncSend), pipe);
                sendOk = true;
            }
            catch (Exception)
            {
                ;
            }
            return sendOk;
        }

        private void AsyncSend(IAsyncResult iar)
        {
            try
            {
                // Transception of byte-array complete
                // close everything
                NamedPipeClientStream pipeStream =
                    (NamedPipeClientStream)iar.AsyncState;
                // EndWrite must be called before Close to finish the asynchronous write; any write
                // error is swallowed below.
                pipeStream.EndWrite(iar);
                pipeStream.Flush();
                pipeStream.Close();
                pipeStream.Dispose();
            }
            catch (Exception)
            {
                ;
            }
        }
    }
}
