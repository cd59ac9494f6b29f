// Stand-in for the rzdcxLib DICOM toolkit (a Windows COM library): a managed reader of DICOM
// Part-10 files. DCXOBJ is a data set (the file's, after its group 0002 meta header, or one item
// of a sequence), DCXELM one of its elements. Reads explicit and implicit VR little endian
// (compressed transfer syntaxes too, whose pixel data is skipped) and sequences and items of
// defined and undefined length.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace rzdcxLib
{
    /// <summary>
    /// openFile reads the whole file into data, checks for "DICM" after the 128-byte preamble, and
    /// reads the group 0002 elements, always as explicit VR, in one ReadElements call that stops
    /// before the first element of another group. The transfer syntax found there sets explicitVR,
    /// and a second ReadElements call reads the data set to the end of the file. Every reader
    /// advances the shared cursor pos and calls Need first, so a truncated file gives
    /// InvalidDataException. A sequence item is read by a new DCXOBJ given the same buffer, cursor,
    /// VR mode and encoding, and its final pos is copied back. The buffer is then released, so the
    /// iterators only walk the parsed lists.
    /// </summary>
    public class DCXOBJ
    {
        private const int ItemTag = unchecked((int)0xFFFEE000), ItemEndTag = unchecked((int)0xFFFEE00D),
            SequenceEndTag = unchecked((int)0xFFFEE0DD);
        private const uint UndefinedLength = 0xFFFFFFFF;
        private static readonly Dictionary<int, VR_CODE> ImplicitVRs = typeof(DICOM_TAGS_ENUM).GetFields()
            .Where(f => f.IsLiteral).ToDictionary(f => (int)f.GetValue(null),
                f => ((VRAttribute)f.GetCustomAttributes(typeof(VRAttribute), false)[0]).VR);
        private static readonly HashSet<string> LongLengthVRs = new HashSet<string>
            { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

        private List<DCXELM> elements = new List<DCXELM>();
        private byte[] data;
        private int pos;
        private bool explicitVR;
        private Encoding encoding = Encoding.GetEncoding(28591);

        /// <summary>Reads the file; throws when it is not a DICOM Part-10 file or cannot be read.</summary>
        public void openFile(string fileName)
        {
            data = File.ReadAllBytes(fileName);
            if (data.Length < 132 || Encoding.ASCII.GetString(data, 128, 4) != "DICM")
                throw new InvalidDataException("'" + fileName + "' is not a DICOM file (no DICM prefix)");
            pos = 132;
            explicitVR = true;
            List<DCXELM> meta = ReadElements(data.Length, true);
            DCXELM ts = meta.Find(e => e.Tag == (int)DICOM_TAGS_ENUM.TransferSyntaxUID);
            if (ts == null)
                throw new InvalidDataException("'" + fileName + "' has no transfer syntax in its meta header");
            if (ts.Text == "1.2.840.10008.1.2.2" || ts.Text == "1.2.840.10008.1.2.1.99")
                throw new NotSupportedException("Transfer syntax " + ts.Text + " is not supported");
            explicitVR = ts.Text != "1.2.840.10008.1.2";
            elements = ReadElements(data.Length, false);
            data = null;
        }

        public DCXELMIterator iterator()
        {
            return new DCXELMIterator(elements);
        }

        // Reads elements up to end, to an item delimiter, or (for the meta header) to the first
        // element past group 0002.
        private List<DCXELM> ReadElements(int end, bool metaOnly)
        {
            List<DCXELM> list = new List<DCXELM>();
            while (pos < end)
            {
                int tag = ReadTag();
                if (metaOnly && tag >> 16 != 2)
                {
                    pos -= 4;
                    break;
                }
                if (tag == ItemEndTag)
                {
                    pos += 4;
                    break;
                }
                string vr;
                uint length;
                if (explicitVR || tag >> 16 == 2)
                {
                    Need(4);
                    vr = Encoding.ASCII.GetString(data, pos, 2);
                    if (LongLengthVRs.Contains(vr))
                    {
                        length = BitConverter.ToUInt32(data, pos + 4);
                        pos += 8;
                    }
                    else
                    {
                        length = BitConverter.ToUInt16(data, pos + 2);
                        pos += 4;
                    }
                }
                else
                {
                    length = ReadUInt32();
                    VR_CODE known;
                    vr = (tag & 0xFFFF) == 0 ? "UL" : ImplicitVRs.TryGetValue(tag, out known)
                        ? known.ToString().Substring(8) : length == UndefinedLength ? "SQ" : "UN";
                }
                VR_CODE code;
                if (!Enum.TryParse("VR_CODE_" + vr, out code))
                    throw new InvalidDataException("Unknown value representation '" + vr + "' at offset " + (pos - 4));
                DCXELM el = new DCXELM(tag, code);
                if (code == VR_CODE.VR_CODE_SQ)
                    el.Items = ReadItems(length);
                else if (length == UndefinedLength)
                    SkipFragments();
                else
                {
                    Need(length);
                    el.Text = DecodeValue(vr, (int)length);
                    pos += (int)length;
                    if (tag == (int)DICOM_TAGS_ENUM.SpecificCharacterSet && el.Text.Contains("ISO_IR 192"))
                        encoding = Encoding.UTF8;
                }
                list.Add(el);
            }
            return list;
        }

        private List<DCXOBJ> ReadItems(uint length)
        {
            List<DCXOBJ> items = new List<DCXOBJ>();
            int end = length == UndefinedLength ? data.Length : checked(pos + (int)length);
            while (pos < end)
            {
                int tag = ReadTag();
                uint itemLength = ReadUInt32();
                if (tag == SequenceEndTag)
                    break;
                if (tag != ItemTag)
                    throw new InvalidDataException("Sequence item expected at offset " + (pos - 8));
                DCXOBJ item = new DCXOBJ { data = data, pos = pos, explicitVR = explicitVR, encoding = encoding };
                item.elements = item.ReadElements(itemLength == UndefinedLength ? data.Length : checked(pos + (int)itemLength), false);
                pos = item.pos;
                item.data = null;
                items.Add(item);
            }
            return items;
        }

        // Encapsulated (compressed) pixel data: items of fragments up to a sequence delimiter.
        private void SkipFragments()
        {
            int tag;
            do
            {
                tag = ReadTag();
                uint length = ReadUInt32();
                Need(length);
                pos += (int)length;
            } while (tag != SequenceEndTag);
        }

        private string DecodeValue(string vr, int length)
        {
            Func<int, string> number;
            int size;
            switch (vr)
            {
                case "US": size = 2; number = i => BitConverter.ToUInt16(data, i).ToString(); break;
                case "SS": size = 2; number = i => BitConverter.ToInt16(data, i).ToString(); break;
                case "UL": size = 4; number = i => BitConverter.ToUInt32(data, i).ToString(); break;
                case "SL": size = 4; number = i => BitConverter.ToInt32(data, i).ToString(); break;
                case "FL": size = 4; number = i => BitConverter.ToSingle(data, i).ToString("R", CultureInfo.InvariantCulture); break;
                case "FD": size = 8; number = i => BitConverter.ToDouble(data, i).ToString("R", CultureInfo.InvariantCulture); break;
                case "SV": size = 8; number = i => BitConverter.ToInt64(data, i).ToString(); break;
                case "UV": size = 8; number = i => BitConverter.ToUInt64(data, i).ToString(); break;
                case "AT": size = 4; number = i => BitConverter.ToUInt16(data, i).ToString("X4") + BitConverter.ToUInt16(data, i + 2).ToString("X4"); break;
                case "OB": case "OD": case "OF": case "OL": case "OV": case "OW": case "UN":
                    return "";
                default:
                    return encoding.GetString(data, pos, length).TrimEnd('\0', ' ');
            }
            return string.Join("\\", Enumerable.Range(0, length / size).Select(k => number(pos + k * size)));
        }

        private int ReadTag()
        {
            Need(4);
            int tag = BitConverter.ToUInt16(data, pos) << 16 | BitConverter.ToUInt16(data, pos + 2);
            pos += 4;
            return tag;
        }

        private uint ReadUInt32()
        {
            Need(4);
            pos += 4;
            return BitConverter.ToUInt32(data, pos - 4);
        }

        private void Need(long count)
        {
            if (count > data.Length - pos)
                throw new InvalidDataException("DICOM file ends inside an element at offset " + pos);
        }
    }

    public class DCXELM
    {
        internal string Text = "";
        internal List<DCXOBJ> Items;

        internal DCXELM(int tag, VR_CODE vr)
        {
            Tag = tag;
            ValueRepresentation = vr;
        }

        /// <summary>group &lt;&lt; 16 | element</summary>
        public int Tag { get; }

        public VR_CODE ValueRepresentation { get; }

        /// <summary>The value as text (several values joined with '\', "" for binary data), or a
        /// DCXOBJIterator over the items of a sequence.</summary>
        public object Value
        {
            get { return Items != null ? new DCXOBJIterator(Items) : (object)Text; }
        }
    }

    public class DCXELMIterator
    {
        private readonly List<DCXELM> list;
        private int index;
        internal DCXELMIterator(List<DCXELM> elements) { list = elements; }
        public bool AtEnd() { return index >= list.Count; }
        public DCXELM Get() { return list[index]; }
        public void Next() { index++; }
    }

    public class DCXOBJIterator
    {
        private readonly List<DCXOBJ> list;
        private int index;
        internal DCXOBJIterator(List<DCXOBJ> items) { list = items; }
        public bool AtEnd() { return index >= list.Count; }
        public DCXOBJ Get() { return list[index]; }
        public void Next() { index++; }
    }
}
