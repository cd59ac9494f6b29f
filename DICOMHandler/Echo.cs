/*
 * Checks a DICOM peer by running one full exchange as a client: it connects over TCP, optionally
 * wrapping the stream in TLS, proposes a single presentation context for verification, sends one
 * C-ECHO-RQ in a P-DATA-TF, reads the response command and releases the association. SendEcho
 * fixes that order, and each step needs the previous answer. The private helpers build PDUs and
 * items with big-endian lengths and command elements with little-endian ones, all as byte arrays
 * joined by Concat. ReadPdu and ReadFully read the replies back. Every step is timestamped into a
 * log file that each call overwrites, and any exception becomes the returned text instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace DICOMHandler
{
    /// <summary>
    /// Verification of a DICOM application: association, C-ECHO and release over TCP (or TLS)
    /// </summary>
    public class Echo
    {
        /// <summary>
        /// DICOM application context name, sent in item 0x10 of the association request.
        /// </summary>
        private const string ApplicationContext = "1.2.840.10008.3.1.1.1";
        private const string VerificationSOPClass = "1.2.840.10008.1.1";
        private const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        private const string ImplementationClassUID = "2.25.239799561442255451209979865769463855988";
        /// <summary>
        /// Only one presentation context is proposed, so the accept is searched for this ID alone,
        /// and every PDV sent and expected carries it.
        /// </summary>
        private const byte ContextID = 1;

        /// <summary>
        /// Sends a C-ECHO to calledAE at host:port and writes each step to logPath
        /// </summary>
        /// <param name="timeout">Seconds to wait for the connection and for each answer</param>
        /// <param name="certSubject">Subject name of the client certificate for TLS (store My of
        /// the current user or the local machine)</param>
        /// <returns>"" on success, else the error</returns>
        public static string SendEcho(string logPath, string callingAE, string calledAE, string host, ushort port, int timeout, bool tls, string certSubject)
        {
            // Passing false for append truncates the log, so the file holds only the latest echo.
            using (StreamWriter log = new StreamWriter(logPath, false))
            {
                Action<string> Log = text => log.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text);
                try
                {
                    Log("C-ECHO from '" + callingAE + "' to '" + calledAE + "' at " + host + ":" + port + (tls ? " over TLS" : ""));
                    using (TcpClient client = new TcpClient())
                    {
                        // Wait returns false when the timeout passes first. A refused or failed
                        // connect makes Wait throw an AggregateException, which GetBaseException
                        // below unwraps to the socket's own message.
                        if (!client.ConnectAsync(host, port).Wait(timeout * 1000))
                            throw new TimeoutException("No connection to " + host + ":" + port + " within " + timeout + " s");
                        // These timeouts govern every later read and write. A reply slower than
                        // timeout seconds makes Read throw an IOException, which ends the echo
                        // through the catch below.
                        client.ReceiveTimeout = client.SendTimeout = timeout * 1000;
                        Stream stream = client.GetStream();
                        // TLS must wrap the stream before the first PDU, because every later read
                        // and write goes through the returned stream.
                        if (tls)
                            stream = StartTls(stream, host, certSubject, Log);

                        Log("A-ASSOCIATE-RQ");
                        WritePdu(stream, 1, AssociateRequest(callingAE, calledAE));
                        // ReadPdu strips the 6-byte header, so in an A-ASSOCIATE-RJ (type 3) the
                        // body bytes 1, 2 and 3 are the result, source and reason.
                        byte[] pdu = ReadPdu(stream, out byte type);
                        if (type == 3)
                            throw new Exception("Association rejected: " + Rejection(pdu[1], pdu[2], pdu[3]));
                        if (type != 2)
                            throw new Exception(Unexpected(type, pdu, "A-ASSOCIATE-AC"));
                        // Type 2 is the accept. It can still refuse the verification context, so
                        // the context's own result must be 0.
                        byte result = AcceptedContextResult(pdu);
                        if (result != 0)
                            throw new Exception("Verification SOP class not accepted (presentation context result " + result + ")");
                        Log("A-ASSOCIATE-AC");

                        Log("C-ECHO-RQ");
                        // Type 4 is P-DATA-TF, and the whole command fits in one PDV.
                        WritePdu(stream, 4, Pdv(EchoRequest()));
                        Dictionary<int, byte[]> rsp = ReadCommand(stream);
                        // Keys are group << 16 | element, so 0x00000100 is the command field and
                        // 0x00000900 the status. 0x8030 marks a C-ECHO-RSP.
                        if (!rsp.ContainsKey(0x00000100) || BitConverter.ToUInt16(rsp[0x00000100], 0) != 0x8030 || !rsp.ContainsKey(0x00000900))
                            throw new Exception("C-ECHO-RSP expected");
                        ushort status = BitConverter.ToUInt16(rsp[0x00000900], 0);
                        Log("C-ECHO-RSP status 0x" + status.ToString("X4"));

                        Log("A-RELEASE-RQ");
                        // An A-RELEASE-RQ (type 5) body is four reserved zero bytes.
                        WritePdu(stream, 5, new byte[4]);
                        ReadPdu(stream, out type);
                        if (type != 6)
                            throw new Exception(Unexpected(type, null, "A-RELEASE-RP"));
                        Log("A-RELEASE-RP");
                        // A failed status is raised only after the release, so the association is
                        // closed either way.
                        if (status != 0)
                            throw new Exception("C-ECHO failed with status 0x" + status.ToString("X4"));
                    }
                    Log("C-ECHO succeeded");
                    return "";
                }
                catch (Exception ex)
                {
                    // GetBaseException reaches the innermost cause, for example the socket error
                    // inside an AggregateException from Wait.
                    string error = ex.GetBaseException().Message;
                    Log("Failed: " + error);
                    return error;
                }
            }
        }

        private static Stream StartTls(Stream stream, string host, string certSubject, Action<string> Log)
        {
            // Echo only tests the connection: the peer's certificate is logged, not judged.
            SslStream ssl = new SslStream(stream, false, (sender, certificate, chain, errors) =>
            {
                // The peer certificate can be null, hence the null-conditional. The
                // SslPolicyErrors value is logged, and true accepts the certificate regardless.
                Log("Peer certificate '" + certificate?.Subject + "': " + errors);
                return true;
            });
            X509CertificateCollection certificates = new X509CertificateCollection();
            // The current user's store is searched before the local machine's, so a match from the
            // user store comes first and is the one logged.
            foreach (StoreLocation location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                X509Store store = new X509Store(StoreName.My, location);
                store.Open(OpenFlags.ReadOnly);
                // FindBySubjectName matches subjects that contain certSubject, and validOnly false
                // also admits expired or untrusted certificates.
                certificates.AddRange(store.Certificates.Find(X509FindType.FindBySubjectName, certSubject, false));
                store.Close();
            }
            Log(certificates.Count > 0 ? "Client certificate '" + certificates[0].Subject + "'" : "No client certificate '" + certSubject + "' in the stores");
            // An empty collection still runs the handshake, just without a client certificate.
            // Only TLS 1.2 is offered, and false skips the revocation check.
            ssl.AuthenticateAsClient(host, certificates, SslProtocols.Tls12, false);
            return ssl;
        }

        private static byte[] AssociateRequest(string callingAE, string calledAE)
        {
            // Body layout: protocol version 1 in two bytes, two reserved bytes, the 16-byte called
            // AE, the 16-byte calling AE and 32 reserved bytes, which makes 68 fixed bytes. Then
            // come the application context item, presentation context 0x20 (ID, three reserved
            // bytes, abstract syntax 0x30, transfer syntax 0x40) and user information 0x50
            // (maximum length 16384, implementation class UID).
            return Concat(new byte[] { 0, 1, 0, 0 }, AETitle(calledAE), AETitle(callingAE), new byte[32],
                Item(0x10, Ascii(ApplicationContext)),
                Item(0x20, new byte[] { ContextID, 0, 0, 0 }, Item(0x30, Ascii(VerificationSOPClass)), Item(0x40, Ascii(ImplicitVRLittleEndian))),
                Item(0x50, Item(0x51, BigEndian(16384, 4)), Item(0x52, Ascii(ImplementationClassUID))));
        }

        // Result of our presentation context in an A-ASSOCIATE-AC (items follow 68 fixed bytes).
        private static byte AcceptedContextResult(byte[] pdu)
        {
            // Each item has a 4-byte header with its big-endian length in bytes 2 and 3, so i
            // jumps by 4 + length. An application context item holding a 21-byte UID at 68 moves i
            // to 93.
            for (int i = 68; i + 4 <= pdu.Length; i += 4 + (pdu[i + 2] << 8 | pdu[i + 3]))
            {
                // 0x21 is an accepted-context item. Body byte 0 (i + 4) is the context ID and byte
                // 2 (i + 6) is the result, where 0 means acceptance.
                if (pdu[i] == 0x21 && pdu[i + 4] == ContextID)
                    return pdu[i + 6];
            }
            throw new Exception("A-ASSOCIATE-AC without the presentation context");
        }

        private static string Rejection(byte result, byte source, byte reason)
        {
            string text;
            // Packing source and reason into one number keys the switch. Source 1 with reason 7
            // gives 17, the unknown called AE. Sources 1, 2 and 3 keep reasons apart that share a
            // number.
            switch (source * 10 + reason)
            {
                case 12: text = "application context name not supported"; break;
                case 13: text = "calling AE title not recognized"; break;
                case 17: text = "called AE title not recognized"; break;
                case 22: text = "protocol version not supported"; break;
                case 31: text = "temporary congestion"; break;
                case 32: text = "local limit exceeded"; break;
                default: text = "no reason given"; break;
            }
            // Result 1 is permanent, and any other value is reported as transient.
            return (result == 1 ? "permanent" : "transient") + ", " + text + " (source " + source + ", reason " + reason + ")";
        }

        private static string Unexpected(byte type, byte[] pdu, string expected)
        {
            // Type 7 is an A-ABORT, whose body bytes 2 and 3 hold source and reason. A null pdu,
            // as from the release step, leaves them out.
            return type == 7 ? "Association aborted by the peer" + (pdu != null ? " (source " + pdu[2] + ", reason " + pdu[3] + ")" : "")
                : expected + " expected, PDU type " + type + " received";
        }

        // C-ECHO-RQ command set, implicit VR little endian, group length first (the UID padded to
        // an even length).
        private static byte[] EchoRequest()
        {
            // The elements are the affected SOP class UID, command field 0x0030 (C-ECHO-RQ),
            // message ID 1, and data set type 0x0101, which means no data set follows. The
            // 17-character UID plus a NUL is 18 bytes, so the elements take 26 + 10 + 10 + 10 = 56
            // bytes.
            byte[] elements = Concat(Element(0x0002, Ascii(VerificationSOPClass + "\0")), Element(0x0100, LittleEndian(0x0030)),
                Element(0x0110, LittleEndian(1)), Element(0x0800, LittleEndian(0x0101)));
            // The group length element (0000,0000) holds the byte count of the elements after it,
            // 56 here, so the command is 68 bytes.
            return Concat(Element(0x0000, BitConverter.GetBytes(elements.Length)), elements);
        }

        // P-DATA-TF content: one PDV holding the whole command (control header 3: command, last).
        private static byte[] Pdv(byte[] command)
        {
            // The PDV length counts the context ID and control header bytes after it, so a 68-byte
            // command gives 70.
            return Concat(BigEndian(command.Length + 2, 4), new byte[] { ContextID, 3 }, command);
        }

        // Reads P-DATA-TF PDUs until the last command fragment; returns its elements by tag.
        private static Dictionary<int, byte[]> ReadCommand(Stream stream)
        {
            MemoryStream command = new MemoryStream();
            bool last = false;
            while (!last)
            {
                byte[] pdu = ReadPdu(stream, out byte type);
                if (type != 4)
                    throw new Exception(Unexpected(type, pdu, "P-DATA-TF"));
                // A P-DATA-TF body holds PDV items, each made of a 4-byte big-endian length, the
                // context ID, a control header and the fragment. The loop stops when fewer than 6
                // bytes remain.
                for (int i = 0; i + 6 <= pdu.Length; )
                {
                    int length = pdu[i] << 24 | pdu[i + 1] << 16 | pdu[i + 2] << 8 | pdu[i + 3];
                    // Bit 0 of the control header marks a command fragment, and data set fragments
                    // are skipped. Bit 1 marks the last fragment, which ends the outer loop.
                    if ((pdu[i + 5] & 1) == 1)
                    {
                        // The fragment is the length minus the context ID and header bytes, and
                        // fragments are appended in arrival order.
                        command.Write(pdu, i + 6, length - 2);
                        last |= (pdu[i + 5] & 2) == 2;
                    }
                    i += 4 + length;
                }
            }
            byte[] data = command.ToArray();
            Dictionary<int, byte[]> elements = new Dictionary<int, byte[]>();
            // The reassembled command is read as implicit VR little endian: group, element, a
            // 4-byte length, then the value. A repeated tag keeps the later value, and Take clips
            // a value that runs past the end.
            for (int i = 0; i + 8 <= data.Length; )
            {
                int length = BitConverter.ToInt32(data, i + 4);
                elements[BitConverter.ToUInt16(data, i) << 16 | BitConverter.ToUInt16(data, i + 2)] = data.Skip(i + 8).Take(length).ToArray();
                i += 8 + length;
            }
            return elements;
        }

        private static void WritePdu(Stream stream, byte type, byte[] body)
        {
            // The 6-byte PDU header is the type, a reserved byte and the body length as four
            // big-endian bytes.
            byte[] pdu = Concat(new byte[] { type, 0 }, BigEndian(body.Length, 4), body);
            stream.Write(pdu, 0, pdu.Length);
            stream.Flush();
        }

        private static byte[] ReadPdu(Stream stream, out byte type)
        {
            byte[] header = ReadFully(stream, 6);
            type = header[0];
            // The body length comes from header bytes 2 to 5, so the next read takes exactly one
            // PDU body and leaves any following PDU on the stream.
            return ReadFully(stream, header[2] << 24 | header[3] << 16 | header[4] << 8 | header[5]);
        }

        private static byte[] ReadFully(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                // Read returning 0 means the peer closed the stream, and the loop would otherwise
                // never finish.
                if (n == 0)
                    throw new EndOfStreamException("The peer closed the connection");
            }
            return buffer;
        }

        private static byte[] Item(byte type, params byte[][] content)
        {
            byte[] body = Concat(content);
            // The contents are concatenated before the header is made, so nested items such as
            // 0x30 inside 0x20 end up within their parent's 2-byte length.
            return Concat(new byte[] { type, 0 }, BigEndian(body.Length, 2), body);
        }

        private static byte[] Element(ushort element, byte[] value)
        {
            return Concat(LittleEndian(0), LittleEndian(element), BitConverter.GetBytes(value.Length), value);
        }

        private static byte[] AETitle(string title)
        {
            // AE titles are fixed 16-byte fields: shorter titles are padded with spaces, longer
            // ones cut off.
            return Encoding.ASCII.GetBytes(title.PadRight(16).Substring(0, 16));
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static byte[] LittleEndian(ushort value)
        {
            return BitConverter.GetBytes(value);
        }

        private static byte[] BigEndian(int value, int size)
        {
            // Byte k takes the bits shifted down by 8 * (size - 1 - k), most significant first.
            // 16384 in four bytes becomes 00 00 40 00.
            return Enumerable.Range(0, size).Select(k => (byte)(value >> 8 * (size - 1 - k))).ToArray();
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
