using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.RAP;
using Jalbevio.Stubs;
using Xunit;

namespace Jalbevio.Tests
{
    /// <summary>The RAP client (006) with 002/003, through HidDataLink's endpoint route to the stand-in instrument.</summary>
    public class RapClientTests
    {
        /// <summary>
        /// Started once when the class is first used; every test talks to this same instrument.
        /// </summary>
        static readonly Instrument Pipette = StartInstrument();

        static Instrument StartInstrument()
        {
            Instrument instrument = new Instrument("1.0.4.1968", 128) { Log = null };
            instrument.Start(0);
            return instrument;
        }

        static ClientConnection Connect(int port)
        {
            ClientConnection cc = new ClientConnection(new HidDataLink(0xEB8, 0x3202));
            // The TCP prefix makes HidDataLink open a socket to this host and port instead of a
            // USB device.
            cc.DeviceName = HidDataLink.TCP_PREFIX + "127.0.0.1:" + port;
            Assert.True(cc.Connect());
            return cc;
        }

        [Fact]
        public void LongUnicodePromptArrivesAsSentAndIsAnswered()
        {
            string text = "Grüße, \"5 µl\" " + new string('x', 286);
            new UIMethods(Connect(Pipette.Port)).UI_Prompt("Hdr", text, 0, 1, 2);
            string[] f = Instrument.SplitFields(Pipette.Requests.Last());
            Assert.Matches("^CIM:[0-9]$", f[0]);
            Assert.Equal(new[] { "UI_Prompt", "Hdr", "0", "1", "2" }, new[] { f[1], f[2], f[4], f[5], f[6] });
            Assert.Equal(text, Regex.Replace(f[3], @"\\u([0-9a-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString()));
        }

        [Fact]
        public void TransactionStatusTellsWrongFieldCountAndNoReply()
        {
            // The instrument answers this command with a single field, which is too few for a
            // reply, so the transaction returns ERR_BAD_FIELD_COUNT.
            Pipette.ImAnswers["OneField"] = args => new[] { "0" };
            ClientConnection cc = Connect(Pipette.Port);
            MsgBuilder mb = new MsgBuilder();
            string[] resp = null;
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("OneField");
            Assert.Equal(ClientConnection.ERR_BAD_FIELD_COUNT, (int)cc.ProcessCommandTransaction(mb.GetBytes(), ref resp, 3));

            // This listener accepts the connection but never answers, so the client gets no reply
            // and goes offline.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            ClientConnection mute = Connect(((IPEndPoint)silent.LocalEndpoint).Port);
            mb.StartCommandMsg("XR", mute.NextMsgNumber());
            Assert.Equal(ClientConnection.ERR_NO_REPLY, (int)mute.ProcessCommandTransaction(mb.GetBytes(), ref resp, 3));
            Assert.False(mute.IsOnline);
            silent.Stop();
        }

        [Fact]
        public void DefinitionsLoadAndAGroupWriteReadsBack()
        {
            ClientConnection cc = Connect(Pipette.Port);
            RemoteDataClient rdc = new RemoteDataClient(cc);
            Assert.True(rdc.LoadRemoteDefs(true));
            Assert.Equal("1.0.4.1968", rdc.GetLastVersionStr());

            SetupData setup = new SetupData(rdc);
            setup.Relink();
            setup.usSoundLevel = 7;
            setup.usBrightness = -3;
            setup.UpdateAll();
            Assert.Equal("7", Pipette.GetValue("usr.sndLvl"));
            setup.usSoundLevel = 0;
            // The local value was cleared to 0 first, so reading back 7 shows the value came from
            // the instrument.
            setup.RefreshAll();
            Assert.Equal(7, setup.usSoundLevel);
            Assert.Equal(-3, setup.usBrightness);

            setup.usSoundLevel = 4;     // a write that fails on a pulled cable goes with the next one
            Pipette.DropClients();
            Assert.Throws<RapException>(() => setup.UpdateAll());
            // After reconnecting, the pending sound level of 4 is written with the next UpdateAll.
            Assert.True(cc.Connect());
            setup.UpdateAll();
            Assert.Equal("4", Pipette.GetValue("usr.sndLvl"));
        }
    }
}
