/*
 * Copies bytes from streams to sockets or to other streams in fixed-size chunks, and writes
 * strings as bytes in Encoding.Default, so those bytes depend on the platform's default encoding.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace PelroBex.Util
{
	public class StreamHelper
	{
        public static void WriteStreamToSocket(Socket socket, Stream stream) { 
            byte[] buffer = new byte[1024];
            int recv = 0;
            // Seekable streams are sent from their start, others from their current position. The
            // last pass sends zero bytes, when Read returns 0.
            if(stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
            do { 
                recv = stream.Read(buffer, 0, buffer.Length);
                socket.Send(buffer, 0, recv, SocketFlags.None);
            }
            while (recv > 0);
        }

        public static void WriteStringToStream(Stream stream, string message) { 
            WriteStringToStream(stream, message, 0, message.Length);
        }

        public static void WriteStringToStream(Stream stream, string message, int start, int length) { 
            byte[] info = Encoding.Default.GetBytes(message.ToCharArray(start, length));
            stream.Write(info, 0, info.Length);
        }

        public static void StreamCopy(Stream input, Stream output)
        {         
            byte[] buffer = new byte[2048];
            int offset = 0;
            
            // Copies from the input's current position until Read returns 0, without rewinding
            // either stream or flushing the output.
            do { 
            	offset = input.Read(buffer, 0, buffer.Length);
                output.Write(buffer, 0, offset);
            }
            while(offset > 0);
        }
	}
}
