using System;
using System.Text;

namespace Jalbevio.Development.RAP
{
    /// <summary>
    /// Builds the text payload of a RAP command: 'C', the two-letter command code, ':' and the
    /// one-digit message number, then each parameter after a ',' (for example
    /// "CIM:2,UI_Prompt,"Hdr","Text",0,0,0"). The data link adds the start character, checksum
    /// and end of frame. One builder serves many commands: StartCommandMsg begins a new message.
    /// </summary>
    public class MsgBuilder
    {
        private StringBuilder msg = new StringBuilder();

        /// <summary>
        /// Discards any earlier message and starts a command with the given code and number.
        /// </summary>
        public void StartCommandMsg(string cmd, uint msgNumber)
        {
            msg.Length = 0;
            msg.Append(ClientConnection._COMMAND_ID);
            msg.Append(cmd);
            msg.Append(TcpSocketDataLink.MN_CHAR);
            msg.Append(msgNumber);
        }

        /// <summary>
        /// Adds the text as it is.
        /// </summary>
        public void AddStringParameter(string parm)
        {
            msg.Append(TcpSocketDataLink.FS_CHAR);
            msg.Append(parm);
        }

        /// <summary>
        /// Adds the text between string delimiters, each delimiter inside it doubled, the form
        /// that ClientConnection's UnpackStringField reads back.
        /// </summary>
        public void AddPackedStringParameter(string parm)
        {
            string sd = TcpSocketDataLink.SD_CHAR.ToString();
            msg.Append(TcpSocketDataLink.FS_CHAR);
            msg.Append(sd);
            msg.Append(parm.Replace(sd, sd + sd));
            msg.Append(sd);
        }

        /// <summary>
        /// Adds the text packed, with every character outside printable ASCII written as \uXXXX,
        /// the escape the pipette methods decode in the texts they receive.
        /// </summary>
        public void AddUnicodeStringParameter(string parm)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in parm)
            {
                if (c < ' ' || c > '~')
                    escaped.AppendFormat("\\u{0:x4}", (int)c);
                else
                    escaped.Append(c);
            }
            AddPackedStringParameter(escaped.ToString());
        }

        /// <summary>
        /// The message built so far, in a new array.
        /// </summary>
        public byte[] GetBytes()
        {
            return Encoding.Default.GetBytes(msg.ToString());
        }
    }
}
