/*
 * Builds three sample forces and has CommentForces add a symbol and comment to each from the file
 * named by the first argument, then prints them. It then buffers all of standard input and reads
 * those bytes twice: frame by frame, and as one joined payload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Framing;
using Sharp7;

namespace Example
{
    /// <summary>
    /// Names a few forces from the symbol file given as the first argument, then reads framed
    /// bytes from standard input and prints each frame and the joined message.
    /// </summary>
    internal static class Program
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Main(string[] args)
        {
            List<ForceJob> forces = new List<ForceJob>
            {
                new ForceJob { ForceType = "M", ByteAdress = 10, BitAdress = 3, ForceValue = 1 },
                new ForceJob { ForceType = "MB", ByteAdress = 20, ForceValue = 120 },
                new ForceJob { ForceType = "Q", ByteAdress = 4, BitAdress = 0, ForceValue = 0 },
            };
            foreach (ForceJob force in new CommentForces().AddForceComments(args[0], forces))
                Console.WriteLine("{0} = {1}: {2} ({3})", force.FullAdress, force.ForceValue, force.Symbol, force.Comment);

            // Standard input is copied whole into memory because it can be read only once, while
            // the same bytes are parsed twice below.
            MemoryStream input = new MemoryStream();
            Console.OpenStandardInput().CopyTo(input);
            byte[] bytes = input.ToArray();

            MemoryStream frames = new MemoryStream(bytes);
            FrameCodec.Frame frame;
            while ((frame = FrameCodec.Frame.ReadFrame(frames)) != null)
                Console.WriteLine(frame);

            // A new MemoryStream over the same array starts again at byte 0, because frames is
            // already at its end; a null result is printed as a closed stream.
            byte[] message = FrameCodec.FrameStreamReader.ReadAllPayload(new MemoryStream(bytes));
            Console.WriteLine(message == null ? "The stream is closed." : "Message: " + Encoding.UTF8.GetString(message));
        }
    }
}
