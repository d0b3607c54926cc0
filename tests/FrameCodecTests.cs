/*
 * Tests FrameCodec on raw frames built in memory: Frame makes one packet, and Message joins three
 * packets into a split greeting. ReadFrame is checked field by field and for its null,
 * empty-payload and exception cases. ReadAllPayload and its async form are fed through
 * OneByteStream, so frames that arrive in pieces must still be joined.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Framing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Reads frames that the tests build as bytes, through FrameCodec as a caller uses it.
    /// </summary>
    public class FrameCodecTests
    {
        /// <summary>
        /// One packet: the 4-byte header, then version, kind, sequence byte and payload.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] Frame(byte version, byte kind, byte sequence, string payload)
        {
            byte[] body = new byte[] { version, kind, sequence }.Concat(payload.Select(c => (byte)c)).ToArray();
            // The length counts the 4 header bytes too. For example, Frame(3, 240, 0x85, "AB") has
            // a 5-byte body, so the length is 9 and the header is 3, 0, 0, 9, high byte first.
            int length = body.Length + 4;
            return new byte[] { 3, 0, (byte)(length >> 8), (byte)length }.Concat(body).ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] Message()
        {
            // Sequence bytes 0x00, 0x01 and 0x82 number the parts 0, 1 and 2, and only the last
            // part has the high bit set, just as 0x85 gives Sequence 5 with IsLast true.
            return Frame(3, 240, 0x00, "Hel").Concat(Frame(3, 240, 0x01, "lo, ")).Concat(Frame(3, 240, 0x82, "world")).ToArray();
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadFrameGivesTheFieldsOfADataFrame()
        {
            FrameCodec.Frame frame = FrameCodec.Frame.ReadFrame(new MemoryStream(Frame(3, 240, 0x85, "AB")));

            Assert.Equal(3, frame.Version);
            Assert.Equal(240, frame.Kind);
            Assert.Equal(5, frame.Sequence);
            Assert.True(frame.IsLast);
            Assert.Equal(new byte[] { 0x41, 0x42 }, frame.Payload);
            Assert.Equal("TpktPacketLength 3 InternalVariable1 240 InternalVariable2 5 InternalParam True BufferSpace 41-42", frame.ToString());
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadFrameRulesAndErrors()
        {
            Assert.Null(FrameCodec.Frame.ReadFrame(new MemoryStream()));

            // Kind 224 instead of 240 is expected to give an empty payload and IsLast false, even
            // though the sequence byte 0x80 has the high bit set.
            FrameCodec.Frame other = FrameCodec.Frame.ReadFrame(new MemoryStream(Frame(3, 224, 0x80, "AB")));
            Assert.Empty(other.Payload);
            Assert.False(other.IsLast);

            // Version 9 rather than 3 is expected to be rejected as invalid data.
            Assert.Throws<InvalidDataException>(() => FrameCodec.Frame.ReadFrame(new MemoryStream(Frame(9, 240, 0x80, ""))));
            byte[] cut = Frame(3, 240, 0x80, "AB");
            // Dropping the final byte leaves the body one byte short, so the read must throw
            // rather than return a partial frame.
            Assert.Throws<EndOfStreamException>(() => FrameCodec.Frame.ReadFrame(new MemoryStream(cut, 0, cut.Length - 1)));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadAllPayloadJoinsFramesHandedOverOneByteAtATime()
        {
            Assert.Equal("Hello, world"u8.ToArray(), FrameCodec.FrameStreamReader.ReadAllPayload(new OneByteStream(Message())));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ReadAllPayloadAsyncJoinsFramesHandedOverOneByteAtATime()
        {
            byte[] payload = await FrameCodec.FrameStreamReader.ReadAllPayloadAsync(new OneByteStream(Message()));

            Assert.Equal("Hello, world"u8.ToArray(), payload);
            // An empty stream yields null rather than an empty array.
            Assert.Null(await FrameCodec.FrameStreamReader.ReadAllPayloadAsync(new MemoryStream()));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadAllPayloadOnAClosedStream()
        {
            Assert.Null(FrameCodec.FrameStreamReader.ReadAllPayload(new MemoryStream()));
            // One frame without the high bit, followed by the end of the stream, must throw
            // because the message is never finished.
            Assert.Throws<EndOfStreamException>(() => FrameCodec.FrameStreamReader.ReadAllPayload(new MemoryStream(Frame(3, 240, 0x00, "Hel"))));
        }

        /// <summary>
        /// Gives at most one byte a read, as a network stream may.
        /// </summary>
        private class OneByteStream : MemoryStream
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public OneByteStream(byte[] bytes) : base(bytes)
            {
            }

            /// <summary>
            /// Both Read overloads clamp the count, so callers that use either the array form or
            /// the span form get at most one byte per call.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int Read(byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, Math.Min(count, 1));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int Read(Span<byte> buffer)
            {
                return base.Read(buffer.Slice(0, Math.Min(buffer.Length, 1)));
            }
        }
    }
}
