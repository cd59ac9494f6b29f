/*
 * Exercises HL7Library's parser and writer on HL7 v2.5.1 text. Each test builds a flavor from the
 * definition files beside the test assemblies, with extension ".251" and segment separator "\r".
 * It then reads or builds a message and checks field access, round-tripping, XML output and error
 * reporting. Reading moves a segment cursor: ReadFirstSegm and ReadNextSegment choose the segment
 * that ReadFieldValue and ReadComponentValue look into, so tests step through segments in message
 * order before reading their fields. Event structures come from msgRules files keyed by names such
 * as ADTA01, and segment layouts come from segDefs files.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using HL7Library;
using IHL7;
using Xunit;

public class HL7LibraryTests
{
    // The build copies msgRules.251 and segDefs.251 next to the assemblies, as into bin/.
    static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

    /// <summary>
    /// Every segment ends with "\r", the separator given to CreateFlavor, so the text read back
    /// through ToString matches this constant byte for byte.
    /// </summary>
    const string Adt = "MSH|^~\\&|SENDAPP|SENDFAC|RECVAPP|RECVFAC|20240101120000||ADT^A01^ADT_A01|MSG00001|P|2.5.1\r"
        + "EVN|A01|20240101120000\r"
        + "PID|1||12345^^^HOSP^MR||Doe^John^^^Mr||19800101|M\r"
        + "PV1|1|I|W1^101^1\r";

    static IMessage Read(string text)
    {
        // A new flavor and message on every call, so no segment cursor carries over between tests.
        IMessage msg = FlavorFactory.CreateFlavor(Folder, ".251", "\r").CreateMessage();
        msg.Read(text);
        return msg;
    }

    [Fact]
    public void ReadsAnAdtA01AndWritesItBackUnchanged()
    {
        IMessage msg = Read(Adt);
        Assert.Equal("MSH", msg.ReadFirstSegm());
        // MSH-1 is the field separator itself and MSH-2 the encoding characters, so counting from
        // there field 10 is "MSG00001".
        Assert.Equal("MSG00001", msg.ReadFieldValue(10));
        // Arguments are field, repetition, component and subcomponent, with repetition and
        // component counted from 1: MSH-9 "ADT^A01^ADT_A01" gives "A01" as component 2.
        Assert.Equal("A01", msg.ReadComponentValue(9, 1, 2, 0));
        Assert.Equal("EVN", msg.ReadNextSegment());
        Assert.Equal("PID", msg.ReadNextSegment());
        Assert.Equal("HOSP", msg.ReadComponentValue(3, 1, 4, 0));
        Assert.Equal("John", msg.ReadComponentValue(5, 1, 2, 0));
        // Only the first two components of MSH-9 are returned; "ADT_A01" is dropped.
        Assert.Equal("ADT^A01", msg.GetMessageType());
        Assert.Equal(Adt, msg.ToString());
        Assert.Equal(Adt, Encoding.UTF8.GetString(msg.GetBytes(true)));
    }

    [Fact]
    public void WritesTheMessageAndTheEventStructureAsXml()
    {
        IMessage msg = Read(Adt);
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(msg.WriteXML());
        Assert.Equal("^~\\&", doc.SelectSingleNode("/HL7/MSH").FirstChild.InnerText);
        XmlElement name = (XmlElement)doc.SelectSingleNode("/HL7/PID/PatientName");
        Assert.Equal("Doe^John^^^Mr", name.InnerText);
        // Each field element carries its data type, maximum length and a path of positions by
        // nesting level ending in the field number: PID-5 gets "4.5".
        Assert.Equal("XPN|250|4.5", name.GetAttribute("type") + "|" + name.GetAttribute("length") + "|" + name.GetAttribute("path"));

        // This writes the event's skeleton from msgRules rather than the message's data, so
        // INSURANCE appears although the message has no IN1, with one empty element for each of
        // its 53 fields.
        doc.LoadXml(msg.WriteMessageStructureToXML("ADTA01"));
        XmlElement in1 = (XmlElement)doc.SelectSingleNode("/HL7/INSURANCE/IN1");
        Assert.Equal("18.1", in1.GetAttribute("path"));
        Assert.Equal(53, in1.ChildNodes.Count);
        Assert.Equal("", in1.FirstChild.InnerText);
    }

    [Fact]
    public void BuildsAnAckInCode()
    {
        IMessage ack = FlavorFactory.CreateFlavor(Folder, ".251", "\r").CreateMessage();
        ack.InsertSegment("MSH");
        ack.PutField("|", 1);
        ack.PutField("^~\\&", 2);
        ack.PutField("RECVAPP", 3);
        ack.PutField("ACK", 9);
        // After field 9 is set to "ACK", this call makes the field "ACK^A01", so index 1 here is
        // the second component.
        ack.PutComponentN("A01", 9, 1);
        ack.PutField("ACK1", 10);
        // Moves the cursor back to MSH so its field 3 can be read; the text below shows MSA placed
        // after MSH.
        ack.ReadFirstSegm();
        Assert.Equal("RECVAPP", ack.ReadFieldValue(3));
        ack.InsertSegment("MSA");
        ack.PutField("AA", 1);
        ack.PutField("MSG00001", 2);
        // Fields 4 to 8 were never set and come out empty between separators; nothing is written
        // after the last field that was set.
        string text = "MSH|^~\\&|RECVAPP||||||ACK^A01|ACK1\rMSA|AA|MSG00001\r";
        Assert.Equal(text, ack.ToString());
        Assert.Equal("ACK^A01", ack.GetMessageType());
        // Checked again after GetMessageType to show that reading the type leaves the text
        // unchanged.
        Assert.Equal(text, ack.ToString());
        // Fields the text leaves out (MSH-12, MSA-3) read "".
        ack.ReadFirstSegm();
        Assert.Equal("", ack.ReadFieldValue(12));
        ack.ReadNextSegment();
        Assert.Equal("", ack.ReadFieldValue(3));
        Assert.Contains("<MSA path=\"3\"><AcknowledgmentCode type=\"ID\" length=\"2\" path=\"3.1\">AA</AcknowledgmentCode>", ack.WriteXML());
    }

    [Fact]
    public void RejectsAnUndefinedEventAndAMisplacedSegment()
    {
        // An MSH-9 whose event has no entry in msgRules fails the read with BAD_MSG_TYPE.
        ReadException e = Assert.Throws<ReadException>(() => Read(Adt.Replace("ADT^A01^ADT_A01", "ZZZ^Z99")));
        Assert.Equal(StatusCode.BAD_MSG_TYPE, e.Code);
        // PV1 placed before PID breaks the structure order, and the message names both the
        // expected segment and the segment it should follow.
        Exception order = Assert.ThrowsAny<Exception>(() => Read(Adt.Replace("PID|1||12345^^^HOSP^MR||Doe^John^^^Mr||19800101|M\rPV1|1|I|W1^101^1\r",
            "PV1|1|I|W1^101^1\rPID|1\r")));
        Assert.Equal("Segment PID is missing in message structure in msgRules file after PV1 segment", order.Message);
    }

    // The parser's rules

    [Fact]
    public void RepetitionsAndComponentsKeepEmptyPlaces()
    {
        // The repetitions are "111^^^H", an empty one and "222^^^K"; asking for a fourth, beyond
        // the list, gives "" instead of throwing.
        IMessage msg = Read(Adt.Replace("12345^^^HOSP^MR", "111^^^H~~222^^^K"));
        msg.ReadFirstSegm(); msg.ReadNextSegment(); msg.ReadNextSegment();
        Assert.Equal("H", msg.ReadComponentValue(3, 1, 4, 0));
        Assert.Equal("", msg.ReadComponentValue(3, 2, 1, 0));
        Assert.Equal("K", msg.ReadComponentValue(3, 3, 4, 0));
        Assert.Equal("", msg.ReadComponentValue(3, 4, 1, 0));
        Assert.Equal("", msg.ReadComponentValue(5, 1, 3, 0));
        Assert.Equal("Mr", msg.ReadComponentValue(5, 1, 5, 0));
    }

    [Fact]
    public void EscapeSequencesStayAsWritten()
    {
        // \F\ and \S\ are the HL7 escapes for the field and component separators; the reader
        // returns them unchanged and does not split on them, so PID-7 keeps its place.
        string text = Adt.Replace("Doe^John", "O\\F\\Brien\\S\\Jr^John");
        IMessage msg = Read(text);
        msg.ReadFirstSegm(); msg.ReadNextSegment(); msg.ReadNextSegment();
        Assert.Equal("O\\F\\Brien\\S\\Jr", msg.ReadComponentValue(5, 1, 1, 0));
        Assert.Equal("19800101", msg.ReadFieldValue(7));
        Assert.Equal(text, msg.ToString());
    }

    [Fact]
    public void MshEncodingCharactersReplaceTheDefaults()
    {
        // MSH-1 is '#' and MSH-2 "$*\@" sets, in HL7 order, component '$', repetition '*', escape
        // '\' and subcomponent '@'; PID-3 then holds two repetitions.
        string text = "MSH#$*\\@#SENDAPP######ADT$A01#MSG2#P#2.5.1\rPID#1##1$$$H*2$$$K\r";
        IMessage msg = Read(text);
        // The type is joined with the message's own component separator, "$" here.
        Assert.Equal("ADT$A01", msg.GetMessageType());
        msg.ReadFirstSegm(); msg.ReadNextSegment();
        Assert.Equal("K", msg.ReadComponentValue(3, 2, 4, 0));
        Assert.Equal(text, msg.ToString());
    }

    [Fact]
    public void GroupsRepeatAndNest()
    {
        // Two orders; the first has an OBX with an NTE, the second only ORC and OBR.
        string orm = "MSH|^~\\&|A|B|C|D|20240101||ORM^O01|M3|P|2.5.1\rPID|1||7\rPV1|1|O\r"
            + "ORC|NW|P1\rOBR|1|P1||CT^Head\rOBX|1|ST|X||v1\rNTE|1||n1\rORC|NW|P2\rOBR|2|P2||MR^Knee\r";
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(Read(orm).WriteXML());
        // Segments are nested inside elements named after the msgRules groups that contain them.
        Assert.Equal("7", doc.SelectSingleNode("/HL7/PATIENT/PID/PatientIdentifierList").InnerText);
        Assert.Equal("O", doc.SelectSingleNode("/HL7/PATIENT/PATIENT_VISIT/PV1/PatientClass").InnerText);
        Assert.Equal(2, doc.SelectNodes("/HL7/ORDER").Count);
        XmlElement obx = (XmlElement)doc.SelectSingleNode("/HL7/ORDER/ORDER_DETAIL/OBSERVATION/OBX");
        Assert.Equal("4.2.5.1", obx.GetAttribute("path"));
        Assert.Equal("n1", doc.SelectSingleNode("/HL7/ORDER/ORDER_DETAIL/OBSERVATION/NTE/Comment").InnerText);
        // The XPath index [2] is 1-based and selects the second ORDER group.
        Assert.Equal("MR^Knee", doc.SelectSingleNode("/HL7/ORDER[2]/ORDER_DETAIL/OBR/UniversalServiceIdentifier").InnerText);
    }

    [Fact]
    public void WriteHL7MessageCopiesEveryUtf8Byte()
    {
        // "ü" takes two bytes in UTF-8, so the byte count exceeds the character count.
        IMessage msg = Read(Adt.Replace("Doe", "Müller"));
        byte[] expected = msg.GetBytes(true);
        byte[] data = new byte[expected.Length + 10];
        // The buffer is 10 bytes larger than needed, so the return value must be the number of
        // bytes written, not the buffer size.
        Assert.Equal(expected.Length, msg.WriteHL7Message(data, data.Length, true));
        Assert.Equal(expected, new ArraySegment<byte>(data, 0, expected.Length));
    }

    [Fact]
    public void DefinitionErrorsAreReportedPerEvent()
    {
        // A folder unique to this run, ending in a separator because file names are appended to
        // it.
        string dir = Path.Combine(Path.GetTempPath(), "hl7lib_defs_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(dir);
        try
        {
            File.Copy(Folder + "segDefs.251", dir + "segDefs.tst");
            // ADTA01 names an undefined segment XYZ, ORMO01 opens a group it never closes, and ACK
            // is valid.
            File.WriteAllText(dir + "msgRules.tst", "ADTA01: MSH EVN XYZ\nORMO01: MSH ORDER( ORC\nACK: MSH MSA\n");
            // The cast reaches FindMessageErrorByEventType; the flavor still loads despite the
            // broken events.
            HL7Structure flavor = (HL7Structure)FlavorFactory.CreateFlavor(dir, ".tst", "\r");
            Assert.Equal("Segment XYZ is not defined in segDefs file", flavor.FindMessageErrorByEventType("ADTA01"));
            Assert.Equal("Group ORDER is not closed in msgRules file", flavor.FindMessageErrorByEventType("ORMO01"));
            // A valid event reports "".
            Assert.Equal("", flavor.FindMessageErrorByEventType("ACK"));
            ReadException e = Assert.Throws<ReadException>(() => flavor.CreateMessage().Read(Adt));
            // Reading an ADT A01 against the broken ADTA01 rule fails with SEG_MISSING.
            Assert.Equal(StatusCode.SEG_MISSING, e.Code);
            // Event names are listed in file order, broken events included.
            Assert.Equal(new[] { "ADTA01", "ORMO01", "ACK" }, new MessagesListHandler.MessagesListParser(dir + "msgRules.tst").MsgNames);
        }
        finally
        {
            // Runs even when an assertion fails, so the folder is always removed.
            Directory.Delete(dir, true);
        }
    }
}
