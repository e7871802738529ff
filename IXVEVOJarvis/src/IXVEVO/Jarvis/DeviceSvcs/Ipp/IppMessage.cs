/*
 * Builds, encodes and decodes IPP messages in the RFC 8010 binary form. A request starts with
 * Request, which opens the operation-attributes group, and further attributes are added per group
 * through Group and IppAttributeGroup.Add. Encode writes the header, then each group in the order
 * it was created, each attribute with its extra values under an empty name, then the end tag and
 * Data. Decode reverses this, turning integers, booleans, strings and collections into int, bool,
 * string and nested dictionaries, and Value and Values look attributes up by name across all
 * groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IXVEVO.Jarvis.DeviceSvcs.Ipp
{
    /// <summary>
    /// An IPP request or response in the binary encoding of RFC 8010: version, operation or status
    /// code, request id, attribute groups, then the document data.
    /// </summary>
    public class IppMessage
    {
        /// <summary>
        /// Group delimiter tags; when decoding, any tag below 0x10 starts a new group.
        /// </summary>
        public const byte OperationAttributesTag = 0x01;
        public const byte JobAttributesTag = 0x02;
        public const byte EndOfAttributesTag = 0x03;
        public const byte PrinterAttributesTag = 0x04;
        public const byte UnsupportedAttributesTag = 0x05;

        public const byte Integer = 0x21;
        public const byte Boolean = 0x22;
        public const byte Enum = 0x23;
        public const byte TextWithoutLanguage = 0x41;
        public const byte NameWithoutLanguage = 0x42;
        public const byte Keyword = 0x44;
        public const byte Uri = 0x45;
        public const byte Charset = 0x47;
        public const byte NaturalLanguage = 0x48;
        public const byte MimeMediaType = 0x49;
        public const byte MemberAttrName = 0x4A;
        public const byte BegCollection = 0x34;
        public const byte EndCollection = 0x37;

        public const short PrintJob = 0x0002;
        public const short ValidateJob = 0x0004;
        public const short CreateJob = 0x0005;
        public const short SendDocument = 0x0006;
        public const short SendUri = 0x0007;
        public const short CancelJob = 0x0008;
        public const short GetJobAttributes = 0x0009;
        public const short GetPrinterAttributes = 0x000B;
        public const short CloseJob = 0x003B;

        /// <summary>
        /// IPP version 2.0, written as the major byte then the minor byte.
        /// </summary>
        public short Version { get; set; } = 0x0200;

        /// <summary>
        /// The operation of a request, the status of a response (0 is successful-ok).
        /// </summary>
        public short Code { get; set; }

        public int RequestId { get; set; } = 1;

        public List<IppAttributeGroup> Groups { get; } = new List<IppAttributeGroup>();

        public byte[] Data { get; set; }

        /// <summary>
        /// Only meaningful on a response: 0x0000 to 0x00FF are the successful statuses, while
        /// client errors start at 0x0400 and server errors at 0x0500.
        /// </summary>
        public bool IsSuccess => Code >= 0 && Code < 0x0100;

        public static IppMessage Request(short operation, string printerUri, string userName = "HPSmart")
        {
            var message = new IppMessage { Code = operation };
            // charset and natural-language must come first in the operation group, so they are
            // added before anything else; Group later returns this same group for further
            // attributes.
            message.Group(OperationAttributesTag)
                .Add("attributes-charset", Charset, "utf-8")
                .Add("attributes-natural-language", NaturalLanguage, "en")
                .Add("printer-uri", Uri, printerUri)
                .Add("requesting-user-name", NameWithoutLanguage, userName);
            return message;
        }

        /// <summary>
        /// The group with this tag, added when there is none.
        /// </summary>
        public IppAttributeGroup Group(byte tag)
        {
            // Returns the first match, so the attributes for one tag stay in one group; groups are
            // encoded in creation order, which is why the operation group made by Request comes
            // first.
            var group = Groups.FirstOrDefault(g => g.Tag == tag);
            if (group == null)
            {
                group = new IppAttributeGroup { Tag = tag };
                Groups.Add(group);
            }
            return group;
        }

        /// <summary>
        /// The first value of the named attribute in any group, or null.
        /// </summary>
        public object Value(string name)
        {
            // Searches the groups in order and returns only the first value; a multi-valued
            // attribute needs Values.
            return Groups.SelectMany(g => g.Attributes).FirstOrDefault(a => a.Name == name)?.Values.FirstOrDefault();
        }

        public IEnumerable<object> Values(string name)
        {
            return Groups.SelectMany(g => g.Attributes).Where(a => a.Name == name).SelectMany(a => a.Values);
        }

        public byte[] Encode()
        {
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                WriteShort(writer, Version);
                WriteShort(writer, Code);
                WriteInt(writer, RequestId);
                foreach (var group in Groups)
                {
                    writer.Write(group.Tag);
                    foreach (var attribute in group.Attributes)
                    {
                        for (int i = 0; i < attribute.Values.Count; i++)
                        {
                            // RFC 8010 encodes each extra value of an attribute as another entry
                            // with an empty name; requested-attributes with three keywords writes
                            // the name once, followed by two nameless entries.
                            WriteValue(writer, attribute.Tag, i == 0 ? attribute.Name : string.Empty, attribute.Values[i]);
                        }
                    }
                }
                writer.Write(EndOfAttributesTag);
                if (Data != null)
                {
                    // Document data follows the end-of-attributes tag with no framing, so the
                    // receiver takes everything after that tag as the document.
                    writer.Write(Data);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        public static IppMessage Decode(byte[] bytes)
        {
            // Nine bytes is the header (2 for version, 2 for code, 4 for request id) plus the end
            // tag.
            if (bytes == null || bytes.Length < 9)
            {
                throw new InvalidDataException("IPP message is shorter than its header");
            }
            var reader = new BinaryReader(new MemoryStream(bytes));
            var message = new IppMessage
            {
                Version = ReadShort(reader),
                Code = ReadShort(reader),
                RequestId = ReadInt(reader),
            };
            IppAttributeGroup group = null;
            IppAttribute last = null;
            while (true)
            {
                // ReadByte throws EndOfStreamException if the bytes run out before the end tag.
                byte tag = reader.ReadByte();
                if (tag == EndOfAttributesTag)
                {
                    break;
                }
                // Delimiter tags carry no name or value; a repeated group tag makes a new group,
                // unlike Group, which reuses the first one.
                if (tag < 0x10)
                {
                    group = new IppAttributeGroup { Tag = tag };
                    message.Groups.Add(group);
                    last = null;
                    continue;
                }
                if (group == null)
                {
                    throw new InvalidDataException("IPP attribute outside of a group");
                }
                string name = Encoding.UTF8.GetString(reader.ReadBytes(ReadShort(reader)));
                object value = ReadValue(reader, tag);
                // An empty name continues the previous attribute with another value, the inverse
                // of what Encode writes.
                if (name.Length == 0 && last != null)
                {
                    last.Values.Add(value);
                }
                else
                {
                    last = new IppAttribute { Name = name, Tag = tag };
                    last.Values.Add(value);
                    group.Attributes.Add(last);
                }
            }
            long rest = reader.BaseStream.Length - reader.BaseStream.Position;
            // Whatever follows the end tag is document data; Data stays null when nothing follows.
            message.Data = rest > 0 ? reader.ReadBytes((int)rest) : null;
            return message;
        }

        private static object ReadValue(BinaryReader reader, byte tag)
        {
            // A collection's own value is empty, so its length-prefixed bytes are skipped before
            // the members are read.
            if (tag == BegCollection)
            {
                reader.ReadBytes(ReadShort(reader));
                return ReadCollection(reader);
            }
            byte[] value = reader.ReadBytes(ReadShort(reader));
            switch (tag)
            {
                case Integer:
                case Enum:
                    // Integers and enums are four bytes big-endian, so 00 00 01 2C reads as 300;
                    // any other length is kept as raw bytes.
                    return value.Length == 4 ? (object)((value[0] << 24) | (value[1] << 16) | (value[2] << 8) | value[3]) : value;
                case Boolean:
                    // True only for a single non-zero byte.
                    return value.Length == 1 && value[0] != 0;
                default:
                    // Tags 0x40 to 0x5F are the character-string types and are decoded as UTF-8;
                    // other types such as dateTime, resolution and rangeOfInteger stay as raw
                    // bytes.
                    return tag >= 0x40 && tag < 0x60 ? (object)Encoding.UTF8.GetString(value) : value;
            }
        }

        /// <summary>
        /// The members of a collection (begCollection was read), up to its endCollection.
        /// </summary>
        private static Dictionary<string, List<object>> ReadCollection(BinaryReader reader)
        {
            var members = new Dictionary<string, List<object>>();
            string member = null;
            while (true)
            {
                byte tag = reader.ReadByte();
                // Every entry inside a collection has a name field, always empty, which is skipped
                // here.
                reader.ReadBytes(ReadShort(reader));
                if (tag == EndCollection)
                {
                    // endCollection also carries an empty value, which must be consumed so that
                    // the next entry starts at the right byte.
                    reader.ReadBytes(ReadShort(reader));
                    return members;
                }
                if (tag == MemberAttrName)
                {
                    // memberAttrName carries the member's name as its value; the values that
                    // follow it, up to the next memberAttrName, belong to that member.
                    member = Encoding.UTF8.GetString(reader.ReadBytes(ReadShort(reader)));
                    members[member] = new List<object>();
                    continue;
                }
                object value = ReadValue(reader, tag);
                // Values that come before any memberAttrName are still read, which keeps the
                // stream aligned, but they are dropped.
                if (member != null)
                {
                    members[member].Add(value);
                }
            }
        }

        private static void WriteValue(BinaryWriter writer, byte tag, string name, object value)
        {
            writer.Write(tag);
            WriteString(writer, name);
            // A collection is written as begCollection with an empty value, then for each member a
            // memberAttrName entry holding the key followed by its values, then endCollection.
            // Those values are tagged by TagOf, not by the attribute's tag.
            if (value is Dictionary<string, List<object>> collection)
            {
                WriteShort(writer, 0);
                foreach (var member in collection)
                {
                    writer.Write(MemberAttrName);
                    WriteShort(writer, 0);
                    WriteString(writer, member.Key);
                    foreach (var memberValue in member.Value)
                    {
                        WriteValue(writer, TagOf(memberValue), string.Empty, memberValue);
                    }
                }
                writer.Write(EndCollection);
                WriteShort(writer, 0);
                WriteShort(writer, 0);
                return;
            }
            switch (value)
            {
                // Written with a 4-byte length whatever the attribute tag, so both Integer and
                // Enum values take this path.
                case int i:
                    WriteShort(writer, 4);
                    WriteInt(writer, i);
                    break;
                case bool b:
                    WriteShort(writer, 1);
                    writer.Write((byte)(b ? 1 : 0));
                    break;
                case byte[] raw:
                    WriteShort(writer, (short)raw.Length);
                    writer.Write(raw);
                    break;
                // Strings and any other object are written as their text in UTF-8.
                default:
                    WriteString(writer, Convert.ToString(value));
                    break;
            }
        }

        private static byte TagOf(object value)
        {
            // Strings map to Keyword, so collection members such as media-source and media-type go
            // out as keywords.
            return value is int ? Integer : value is bool ? Boolean : value is Dictionary<string, List<object>> ? BegCollection : Keyword;
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            WriteShort(writer, (short)bytes.Length);
            writer.Write(bytes);
        }

        private static void WriteShort(BinaryWriter writer, short value)
        {
            // Big-endian, as the IPP encoding requires.
            writer.Write((byte)(value >> 8));
            writer.Write((byte)value);
        }

        private static void WriteInt(BinaryWriter writer, int value)
        {
            WriteShort(writer, (short)(value >> 16));
            WriteShort(writer, (short)value);
        }

        private static short ReadShort(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(2);
            if (b.Length < 2)
            {
                throw new EndOfStreamException("IPP message ends inside a value");
            }
            return (short)((b[0] << 8) | b[1]);
        }

        private static int ReadInt(BinaryReader reader)
        {
            // The low half is cast to ushort so it is not sign-extended: for bytes 00 01 FF FF the
            // halves are 1 and -1, giving 0x0001FFFF (131071) rather than -1.
            return (ReadShort(reader) << 16) | (ushort)ReadShort(reader);
        }
    }

    public class IppAttributeGroup
    {
        public byte Tag { get; set; }

        public List<IppAttribute> Attributes { get; } = new List<IppAttribute>();

        public IppAttributeGroup Add(string name, byte tag, params object[] values)
        {
            Attributes.Add(new IppAttribute { Name = name, Tag = tag, Values = values.ToList() });
            return this;
        }
    }

    public class IppAttribute
    {
        public string Name { get; set; }

        public byte Tag { get; set; }

        public List<object> Values { get; set; } = new List<object>();
    }
}
