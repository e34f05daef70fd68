/*
 * Runs InterfaceControl over TCP against a StandInReader that serves a memory image loaded from
 * SampleTelid312.xml, and checks the command results it reports. The constructor loads the image,
 * starts the reader, points the connection at the reader's port, subscribes to
 * CommandResultChanged, and only then opens the port and starts the communication thread. Each
 * result goes into a blocking queue, and Next takes results out in the order they arrive, so every
 * test reads them in the order of its command list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.Converter;
using caltatra.DevTools.Serializer;
using ReaderStandIn;
using TELIDProtocol;
using TELIDProtocol.Communication;
using TELIDProtocol.TELID;
using Xunit;

namespace TELIDsoft6.Tests.Reader
{
    /// <summary>
    /// InterfaceControl against the stand-in reader on a free loopback port.
    /// </summary>
    public class InterfaceControlTests : IDisposable
    {
        private readonly MemContents m_telid;
        private readonly StandInReader m_standIn;
        private readonly InterfaceControl m_reader;
        /// <summary>
        /// Results are added from the event handler while the test thread waits in Next; the
        /// blocking collection lets Next wait for each result.
        /// </summary>
        private readonly BlockingCollection<CommandResultEventArgs> m_results = new BlockingCollection<CommandResultEventArgs>();

        public InterfaceControlTests()
        {
            Assert.True(XML.LoadFromXML(Path.Combine(AppContext.BaseDirectory, "SampleTelid312.xml"), out m_telid));
            m_standIn = new StandInReader(0, m_telid);
            m_reader = new InterfaceControl(new ReaderConnectionSettings
            {
                PortType = (byte)ReaderConnectionSettings.PORT_TYPE.TCP,
                RemoteIpAddr = "127.0.0.1",
                RemotePort = m_standIn.Port
            });
            // The handler is attached before the port opens, so a result raised right after start
            // still reaches the queue.
            m_reader.CommandResultChanged += (s, e) => m_results.Add(e);
            Assert.True(m_reader.OpenPort());
            Assert.True(m_reader.StartCommunicationThread(false));
        }

        public void Dispose()
        {
            m_reader.Dispose();
            m_standIn.Stop();
        }

        private CommandResultEventArgs Next()
        {
            // Waits up to 10000 ms for each result and fails with "no command result" instead of
            // hanging.
            Assert.True(m_results.TryTake(out CommandResultEventArgs e, 10000), "no command result");
            return e;
        }

        private byte[] SampleBlock(int _address)
        {
            // Single throws unless exactly one block in the sample image has this address; its hex
            // text becomes the bytes expected in a result's Data.
            return HEXString.ToByteArray(m_telid.BlockList.Single(b => b.Address == _address).DataHex);
        }

        [Fact]
        public void SearchAndBlockReads_BringTheTagsBlocks()
        {
            TelidInfo telid = TelidInfo.InitFromTelid001(4711);
            telid.SetPcPv001(0x12, 0x03, 0x00);
            // The queue holds the search result first, then the block 0 read, then the block 5
            // read, which is the order the Next calls below expect.
            List<Command> commands = new List<Command> { new Command("Search for TELID", m_reader.get3000Command(0xA1)) };
            commands.AddRange(Cmds.Get_TELID128_ReadBlock(m_reader, telid, 0, "general"));
            commands.AddRange(Cmds.Get_TELID128_ReadBlock(m_reader, telid, 5, "status"));

            m_reader.StartSendingCommands(commands);

            CommandResultEventArgs search = Next();
            Assert.Equal(("Search for TELID", 0), (search.OperationName, search.Result));
            // The first three data bytes form a big-endian 24-bit number: 4711 is bytes 0x00,
            // 0x12, 0x67, so 0*65536 + 18*256 + 103 = 4711.
            Assert.Equal(4711, search.Data[0] * 65536 + search.Data[1] * 256 + search.Data[2]);
            CommandResultEventArgs general = Next();
            Assert.True(general.CompareOK);
            Assert.Equal(SampleBlock(0), general.Data);
            Assert.Equal(SampleBlock(5), Next().Data);
        }

        [Fact]
        public void ReaderCheck_FailsTheActivationCompare()
        {
            m_reader.StartSendingCommands(Cmds.Get_ReaderDetect(m_reader));

            CommandResultEventArgs readerId = Next();
            CommandResultEventArgs activation = Next();

            Assert.Equal(("READER-ID", 0), (readerId.OperationName, readerId.Result));
            Assert.Equal(("EEPROM 0xE0", 0), (activation.OperationName, activation.Result));
            // Both commands report result 0, yet the activation read fails its compare against the
            // expected value.
            Assert.False(activation.CompareOK);
        }
    }
}
