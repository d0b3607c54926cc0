using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Framing
{
    /// <summary>
    /// One ISO-on-TCP packet (RFC 1006): a 4-byte header, then the body.
    /// </summary>
    internal class Packet
    {
        /// <summary>
        /// The whole packet's length from header bytes 2 and 3, the 4 header bytes included. Zero
        /// where the stream was closed before the packet started.
        /// </summary>
        public int ContentLength;

        /// <summary>
        /// The body: the packet without its 4 header bytes.
        /// </summary>
        public byte[] Buffer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Packet(byte[] header)
        {
            ContentLength = (header[2] << 8) | header[3];
            Buffer = new byte[Math.Max(0, ContentLength - 4)];
        }

        /// <summary>
        /// Reads one packet, waiting for all its pieces.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        /// <returns>The packet; ContentLength 0 if the stream is closed.</returns>
        /// <exception cref="EndOfStreamException">The stream ends inside the packet.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Packet Read(Stream stream)
        {
            byte[] header = new byte[4];
            int count = stream.Read(header, 0, header.Length);
            if (count > 0)
                stream.ReadExactly(header, count, header.Length - count);

            Packet packet = new Packet(header);
            stream.ReadExactly(packet.Buffer, 0, packet.Buffer.Length);
            return packet;
        }

        /// <summary>
        /// Reads one packet as Read does, with awaited reads.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        /// <returns>The packet; ContentLength 0 if the stream is closed.</returns>
        /// <exception cref="EndOfStreamException">The stream ends inside the packet.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<Packet> ReadAsync(Stream stream)
        {
            byte[] header = new byte[4];
            int count = await stream.ReadAsync(header, 0, header.Length);
            if (count > 0)
                await stream.ReadExactlyAsync(header, count, header.Length - count);

            Packet packet = new Packet(header);
            await stream.ReadExactlyAsync(packet.Buffer, 0, packet.Buffer.Length);
            return packet;
        }
    }
}
