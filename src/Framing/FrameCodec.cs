/*
 * Reads framed messages from a stream. Each Packet read from the stream becomes a Frame whose
 * header bytes are parsed from the packet buffer. FrameStreamReader keeps reading frames and
 * appending their payloads until a frame has its last-frame flag set. The sync and async paths are
 * parallel copies, so change them together. A packet with a ContentLength of zero or less ends
 * reading with null, and if that happens partway through a message an EndOfStreamException is
 * thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Framing
{
    /// <summary>
    /// Parses the input stream and extracts a complete message.
    /// </summary>
    internal class FrameCodec
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FrameCodec()
        {
        }

        /// <summary>
        /// A single frame read from the stream.
        /// </summary>
        public class Frame
        {
            /// <summary>
            /// Header byte 0; when it is below 2, parsing stops here and the payload stays empty.
            /// </summary>
            public byte Version;
            /// <summary>
            /// Header byte 1, read only when Version is at least 2; only the value 240 leads on to
            /// a sequence byte and a payload.
            /// </summary>
            public byte Kind;
            /// <summary>
            /// Low seven bits of header byte 2, so the range is 0 to 127; it is not consulted when
            /// payloads are joined.
            /// </summary>
            public int Sequence;
            public byte[] Payload;
            /// <summary>
            /// Top bit of header byte 2; it stays false for any frame that isn't kind 240, so such
            /// a frame never ends a message.
            /// </summary>
            public bool IsLast;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Frame(Packet part)
            {
                // Fields are read in order from the start of the packet buffer, so after the
                // header bytes the reader is positioned at the payload.
                BinaryReader reader = new BinaryReader(new MemoryStream(part.Buffer));
                Version = reader.ReadByte();
                if (Version >= 2)
                {
                    Kind = reader.ReadByte();

                    if (Kind == 240)
                    {
                        byte sequenceByte = reader.ReadByte();
                        Sequence = sequenceByte & 0x7f;
                        IsLast = (sequenceByte & 0x80) > 0;
                        // Example: ContentLength 20 and Version 2 give 20 - 2 - 4 = 14 payload
                        // bytes, read after the three header bytes.
                        int payloadLength = part.ContentLength - Version - 0x04;
                        if (payloadLength < 0)
                            throw new InvalidDataException("Frame header length exceeds packet length.");
                        Payload = reader.ReadBytes(payloadLength);
                        return;
                    }
                }

                // Reached for a Version below 2 or a Kind other than 240; the empty array keeps
                // Payload non-null for callers that read its Length.
                Payload = new byte[0];
            }

            /// <summary>
            /// Reads one frame.
            /// </summary>
            /// <param name="stream">The stream to read from.</param>
            /// <returns>If null then stream is closed.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static Frame ReadFrame(Stream stream)
            {
                Packet part = Packet.Read(stream);
                // A packet with no content ends the stream, so null is returned instead of a
                // frame.
                if (part.ContentLength <= 0)
                    return null;
                else
                    return new Frame(part);
            }

            /// <summary>
            /// Reads one frame.
            /// </summary>
            /// <param name="stream">The stream to read from.</param>
            /// <returns>If null then stream is closed.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static async Task<Frame> ReadFrameAsync(Stream stream)
            {
                Packet part = await Packet.ReadAsync(stream);
                if (part.ContentLength <= 0)
                    return null;
                else
                    return new Frame(part);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                // Prints Version, Kind, Sequence, IsLast and the payload as hyphen-separated hex
                // pairs, in that order, under the labels in the format string.
                return String.Format("TpktPacketLength {0} InternalVariable1 {1} InternalVariable2 {2} InternalParam {3} BufferSpace {4}"
                    , Version
                    , Kind
                    , Sequence
                    , IsLast
                    , BitConverter.ToString(Payload)
                    );
            }
        }

        /// <summary>
        /// Joins a message that is split over several frames; both methods return null when the
        /// stream ends before the first frame.
        /// </summary>
        public class FrameStreamReader
        {
            /// <summary>
            /// Reads frames until the last one and joins their payloads.
            /// Warning: The read from stream is synchronous.
            /// </summary>
            /// <param name="stream">The stream to read from.</param>
            /// <returns>Payload.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static byte[] ReadAllPayload(Stream stream)
            {
                Frame part = Frame.ReadFrame(stream);
                if (part == null)
                    return null;

                byte[] buffer = new byte[part.Payload.Length];
                // The stream wraps a fixed-size array and can't grow, so the array must be resized
                // before each later payload is written.
                MemoryStream memory = new MemoryStream(buffer);
                memory.Write(part.Payload, 0, part.Payload.Length);

                // Payloads are appended in the order the frames arrive; Sequence is not checked.
                while (part.IsLast == false)
                {
                    part = Frame.ReadFrame(stream);
                    if (part == null)
                        throw new EndOfStreamException("Stream closed before the last frame was received.");

                    // Array.Resize moves the data to a new array, so a new MemoryStream is built
                    // over it and the old write position is restored, because a new stream starts
                    // at 0; for example, payloads of 3 then 5 bytes give a buffer length of 8 and
                    // a position of 8.
                    Array.Resize(ref buffer, buffer.Length + part.Payload.Length);
                    long p = memory.Position;
                    memory = new MemoryStream(buffer);
                    memory.Position = p;
                    memory.Write(part.Payload, 0, part.Payload.Length);
                }

                // Position always equals the buffer length here, so this returns a copy of the
                // whole buffer.
                return buffer.Take((int)memory.Position).ToArray();
            }

            /// <summary>
            /// Reads frames until the last one and joins their payloads.
            /// </summary>
            /// <param name="stream">The stream to read from.</param>
            /// <returns>Payload.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static async Task<byte[]> ReadAllPayloadAsync(Stream stream)
            {
                // Same steps as ReadAllPayload, with each frame read awaited.
                Frame part = await Frame.ReadFrameAsync(stream);
                if (part == null)
                    return null;

                byte[] buffer = new byte[part.Payload.Length];
                MemoryStream memory = new MemoryStream(buffer);
                memory.Write(part.Payload, 0, part.Payload.Length);

                while (part.IsLast == false)
                {
                    part = await Frame.ReadFrameAsync(stream);
                    if (part == null)
                        throw new EndOfStreamException("Stream closed before the last frame was received.");

                    Array.Resize(ref buffer, buffer.Length + part.Payload.Length);
                    long p = memory.Position;
                    memory = new MemoryStream(buffer);
                    memory.Position = p;
                    memory.Write(part.Payload, 0, part.Payload.Length);
                }

                return buffer.Take((int)memory.Position).ToArray();
            }
        }
    }
}
