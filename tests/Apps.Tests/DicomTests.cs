/*
 * Tests DICOMHandler's conversion of DICOM files to XML and its C-ECHO client. The files are built
 * by dcmtk's dump2dcm, and the echo peers are dcmtk tools started on a free local port.
 * LoadStructure turns a file into a DICOM element whose children are named from the tag list, with
 * tag and VR attributes, and each sequence item becomes a sibling element. Peer waits until its
 * tool accepts connections, and each echo test kills its peer in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using DICOMHandler;
using Xunit;

// DICOMHandler: DICOM files to XML (through the rzdcxLib stand-in's reader) and C-ECHO, on files
// made by dcmtk's dump2dcm and against dcmtk's storescp / dcmqrscp.
public class DicomTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own folder, and Dispose removes
    /// it.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "apps_dicom_" + Guid.NewGuid().ToString("N"));

    public DicomTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// Every file made through Dicom starts with a SOP class and instance UID, which is why
    /// SOPClassUID and SOPInstanceUID lead the child lists below.
    /// </summary>
    private const string Ids = "(0008,0016) UI =SecondaryCaptureImageStorage\n(0008,0018) UI [1.2.3.4]\n";

    private string Dicom(string dump, string options)
    {
        return MakeDicom(dir, Ids + dump, options);
    }

    /// <summary>
    /// Writes a DICOM file from a dcmtk dump into Folder; returns its path
    /// </summary>
    internal static string MakeDicom(string Folder, string dump, string options)
    {
        // dump2dcm reads path.dump and writes path.dcm, with the options placed before the input
        // file.
        string path = Path.Combine(Folder, Guid.NewGuid().ToString("N"));
        File.WriteAllText(path + ".dump", dump);
        Process.Start(new ProcessStartInfo("dump2dcm", options + " " + path + ".dump " + path + ".dcm") { UseShellExecute = false }).WaitForExit();
        // dump2dcm's exit code is not read; the existence of the output file is the check.
        Assert.True(File.Exists(path + ".dcm"), "dump2dcm failed");
        return path + ".dcm";
    }

    private static string[] Children(XmlNode node)
    {
        return node.ChildNodes.Cast<XmlNode>().Select(n => n.Name).ToArray();
    }

    [Fact]
    public void LoadStructure_FileWithSequence_FullAndStructureOnly()
    {
        string file = Dicom("(0010,0010) PN [Doe^John]\n(0040,0100) SQ\n"
            + "(fffe,e000) na\n(0040,0001) AE [CT1]\n(0040,0002) DA [20240102]\n(fffe,e00d) na\n"
            + "(fffe,e000) na\n(0040,0001) AE [CT2]\n(0040,0002) DA [20240103]\n(fffe,e00d) na\n"
            + "(fffe,e0dd) na\n(0040,1001) SH [RP1]\n", "");

        // The fourth argument, "17", becomes the file_id child that leads the list.
        XmlDocument full = DICOMStructure.LoadStructure(file, false, false, "17");
        // The two items give two sibling ScheduledProcedureStepSequence elements, placed after the
        // plain values even though the sequence's tag (0040,0100) comes before
        // RequestedProcedureID (0040,1001).
        Assert.Equal(new[] { "file_id", "SOPClassUID", "SOPInstanceUID", "PatientName", "RequestedProcedureID",
            "ScheduledProcedureStepSequence", "ScheduledProcedureStepSequence" }, Children(full.DocumentElement));
        Assert.Equal("17", full.SelectSingleNode("/DICOM/file_id").InnerText);
        XmlNode name = full.SelectSingleNode("/DICOM/PatientName");
        // The tag attribute is decimal: PatientName (0010,0010) is 0x00100010, which is 1048592.
        Assert.Equal(new[] { "Doe^John", "1048592", "PN" }, new[] { name.InnerText, name.Attributes["tag"].Value, name.Attributes["type"].Value });
        Assert.Equal("CT2", full.SelectSingleNode("/DICOM/ScheduledProcedureStepSequence[2]/ScheduledStationAETitle").InnerText);
        Assert.Equal("20240102", full.SelectSingleNode("/DICOM/ScheduledProcedureStepSequence[1]/ScheduledProcedureStepStartDate").InnerText);

        // With the second argument true, only one element per sequence is kept.
        XmlDocument structure = DICOMStructure.LoadStructure(file, true, false, "17");
        Assert.Single(structure.SelectNodes("/DICOM/ScheduledProcedureStepSequence"));
    }

    [Theory]
    [InlineData("+te")]
    [InlineData("+ti")]
    public void LoadStructure_ValuesByVR_ExplicitAndImplicit(string options)
    {
        string file = Dicom("(0010,0010) PN [Doe^John]\n(0018,0088) DS [3.0]\n(0018,9087) FD 1000.5\n"
            + "(0020,0032) DS [1.5\\-2\\3]\n(0028,0009) AT (0018,1063)\n(0028,0010) US 512\n(7fe0,0010) OW 0001\\0002\n", options);

        XmlNode dicom = DICOMStructure.LoadStructure(file, false, true, "").DocumentElement;
        Func<string, string> value = name => dicom.SelectSingleNode(name).Attributes["type"].Value + ":" + dicom.SelectSingleNode(name).InnerText;
        Assert.Equal("PN:Doe^John", value("PatientName"));
        Assert.Equal("DS:1.5\\-2\\3", value("ImagePositionPatient"));
        Assert.Equal("US:512", value("Rows"));
        // PixelData keeps its VR but not its value.
        Assert.Equal("OW:", value("PixelData"));
        // Attributes the tag list does not name: numeric element names; with implicit VR their
        // VR is unknown.
        bool isExplicit = options == "+te";
        // Unnamed tags become "Tag_" plus the tag in decimal, so 0x00180088 gives Tag_1573000.
        Assert.Equal(isExplicit ? "DS:3.0" : "UN:", value("Tag_" + 0x00180088));
        Assert.Equal(isExplicit ? "FD:1000.5" : "UN:", value("Tag_" + 0x00189087));
        // An explicit AT value is written as eight hex digits, group first and then element.
        Assert.Equal(isExplicit ? "AT:00181063" : "UN:", value("Tag_" + 0x00280009));
    }

    [Theory]
    [InlineData("+te +e")]
    [InlineData("+te -e")]
    [InlineData("+ti +e")]
    [InlineData("+ti -e")]
    public void LoadStructure_NestedAndEmptySequences_DefinedAndUndefinedLength(string options)
    {
        // Covers an empty sequence, a two-item sequence whose first item nests another sequence
        // and whose second item is empty, and a plain element after the sequences, for each of the
        // option sets.
        string file = Dicom("(0010,0010) PN [Doe^John]\n(0008,1110) SQ\n(fffe,e0dd) na\n(0040,0275) SQ\n"
            + "(fffe,e000) na\n(0040,1001) SH [RP1]\n(0008,1032) SQ\n(fffe,e000) na\n(0008,0100) SH [P1]\n(fffe,e00d) na\n(fffe,e0dd) na\n(fffe,e00d) na\n"
            + "(fffe,e000) na\n(fffe,e00d) na\n(fffe,e0dd) na\n(0040,1002) LO [Reason]\n", options);

        XmlDocument doc = DICOMStructure.LoadStructure(file, false, false, "1");
        // ReasonForTheRequestedProcedure is last in the dump but comes before the sequences here,
        // because plain values are listed first.
        Assert.Equal(new[] { "file_id", "SOPClassUID", "SOPInstanceUID", "PatientName", "ReasonForTheRequestedProcedure",
            "ReferencedStudySequence", "RequestAttributesSequence", "RequestAttributesSequence" }, Children(doc.DocumentElement));
        Assert.Equal("P1", doc.SelectSingleNode("/DICOM/RequestAttributesSequence[1]/ProcedureCodeSequence/CodeValue").InnerText);
        Assert.Equal("RP1", doc.SelectSingleNode("/DICOM/RequestAttributesSequence[1]/RequestedProcedureID").InnerText);
        // Both an empty item and the empty ReferencedStudySequence give elements with no children.
        Assert.Empty(Children(doc.SelectSingleNode("/DICOM/RequestAttributesSequence[2]")));
        Assert.Empty(Children(doc.SelectSingleNode("/DICOM/ReferencedStudySequence")));
    }

    [Fact]
    public void LoadStructure_CompressedFile_SkipsEncapsulatedPixelData()
    {
        // Compressed transfer syntax, with pixel data stored as a pixel sequence of an empty first
        // item and one fragment.
        string file = Dicom("(0002,0010) UI =JPEGBaseline\n(0010,0010) PN [Doe^John]\n(7fe0,0010) OB (PixelSequence #=2)\n"
            + "(fffe,e000) pi (no value available)\n(fffe,e000) pi ff\\d8\\ff\\d9\n(fffe,e0dd) na\n", "");

        XmlNode dicom = DICOMStructure.LoadStructure(file, false, true, "").DocumentElement;
        // PixelData is present and the fragments add no elements.
        Assert.Equal(new[] { "SOPClassUID", "SOPInstanceUID", "PatientName", "PixelData" }, Children(dicom));
        Assert.Equal("", dicom.SelectSingleNode("PixelData").InnerText);
    }

    [Fact]
    public void LoadStructure_BadFiles_Throw()
    {
        string good = Dicom("(0010,0010) PN [Doe^John]\n(0010,0020) LO [ID1]\n", "");
        string cut = Path.Combine(dir, "cut.dcm"), text = Path.Combine(dir, "text.dcm");
        // cut.dcm is the good file minus its last two bytes, and text.dcm is 300 'x' characters.
        File.WriteAllBytes(cut, File.ReadAllBytes(good).Take((int)new FileInfo(good).Length - 2).ToArray());
        File.WriteAllText(text, new string('x', 300));

        Assert.Contains("doesn't exist", Assert.ThrowsAny<Exception>(() => DICOMStructure.LoadStructure(Path.Combine(dir, "none.dcm"), false, false, "")).Message);
        // All three files are rejected with the same message, including the one dump2dcm writes
        // with +tb.
        foreach (string file in new[] { text, cut, Dicom("(0010,0010) PN [Doe^John]\n", "+tb") })
            Assert.Equal("Not valid DICOM file", Assert.ThrowsAny<Exception>(() => DICOMStructure.LoadStructure(file, false, false, "")).Message);
    }

    internal static ushort FreePort()
    {
        // Binding to port 0 makes the OS choose an unused port, which is read back and released so
        // the peer can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Starts a dcmtk peer and waits until it listens on port.
    internal static Process Peer(string tool, string args, ushort port)
    {
        Process peer = Process.Start(new ProcessStartInfo(tool, args + " " + port) { UseShellExecute = false });
        // Tries to connect every 100 ms, up to 100 times (about ten seconds); the first successful
        // connection means the tool is listening.
        for (int i = 0; i < 100; i++, Thread.Sleep(100))
        {
            try { new TcpClient("127.0.0.1", port).Close(); return peer; }
            catch (SocketException) { }
        }
        // The tool is killed before the throw, so no process is left running.
        peer.Kill();
        throw new Exception(tool + " did not start");
    }

    private string Echo(string calledAE, ushort port, bool tls = false)
    {
        // Calling AE HL7 on loopback; the log goes to echo.log in dir, which the first echo test
        // reads.
        return DICOMHandler.Echo.SendEcho(Path.Combine(dir, "echo.log"), "HL7", calledAE, "127.0.0.1", port, 10, tls, "apps-dicom-test");
    }

    [Fact]
    public void SendEcho_ToStorescp_Succeeds()
    {
        ushort port = FreePort();
        using (Process peer = Peer("storescp", "-aet ARCHIVE -od " + dir, port))
        {
            try
            {
                // An empty return means success; a failure returns the error text, as the last
                // test shows.
                Assert.Equal("", Echo("ARCHIVE", port));
                Assert.Contains("C-ECHO-RSP status 0x0000", File.ReadAllText(Path.Combine(dir, "echo.log")));
            }
            finally { peer.Kill(); }
        }
    }

    [Fact]
    public void SendEcho_OverTls_Succeeds()
    {
        ushort port = FreePort();
        // Creates a one-day self-signed key and certificate in dir for storescp's TLS mode.
        Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=peer -keyout "
            + dir + "/key.pem -out " + dir + "/cert.pem") { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
        using (Process peer = Peer("storescp", "+tls " + dir + "/key.pem " + dir + "/cert.pem -ic -od " + dir, port))
        {
            try { Assert.Equal("", Echo("ANY", port, true)); }
            finally { peer.Kill(); }
        }
    }

    [Fact]
    public void SendEcho_RejectedOrNoPeer_ReturnsTheError()
    {
        ushort port = FreePort();
        // Nothing listens on the fresh port yet, so the echo returns a non-empty error.
        Assert.NotEqual("", Echo("ARCHIVE", port));

        string config = Path.Combine(dir, "dcmqrscp.cfg");
        // A minimal dcmqrscp config that knows only the AE title ARCHIVE, so calling OTHER is
        // rejected.
        File.WriteAllText(config, "MaxPDUSize = 16384\nMaxAssociations = 4\nHostTable BEGIN\nHostTable END\nVendorTable BEGIN\nVendorTable END\n"
            + "AETable BEGIN\nARCHIVE " + dir + " RW (10, 1mb) ANY\nAETable END\n");
        using (Process peer = Peer("dcmqrscp", "--single-process -c " + config, port))
        {
            // The returned value is the full rejection text, including the source and reason
            // codes.
            try { Assert.Equal("Association rejected: permanent, called AE title not recognized (source 1, reason 7)", Echo("OTHER", port)); }
            finally { peer.Kill(); }
        }
    }
}
