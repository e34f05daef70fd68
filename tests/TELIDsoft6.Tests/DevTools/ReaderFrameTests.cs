/*
 * Checks frame parsing on hand-built answers: iID3000 answers are accepted only whole with a valid
 * CRC, even after noise; iIDv4 answers only with the request's sequence number unless that check
 * is off; and PCAN frames are wrapped, unwrapped and filtered by address, with CRCs recomputed
 * after rewrites.
 */
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools;
using caltatra.DevTools.Communication.Protocols;
using Xunit;

namespace TELIDsoft6.Tests.DevTools
{
    public class ReaderFrameTests
    {
        /// <summary>
        /// iID3000 answer 01 [status] [len] [data] [CRC].
        /// </summary>
        private static byte[] Answer3000(byte _status, params byte[] _data)
        {
            // For example, Answer3000(0x00, 0x12, 0x34, 0x56) gives 01 00 03 12 34 56 and two CRC
            // bytes, eight bytes in all.
            List<byte> frame = new List<byte> { 0x01, _status, (byte)_data.Length };
            frame.AddRange(_data);
            frame.AddRange(Checksum.GetCRC16(frame.ToArray()));
            return frame.ToArray();
        }

        [Fact]
        public void Answer_Complete_Partial_Corrupted()
        {
            byte[] answer = Answer3000(0x00, 0x12, 0x34, 0x56);

            Assert.Equal(answer, ProtocolCheck.GetAnswer(answer, false, false));
            // The first five of those eight bytes are an incomplete frame, so no answer is
            // returned yet.
            Assert.Null(ProtocolCheck.GetAnswer(answer.Take(5).ToArray(), false, false));

            byte[] corrupted = (byte[])answer.Clone();
            // Flipping byte 4, the data byte 0x34, breaks the CRC.
            corrupted[4] ^= 0xFF;
            Assert.Null(ProtocolCheck.GetAnswer(corrupted, false, false));

            Assert.Equal(0, ProtocolCheck.GetResultInAnswer(answer));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, ProtocolCheck.GetDataInAnswer(answer, false));
            Assert.Equal(0x26, ProtocolCheck.GetResultInAnswer(Answer3000(0x26)));
        }

        [Fact]
        public void Answer_AfterNoise()
        {
            byte[] answer = Answer3000(0x00, 0xAA);

            // The two bytes ahead of the frame are skipped and only the frame comes back.
            Assert.Equal(answer, ProtocolCheck.GetAnswer(new byte[] { 0x3E, 0x00 }.Concat(answer).ToArray(), false, false));
        }

        [Fact]
        public void SeqNum_Increment_RecomputesCrc_AndAnswerMustCarryIt()
        {
            List<byte> request = new List<byte>(ProtocolCommands.getv4Command(0x10, new byte[] { 0x10, 0xFF }, new byte[] { 0x01 }));
            byte seqBefore = request[1];

            ProtocolCheck.IncrementSeqNum(request);

            Assert.NotEqual(seqBefore, request[1]);
            // A zero CRC over the whole request shows the CRC was recomputed for the new sequence
            // number.
            Assert.Equal(new byte[] { 0, 0 }, Checksum.GetCRC16(request.ToArray()));

            // the reader answers 02 [seq] [len] [status] [data] [CRC] with the request's sequence number
            List<byte> answer = new List<byte> { 0x02, request[1], 0x00, 0x04, 0x00, 0x77 };
            answer.AddRange(Checksum.GetCRC16(answer.ToArray()));
            Assert.Equal(answer.ToArray(), ProtocolCheck.GetAnswer(answer.ToArray(), false, false));
            Assert.Equal(new byte[] { 0x77 }, ProtocolCheck.GetDataInAnswer(answer.ToArray(), false));

            List<byte> stale = new List<byte> { 0x02, (byte)(request[1] - 1), 0x00, 0x04, 0x00, 0x77 };
            stale.AddRange(Checksum.GetCRC16(stale.ToArray()));
            Assert.Null(ProtocolCheck.GetAnswer(stale.ToArray(), false, false));
            // The second argument turns the sequence check off, so the answer one number behind is
            // then accepted.
            Assert.NotNull(ProtocolCheck.GetAnswer(stale.ToArray(), true, false));
        }

        [Fact]
        public void PCan_WrapAndUnwrap()
        {
            byte[] answer = Answer3000(0x00, 0x01, 0x02);
            // an answer to us (local 0x00000011) from the reader (remote 0x22000000)
            byte[] pcan = ProtocolCommands.getPCanCommand(0x00000011, 0x22000000, answer);

            // The first argument fills bytes 0 to 3 and the second fills bytes 4 to 7, each
            // big-endian.
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x11, 0x22, 0x00, 0x00, 0x00 }, pcan.Take(8).ToArray());
            Assert.Equal(answer, ProtocolCheckPCan.GetCommandBytes(pcan));
            Assert.Equal(answer, ProtocolCheckPCan.GetAnswer(pcan, false, false, 0x00000011, 0x22000000));
            // A first address of 0x12 does not match the frame's 0x00000011, so no answer is
            // found.
            Assert.Null(ProtocolCheckPCan.GetAnswer(pcan, false, false, 0x00000012, 0x22000000));
            Assert.Equal(new byte[] { 0x01, 0x02 }, ProtocolCheckPCan.GetDataInPCanAnswer(pcan, false));

            List<byte> request = new List<byte>(ProtocolCommands.getPCanCommand(1, 2, ProtocolCommands.getv4Command(0x10, new byte[] { 0x10 }, new byte[0])));
            ProtocolCheckPCan.Update_SeqNum_PcanAddr(request, 5, 6);
            Assert.Equal(new byte[] { 0, 0, 0, 5, 0, 0, 0, 6 }, request.Take(8).ToArray());
            // Addresses 1 and 2 have become 5 and 6, and the CRC of the wrapped v4 command still
            // checks.
            Assert.Equal(new byte[] { 0, 0 }, Checksum.GetCRC16(ProtocolCheckPCan.GetCommandBytes(request.ToArray())));
        }
    }
}
