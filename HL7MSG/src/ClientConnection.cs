/*
 * Sends and receives HL7 messages over an open TCP connection using caller-supplied frame bytes.
 * Send encodes the message, checks its length and writes it between the prefix and suffix.
 * ReadFrame gathers bytes until the suffix follows the prefix and returns what lies between them.
 * The base class works on whatever stream _stream holds, and the TLS subclass only swaps in an
 * authenticated stream, so framing and parsing are shared. ReadResponse decodes the frame with the
 * configured encoding and parses it through the ConfigurationHandler, returning null instead of
 * throwing when nothing arrives or parsing fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using IHL7;

namespace HL7MSG
{
    /// <summary>
    /// An opened connection to a remote HL7 application: sends a message framed by the MLLP
    /// prefix and suffix and reads the framed response.
    /// </summary>
    public interface IClientConnection
    {
        void SendRequest(IMessage message, byte[] prefix, byte[] suffix, int maxMessageLength, bool isUTF8);
        void SendAsXMLV2(string xml, byte[] prefix, byte[] suffix, int maxMessageLength, bool isUTF8);
        /// <summary>
        /// Returns the parsed response, or null when nothing readable arrives; receivedMessage
        /// holds the text between prefix and suffix.
        /// </summary>
        IMessage ReadResponse(ConfigurationHandler ch, byte[] prefix, byte[] suffix, out string receivedMessage);
    }

    /// <summary>
    /// MLLP over the connection's stream: the plain network stream here, an SslStream in
    /// TLSClientConnecion.
    /// </summary>
    public class MLPClientConnecion : IClientConnection
    {
        /// <summary>
        /// Every read and write goes through this stream. Each constructor, including the
        /// subclass's, must set it before first use.
        /// </summary>
        protected Stream _stream;

        public MLPClientConnecion(TcpClient client)
        {
            _stream = client.GetStream();
        }

        /// <summary>
        /// Leaves _stream null for a subclass to assign.
        /// </summary>
        protected MLPClientConnecion()
        {
        }

        public void SendRequest(IMessage message, byte[] prefix, byte[] suffix, int maxMessageLength, bool isUTF8)
        {
            Send(message.GetBytes(isUTF8), prefix, suffix, maxMessageLength);
        }

        public void SendAsXMLV2(string xml, byte[] prefix, byte[] suffix, int maxMessageLength, bool isUTF8)
        {
            // Without UTF-8 the text is encoded with Encoding.Default, the system's default
            // encoding.
            Send(isUTF8 ? Encoding.UTF8.GetBytes(xml) : Encoding.Default.GetBytes(xml), prefix, suffix, maxMessageLength);
        }

        private void Send(byte[] data, byte[] prefix, byte[] suffix, int maxMessageLength)
        {
            // A maxMessageLength of zero or less disables the limit. The limit counts the payload
            // only, not the frame bytes.
            if (maxMessageLength > 0 && data.Length > maxMessageLength)
                throw new Exception("Message length " + data.Length + " exceeds the maximum message length " + maxMessageLength);
            byte[] frame = Frame(data, prefix, suffix);
            _stream.Write(frame, 0, frame.Length);
            _stream.Flush();
        }

        public static byte[] Frame(byte[] data, byte[] prefix, byte[] suffix)
        {
            // A null prefix or suffix becomes empty and adds nothing. A 1-byte prefix and a 2-byte
            // suffix around 100 bytes give a 103-byte frame.
            prefix = prefix ?? new byte[0];
            suffix = suffix ?? new byte[0];
            byte[] frame = new byte[prefix.Length + data.Length + suffix.Length];
            prefix.CopyTo(frame, 0);
            data.CopyTo(frame, prefix.Length);
            suffix.CopyTo(frame, prefix.Length + data.Length);
            return frame;
        }

        public IMessage ReadResponse(ConfigurationHandler ch, byte[] prefix, byte[] suffix, out string receivedMessage)
        {
            receivedMessage = "";
            byte[] data = ReadFrame(_stream, prefix, suffix);
            if (data == null || data.Length == 0)
                return null;
            // The response is decoded with the handler's IsUTF8 setting, not with the flag passed
            // to Send.
            receivedMessage = ch.IsUTF8 ? Encoding.UTF8.GetString(data) : Encoding.Default.GetString(data);
            try
            {
                string appName, appFacility;
                // The version is stored in the static MsgVersion before flv creates and reads the
                // message. Both are static, so every connection shares them.
                ConfigurationHandler.MsgVersion = ch.ParseSendingApplicationData(receivedMessage, out appName, out appFacility);
                IMessage msg = ConfigurationHandler.flv.CreateMessage();
                msg.Read(receivedMessage);
                return msg;
            }
            catch (Exception ex)
            {
                // The failure is logged as event 20. receivedMessage still holds the raw text for
                // the caller.
                Logger.Error("Response could not be read", ex, 20);
                return null;
            }
        }

        /// <summary>
        /// Reads until the suffix follows the prefix (or, with no suffix, until the peer stops
        /// sending) and returns the bytes between them; null when the stream ends or times out
        /// before a whole frame came.
        /// </summary>
        public static byte[] ReadFrame(Stream stream, byte[] prefix, byte[] suffix)
        {
            prefix = prefix ?? new byte[0];
            suffix = suffix ?? new byte[0];
            List<byte> received = new List<byte>();
            byte[] buffer = new byte[4096];
            while (true)
            {
                int read;
                try
                {
                    // Read blocks until data arrives or the read timeout passes. An IOException
                    // from a timeout or reset is treated like the end of the stream.
                    read = stream.Read(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    read = 0;
                }
                if (read <= 0)
                {
                    // With no suffix, a frame can only end when the peer stops sending, so
                    // whatever arrived is the message.
                    if (suffix.Length == 0 && received.Count > 0)
                        return Unframe(received, prefix, received.Count);
                    return null;
                }
                for (int i = 0; i < read; i++)
                    received.Add(buffer[i]);
                // The prefix is searched from the start on each pass. Bytes before it are ignored,
                // and an empty prefix matches at 0.
                int start = IndexOf(received, prefix, 0);
                if (start < 0 || suffix.Length == 0)
                    continue;
                // The suffix is searched only after the prefix, so suffix bytes inside the prefix
                // cannot end the frame. Bytes after the suffix are dropped.
                int end = IndexOf(received, suffix, start + prefix.Length);
                if (end >= 0)
                    return Unframe(received, prefix, end);
            }
        }

        private static byte[] Unframe(List<byte> received, byte[] prefix, int end)
        {
            // The start is found again here, so callers pass only the end. With prefix P and
            // suffix S1 S2, the input P a b S1 S2 gives start 1 and end 3, so the result is a b.
            int start = IndexOf(received, prefix, 0) + prefix.Length;
            byte[] data = new byte[end - start];
            received.CopyTo(start, data, 0, data.Length);
            return data;
        }

        public static int IndexOf(List<byte> data, byte[] pattern, int from)
        {
            // A simple scan that tries every offset. An empty pattern matches at from, and no
            // match returns -1.
            for (int i = from; i <= data.Count - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// MLLP inside TLS: the stream is authenticated as a client through the Certificator.
    /// </summary>
    public class TLSClientConnecion : MLPClientConnecion
    {
        public TLSClientConnecion(TcpClient client, Certificator certificator, bool verifyRemoteCertificate, string remoteCertificateFileName)
        {
            // These settings are written onto the certificator passed in and stay there after the
            // handshake.
            certificator.VerifyRemoteServerCertificate = verifyRemoteCertificate;
            certificator.RemoteServerCertificateFileName = remoteCertificateFileName;
            _stream = certificator.AuthenticateAsClient(client);
        }
    }
}
