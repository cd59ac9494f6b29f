/*
 * Defines the queue status codes and two interfaces: IFlavor creates IMessage objects and reloads
 * a structure, while IMessage reads text or bytes, walks segments, fields and components, edits
 * them and writes the message out as bytes, text or XML.
 */
namespace IHL7
{
    /// <summary>
    /// Explicit numbers start at 1, leaving 0 without a name.
    /// </summary>
    public enum MessageStatus
    {
        Inserted = 1,
        Ready = 2,
        Error = 3,
        Processing = 4,
        Done = 5,
        Failed = 6
    }
    public interface IFlavor
    {
        IMessage CreateMessage();
        void ReloadStructure();
    }

    public interface IMessage
    {
        IFlavor MessageStructure
        {
            get;
        }
        string MyEventType
        {
            get;
        }

        void Read(string messageText);
        /// <summary>
        /// The flag chooses UTF-8 decoding of the bytes.
        /// </summary>
        void Read(byte[] data, bool isUTF8);
        string ReadFirstSegm();
        string ReadNextSegment();
        string ReadFieldValue(int i);
        string ReadComponentValue(int FieldNum, int RepNum, int CompNum, int StructOnly);
        void InsertSegment(string newSegment);
        void PutField(string newField, int fieldNumber);
        void PutComponentN(string newComponent, int fieldNumber, int repNumber);
        string GetMessageType();

        int WriteHL7Message(byte[] data, int length, bool isUTF8);
        byte[] GetBytes(bool isUTF8);
        byte[] GetXMLBytes(bool isUTF8);
        string WriteXML();

        string WriteMessageStructureToXML(string EvType);
        string ToString();
    };
}
