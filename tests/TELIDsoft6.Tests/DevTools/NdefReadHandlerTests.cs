/*
 * Runs the NDEF read handler end to end over an InterfaceControl whose serial port is replaced by
 * a scripted iID3000 reader holding a Type 5 tag, and checks the payloads of the message it
 * reports.
 */
using System.Linq;
using System.Threading;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.Communication.InterfaceControl.ExtraHandlers;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using Xunit;

namespace TELIDsoft6.Tests.DevTools
{
    public class NdefReadHandlerTests
    {
        [Fact]
        public void ReadHandler_ReadsTheNdefMessage_OfAType5Tag()
        {
            byte[] memory = TagDataTests.Type5Memory();
            byte[] tagUid = { 0x11, 0x22, 0x33, 0x44, 0x55, 0x01, 0x04, 0xE0 };
            // Block reads return four bytes starting at p[0] times four, so block 3 gives memory
            // bytes 12 to 15; any command not listed gets status 00 with no data.
            FakeReaderPort port = new FakeReaderPort
            {
                Answer = (cmd, p) => cmd switch
                {
                    0xC8 => ((byte)0x26, new byte[0]),                                  // no ISO 14443A tag
                    0x20 => ((byte)0x00, tagUid),                                       // ISO 15693 tag found
                    0x41 => ((byte)0x00, memory.Skip(p[0] * 4).Take(4).ToArray()),      // read single block
                    _ => ((byte)0x00, new byte[0])
                }
            };
            InterfaceControl reader = new InterfaceControl(new ReaderConnectionSettings { PortType = (byte)ReaderConnectionSettings.PORT_TYPE.COM });
            // Swapped in before OpenPort, so OpenPort opens the fake port.
            port.PlugInto(reader);
            Assert.True(reader.OpenPort());

            NdefMessageTlv read = null;
            using ManualResetEventSlim done = new ManualResetEventSlim();
            IntControlHandler_NDEF_Read handler = new IntControlHandler_NDEF_Read(reader);
            handler.NdefMessageRead += (s, message) => { read = message; done.Set(); };
            reader.StartCommunicationThread(false);
            handler.StartReading();

            bool finished = done.Wait(15000);
            // Disposed before the asserts, so the communication thread stops even when the wait
            // times out after 15 s and read is still null.
            reader.Dispose();

            Assert.True(finished);
            Assert.Equal(new[] { "abc", "\u0001\u0002" }, read.GetRecords().Select(r => r.GetPayloadString()).ToArray());
        }
    }
}
