/*
 * Turns a received BinaryPacket back into a message object. Packets whose protocol ID equals the
 * JSON marker are read as UTF-8 JSON and routed by the message ID inside the JSON. Any other
 * protocol ID is itself the message ID, and the payload is read field by field from offset zero.
 * ReadObject and ReadTypeValue recurse through nested serializable types and arrays, passing one
 * offset by reference so each read starts where the last stopped. Field order and byte widths must
 * match LightMessageEncoder exactly, and failures inside the JSON and binary paths are logged and
 * yield null.
 */
using System;
using System.Reflection;
using System.Text;
using SimpleJson;
using UnityEngine;

namespace LightNet
{
    public static class LightMessageDecoder
    {
        public static object UnPackMessage(BinaryPacket binPack)
        {
            object msg = null;
            if (binPack.protocalID == LightMessageRegister.JSON_PROTOCAL)
            {
                // Only the first Length bytes are decoded, so data may be a larger buffer than the
                // message itself.
                string json = Encoding.UTF8.GetString(binPack.data, 0, binPack.Length);
                msg = UnPackJson(json);
            }
            else
            {
                // The binary path gets the whole array and no length; how far reading goes depends
                // only on the registered type's field layout.
                msg = UnPackBinary(binPack.protocalID, binPack.data);
            }
            return msg;
        }

        static object UnPackJson(string json)
        {
            try
            {
                // The outer object carries the ID under msg_id and the payload under msg, the
                // layout PackJsonMessageID produces. Parsing the ID from its string form means a
                // non-integer or out-of-range value, such as 70000, throws and is handled by the
                // catch below.
                var jsonObj = SimpleJson.SimpleJson.DeserializeObject(json) as JsonObject;
                ushort msgID = ushort.Parse(jsonObj["msg_id"].ToString());
                if (LightMessageRegister.MessageID2Type.ContainsKey(msgID))
                {
                    // The nested msg object is turned back into text so Unity's JsonUtility can
                    // fill an instance of the registered type.
                    string msgContent = jsonObj["msg"].ToString();
                    Type t = LightMessageRegister.MessageID2Type[msgID];
                    var data = JsonUtility.FromJson(msgContent, t);
                    if (data == null)
                    {
                        Debug.LogWarning("Message deserialize failed:" + msgID);
                    }
                    return data;
                }
                else
                {
                    Debug.LogWarning("Message is not registed:" + msgID);
                    return null;
                }
            }
            catch (Exception e)
            {
                // A non-object payload, a missing key or a malformed ID all throw inside the try
                // and end here, with the raw text logged.
                Debug.LogWarning("Invalid message from server:" + json + "\n" + e.ToString());
                return null;
            }
        }

        static object UnPackBinary(ushort _protocalID, Byte[] bytes)
        {
            try
            {
                // For binary messages the protocol ID doubles as the message ID, as
                // LightMessageRegister.GetProtocal assigns it.
                if (LightMessageRegister.MessageID2Type.ContainsKey(_protocalID))
                {
                    Type t = LightMessageRegister.MessageID2Type[_protocalID];
                    // Decoding starts at byte zero of the payload; data holds no header of its
                    // own.
                    int offset = 0;
                    var msgObj = ReadObject(t, bytes, ref offset);
                    if (msgObj == null)
                    {
                        Debug.LogWarning("Message deserialize failed:" + t.Name);
                    }
                    return msgObj;
                }
                else
                {
                    Debug.LogWarning("Message is not registed:" + _protocalID);
                    return null;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Invalid message from server:" + _protocalID + "\n" + e.ToString());
                return null;
            }
        }

        static object ReadObject(Type t, Byte[] bytes, ref int offset)
        {
            // The type needs a parameterless constructor. Every public instance field is then
            // overwritten from the stream, in the order GetFieldInfoList returns, which is the
            // same order the encoder writes.
            var obj = Activator.CreateInstance(t);
            var fields = LightMessageRegister.GetFieldInfoList(t);
            foreach (var f in fields)
            {
                var fieldType = f.FieldType;
                // Field attributes select packed floats and fixed-size strings further down; the
                // register caches them per field.
                var fieldAttributes = LightMessageRegister.GetCustomAttributes(f);
                var fieldValue = ReadTypeValue(bytes, ref offset, fieldType, fieldAttributes);
                f.SetValue(obj, fieldValue);
            }
            return obj;
        }

        static object ReadTypeValue(Byte[] bytes, ref int offset, Type t, object[] attributes)
        {
            // Each numeric branch reads the type's fixed width at offset and advances offset by
            // the same amount, e.g. an int at offset 6 reads bytes 6 to 9 and leaves offset at 10.
            // Values come back boxed, so SetValue receives the exact field type.
            object obj = null;
            if (t == typeof(int))
            {
                obj = BitConverter.ToInt32(bytes, offset);
                offset += 4;
            }
            else if (t == typeof(short))
            {
                obj = BitConverter.ToInt16(bytes, offset);
                offset += 2;
            }
            else if (t == typeof(long))
            {
                obj = BitConverter.ToInt64(bytes, offset);
                offset += 8;
            }
            else if (t == typeof(uint))
            {
                obj = BitConverter.ToUInt32(bytes, offset);
                offset += 4;
            }
            else if (t == typeof(ushort))
            {
                obj = BitConverter.ToUInt16(bytes, offset);
                offset += 2;
            }
            else if (t == typeof(ulong))
            {
                obj = BitConverter.ToUInt64(bytes, offset);
                offset += 8;
            }
            else if (t == typeof(string))
            {
                obj = ReadString(bytes, ref offset, attributes);
            }
            else if (t == typeof(float))
            {
                obj = ReadFloat(bytes, ref offset, attributes);
            }
            else if (t == typeof(double))
            {
                obj = BitConverter.ToDouble(bytes, offset);
                offset += 8;
            }
            else if (t == typeof(bool))
            {
                // One byte per bool, matching BinaryWriter.Write(bool); any non-zero byte reads as
                // true.
                obj = BitConverter.ToBoolean(bytes, offset);
                offset += 1;
            }
            else if (t == typeof(Byte))
            {
                obj = bytes[offset];
                offset += 1;
            }
            else if (t == typeof(Vector2))
            {
                // x is read before y, and both follow the field's float packing attributes, so a
                // packed Vector2 takes 4 bytes and a plain one 8.
                obj = new Vector2()
                {
                    x = ReadFloat(bytes, ref offset, attributes),
                    y = ReadFloat(bytes, ref offset, attributes)
                };
            }
            else if (t == typeof(Vector2[]) || t == typeof(System.Collections.Generic.IList<Vector2>))
            {
                // Vector2[] and IList<Vector2> share one wire layout: an int count, then x,y
                // pairs. An IList<Vector2> field receives a Vector2[] here.
                obj = ReadVector2Array(bytes, ref offset, attributes);
            }
            else if (t.IsArray)
            {
                // Other arrays use the same int count prefix; the field's attributes apply to each
                // element, so a FixedSizeString on a string[] fixes every element's size.
                obj = ReadArray(t.GetElementType(), bytes, ref offset, attributes);
            }
            else if (t.IsSerializable)
            {
                // Nested serializable types are read inline, with no length or type marker,
                // continuing at the same offset.
                obj = ReadObject(t, bytes, ref offset);
            }
            else
            {
                // An unknown type contributes null and consumes no bytes.
                Debug.LogWarning("Unsupported Type:" + t.Name);
            }
            return obj;
        }

        private static float ReadFloat(byte[] bytes, ref int offset, object[] attributes)
        {
            // PackFloatAsUInt16 is checked before PackFloatAsInt16; either packed form takes 2
            // bytes, a plain float 4.
            if (attributes != null && attributes.Length > 0)
            {
                PackFloatAsUInt16 float2UInt16 = LightMessageRegister.GetAttribute<PackFloatAsUInt16>(attributes);
                if (float2UInt16 != null)
                {
                    var value = float2UInt16.UnPack(BitConverter.ToUInt16(bytes, offset));
                    offset += 2;
                    return value;
                }
                PackFloatAsInt16 float2Int16 = LightMessageRegister.GetAttribute<PackFloatAsInt16>(attributes);
                if (float2Int16 != null)
                {
                    var value = float2Int16.UnPack(BitConverter.ToInt16(bytes, offset));
                    offset += 2;
                    return value;
                }
            }

            var fvalue = BitConverter.ToSingle(bytes, offset);
            offset += 4;
            return fvalue;
        }
        
        /// <summary>
        /// A FixedSizeString reads exactly size bytes and drops the zero padding the encoder added.
        /// Other strings end at the first zero byte, and that byte is consumed too.
        /// </summary>
        static string ReadString(byte[] bytes, ref int offset, object[] attributes)
        {
            if (attributes != null && attributes.Length > 0)
            {
                FixedSizeString fixedStr = LightMessageRegister.GetAttribute<FixedSizeString>(attributes);
                if (fixedStr != null)
                {
                    var fixedStrValue = Encoding.UTF8.GetString(bytes, offset, fixedStr.size).TrimEnd('\0');
                    offset += fixedStr.size;
                    return fixedStrValue;
                }
            }
            int length = 0;
            // Scans from offset for the terminator; length counts the terminator, so 'a','b',0
            // gives length 3, decodes 2 bytes and moves offset by 3.
            for (int i = 0; i < bytes.Length - offset; i++)
            {
                if (bytes[offset + i] == 0)
                {
                    length = i + 1;
                    break;
                }
            }
            // With no terminator length stays 0, so GetString below gets a count of -1 and throws,
            // which UnPackBinary catches and turns into null.
            if (length == 0)
            {
                Debug.LogWarning("String parse error");
            }
            var str = Encoding.UTF8.GetString(bytes, offset, length - 1);
            offset += length;
            return str;
        }

        static object ReadArray(Type arrayElementType, byte[] data, ref int offset, object[] attributes)
        {
            // The count is a 4-byte int; the attributes passed have no effect on an int read.
            int count = (int)ReadTypeValue(data, ref offset, typeof(int), attributes);
            // Counts above 65535 return an empty array without reading the elements, so offset
            // stops right after the count. A negative count makes CreateInstance throw, which
            // UnPackBinary's catch handles.
            if (count > UInt16.MaxValue)
            {
                Debug.LogWarning("Array count exceed max count, discard.");
                return Array.CreateInstance(arrayElementType, 0);
            }
            // Array.CreateInstance builds an array of the element type, so SetValue can assign it
            // to the typed field.
            Array dataList = Array.CreateInstance(arrayElementType, count);
            for (int i = 0; i < count; i++)
            {
                dataList.SetValue(ReadTypeValue(data, ref offset, arrayElementType, attributes), i);
            }
            return dataList;
        }

        static Vector2[] ReadVector2Array(byte[] bytes, ref int offset, object[] attributes
            )
        {
            int count = (int)ReadTypeValue(bytes, ref offset, typeof(int), attributes);
            if (count > UInt16.MaxValue)
            {
                Debug.LogWarning("Array count exceed max count, discard.");
                return new Vector2[] { };
            }
            Vector2[] dataList = new Vector2[count];

            // Attributes are looked up once for the whole array rather than per element, UInt16
            // packing before Int16 as in ReadFloat.
            if (attributes != null && attributes.Length > 0)
            {
                PackFloatAsUInt16 float2UInt16 = LightMessageRegister.GetAttribute<PackFloatAsUInt16>(attributes);
                if (float2UInt16 != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        var value = new Vector2();
                        value.x = float2UInt16.UnPack(BitConverter.ToUInt16(bytes, offset));
                        offset += 2;
                        value.y = float2UInt16.UnPack(BitConverter.ToUInt16(bytes, offset));
                        offset += 2;
                        dataList[i] = value;
                    }
                    return dataList;
                }

                PackFloatAsInt16 float2Int16 = LightMessageRegister.GetAttribute<PackFloatAsInt16>(attributes);
                if (float2Int16 != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        var value = new Vector2();
                        value.x = float2Int16.UnPack(BitConverter.ToInt16(bytes, offset));
                        offset += 2;
                        value.y = float2Int16.UnPack(BitConverter.ToInt16(bytes, offset));
                        offset += 2;
                        dataList[i] = value;
                    }
                    return dataList;
                }
            }

            // Unpacked pairs take 8 bytes each, so 3 points use 24 bytes after the count.
            for (int i = 0; i < count; i++)
            {
                var value = new Vector2();
                value.x = BitConverter.ToSingle(bytes, offset);
                offset += 4;
                value.y = BitConverter.ToSingle(bytes, offset);
                offset += 4;
                dataList[i] = value;
            }
            return dataList;
        }
    }
}
