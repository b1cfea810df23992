/*
 * Serializes registered message objects for sending, either as JSON text or in the binary layout
 * LightMessageDecoder reads back. PackMessage looks up the type's protocol in
 * LightMessageRegister; binary messages are written by WriteObject and WriteTypeValue, which walk
 * public fields in register order and recurse into arrays and nested serializable types. All
 * binary output goes through one static 65536-byte buffer wrapped by a MemoryStream and
 * BinaryWriter, rewound at the start of each PackBinary call. PackMessageWWWForm builds a form for
 * JSON messages only.
 */
using System;
using System.IO;
using System.Reflection;
using LightNet;
using SimpleJson;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace LightNet
{
    public static class LightMessageEncoder
    {

        /// <summary>
        /// Shared by every binary pack; a message larger than this buffer cannot be written,
        /// because a MemoryStream over a fixed array cannot grow and throws instead.
        /// </summary>
        static byte[] data;
        static MemoryStream ms;
        static BinaryWriter writer;

        static LightMessageEncoder()
        {
            data = new byte[UInt16.MaxValue + 1];
            ms = new MemoryStream(data);
            writer = new BinaryWriter(ms);
        }


        public static BinaryPacket PackMessage(object _msgObj)
        {
            // The runtime type of _msgObj selects the registration; a null message throws here.
            Type t = _msgObj.GetType();
            var binPack = new BinaryPacket();
            if (LightMessageRegister.MessageType2ID.ContainsKey(t))
            {
                // For binary messages the protocol value is the message ID itself, so the packet
                // header alone identifies the type.
                ushort protocal = LightMessageRegister.MessageProtocal[t];
                binPack.protocalID = protocal;
                if (protocal == LightMessageRegister.JSON_PROTOCAL)
                {
                    ushort msgID = LightMessageRegister.MessageType2ID[t];
                    String json = PackJsonMessageID(msgID, _msgObj);
                    // Length is the byte count of the UTF-8 text, not the string's character
                    // count.
                    binPack.data = Encoding.UTF8.GetBytes(json);
                    binPack.Length = binPack.data.Length;
                }
                else
                {
                    // data is the shared static buffer and Length the number of valid bytes in it;
                    // the packet must be sent or copied before the next binary pack overwrites it.
                    binPack.data = PackBinary(_msgObj, out binPack.Length);
                }
            }
            else
            {
                // An unregistered type yields the packet as constructed, with no protocol or data
                // assigned here.
                LogUtility.LogWarning("Message is not registed:" + t.Name);
            }
            return binPack;
        }

        public static WWWForm PackMessageWWWForm(object _msgObj)
        {
            Type t = _msgObj.GetType();
            WWWForm form = new WWWForm();
            if (LightMessageRegister.MessageType2ID.ContainsKey(t))
            {
                ushort msgID = LightMessageRegister.MessageType2ID[t];
                form.AddField(LightMessageRegister.MSG_ID, msgID);

                ushort protocal = LightMessageRegister.MessageProtocal[t];
                if (protocal == LightMessageRegister.JSON_PROTOCAL)
                {
                    // The form carries only the message body as JSON; the ID travels in its own
                    // field rather than inside the JSON as PackJsonMessageID puts it.
                    String json = SimpleJson.SimpleJson.SerializeObject(_msgObj);
                    form.AddField(LightMessageRegister.MSG_CONTENT, json);
                }
                else
                {
                    // For binary messages the form still holds msg_id but no content.
                    LogUtility.LogWarning("Binary WWWForm Content is not supported:" + t.Name);
                }

            }
            else
            {
                LogUtility.LogWarning("Message is not registed:" + t.Name);
            }
            return form;
        }

        /// <summary>
        /// The message ID is stored under "msg_id", and the message is nested as an object under
        /// "msg".
        /// </summary>
        public static String PackJsonMessageID<T>(ushort _msgID, T _msg) 
        {
            JsonObject jsonObj = new JsonObject();
            jsonObj[LightMessageRegister.MSG_ID] = _msgID;
            jsonObj[LightMessageRegister.MSG_CONTENT] = _msg;
            return jsonObj.ToString();
        }

        static byte[] PackBinary(object _msg, out int length)
        {
            // Rewinding instead of clearing leaves the previous message's bytes after the new end;
            // only the first length bytes are meaningful.
            writer.Seek(0, SeekOrigin.Begin);
            WriteObject(writer, _msg);
            // After writing, the stream position equals the number of bytes produced.
            length = (int)ms.Position;
            return data;
        }

        static void WriteObject(BinaryWriter writer, object obj)
        {
            var t = obj.GetType();
            var fields = LightMessageRegister.GetFieldInfoList(t);
            // Fields are written in the token order the decoder reads, with no names or tags, so
            // adding, removing or reordering public fields changes the wire format on both sides.
            for (int i = 0; i < fields.Count; i++)
            {
                var f = fields[i];
                WriteTypeValue(writer, f.GetValue(obj), f.FieldType, LightMessageRegister.GetCustomAttributes(f));
            }
        }

        static void WriteTypeValue(BinaryWriter _writer, object _fieldValue, Type _fieldType, object[] _attributes)
        {
            // Each cast unboxes the value, so it must be exactly the declared field type;
            // BinaryWriter writes little-endian, e.g. int 1 becomes 01 00 00 00.
            if (_fieldType == typeof(int))
            {
                _writer.Write((int)_fieldValue);

            }
            else if (_fieldType == typeof(short))
            {
                _writer.Write((short)_fieldValue);
            }
            else if (_fieldType == typeof(long))
            {
                _writer.Write((long)(_fieldValue));
            }
            else if (_fieldType == typeof(uint))
            {
                _writer.Write((uint)(_fieldValue));
            }
            else if (_fieldType == typeof(ushort))
            {
                _writer.Write((ushort)(_fieldValue));
            }
            else if (_fieldType == typeof(ulong))
            {
                _writer.Write((ulong)(_fieldValue));
            }
            else if (_fieldType == typeof(string))
            {
                WriteString(_writer, (string)_fieldValue, _attributes);
            }
            else if (_fieldType == typeof(float))
            {
                WriteFloat(_writer, (float)_fieldValue, _attributes);
            }
            else if (_fieldType == typeof(double))
            {
                _writer.Write((double)_fieldValue);
            }
            else if (_fieldType == typeof(bool))
            {
                _writer.Write((bool)(_fieldValue));
            }
            else if (_fieldType == typeof(Byte))
            {
                _writer.Write((byte)_fieldValue);
            }
            else if (_fieldType == typeof(Vector2))
            {
                Vector2 v2 = (Vector2)_fieldValue;
                WriteFloat(_writer, v2.x, _attributes);
                WriteFloat(_writer, v2.y, _attributes);
            }
            else if (_fieldType == typeof(IList<Vector2>))
            {
                WriteVector2Array(_writer, (IList<Vector2>)_fieldValue, _attributes);
            }
            else if (_fieldType.IsArray)
            {
                WriteArray(_writer, _fieldType.GetElementType(), (IList)_fieldValue, _attributes);
            }
            else if (_fieldType.IsSerializable)
            {
                // Nested objects are written inline with no length prefix; a null nested value
                // throws in WriteObject at GetType.
                WriteObject(_writer, _fieldValue);
            }
            else
            {
                // Unsupported types write nothing, and the decoder reads nothing for them either.
                LogUtility.LogWarning("Unsupported Type:" + _fieldType.Name);
            }
        }

        /// <summary>
        /// A FixedSizeString is cut short or padded with zero bytes to size, with no terminator.
        /// Cutting can split a multi-byte UTF-8 character. Other strings end with a single zero
        /// byte, so they must not contain U+0000. An unset (null) string is written as an empty
        /// one.
        /// </summary>
        static void WriteString(BinaryWriter writer, string value, object[] attributes)
        {
            byte[] byts = Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (attributes != null && attributes.Length > 0)
            {
                FixedSizeString attri = LightMessageRegister.GetAttribute<FixedSizeString>(attributes);
                if (attri != null)
                {
                    // Resize pads with zeros or cuts, e.g. size 5 with "abc" writes 61 62 63 00
                    // 00.
                    Array.Resize<byte>(ref byts, attri.size);
                    writer.Write(byts);
                    return;
                }
            }
            writer.Write(byts);
            writer.Write((byte)0);
        }

        static void WriteFloat(BinaryWriter writer, float value, object[] attributes)
        {
            if (attributes != null && attributes.Length > 0)
            {
                PackFloatAsUInt16 float2UInt16 = LightMessageRegister.GetAttribute<PackFloatAsUInt16>(attributes);
                // UInt16 packing takes priority over Int16, the same order ReadFloat uses; the
                // decoder reads 2 bytes for either packed form.
                if (float2UInt16 != null)
                {
                    writer.Write(float2UInt16.Pack(value));
                    return;
                }
                PackFloatAsInt16 float2Int16 = LightMessageRegister.GetAttribute<PackFloatAsInt16>(attributes);
                if (float2Int16 != null)
                {
                    writer.Write(float2Int16.Pack(value));
                    return;
                }
            }
            writer.Write(value);
        }

        static void WriteVector2Array(BinaryWriter _writer, IList<Vector2> _value, object[] _attributes)
        {
            // The count is a 4-byte int; the decoder returns an empty array for counts above
            // 65535.
            _writer.Write(_value.Count);
            if (_attributes != null && _attributes.Length > 0)
            {
                PackFloatAsUInt16 float2UInt16 = LightMessageRegister.GetAttribute<PackFloatAsUInt16>(_attributes);
                if (float2UInt16 != null)
                {
                    for (int i = 0; i < _value.Count; i++)
                    {
                        _writer.Write(float2UInt16.Pack(_value[i].x));
                        _writer.Write(float2UInt16.Pack(_value[i].y));
                    }
                    return;
                }
                PackFloatAsInt16 float2Int16 = LightMessageRegister.GetAttribute<PackFloatAsInt16>(_attributes);
                if (float2Int16 != null)
                {
                    for (int i = 0; i < _value.Count; i++)
                    {
                        _writer.Write(float2Int16.Pack(_value[i].x));
                        _writer.Write(float2Int16.Pack(_value[i].y));
                    }
                    return;
                }
            }
            for (int i = 0; i < _value.Count; i++)
            {
                _writer.Write(_value[i].x);
                _writer.Write(_value[i].y);
            }
        }

        static void WriteArray(BinaryWriter _writer, Type _elementType, IList _value, object[] _attributes)
        {
            // Element attributes are the array field's own, applied to every element.
            _writer.Write(_value.Count);
            for (int i = 0; i < _value.Count; i++)
            {
                WriteTypeValue(_writer, _value[i], _elementType, _attributes);
            }
        }

    }
}
