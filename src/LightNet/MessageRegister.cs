/*
 * Builds, on first use, the tables mapping message types to IDs and protocols, and caches the
 * reflection data both codecs rely on. The static constructor scans every type in the assembly
 * holding LightMessageRegister for a MessageID attribute and registers each one with a non-zero
 * ID. Field lists and field attributes are cached so the encoder and decoder walk the same fields
 * in the same order. LightNetBehaviour offers connection hooks that do nothing unless a subclass
 * overrides them.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using LightNet;
using System.Linq;
using UnityEngine;

namespace LightNet
{
    public abstract class CmdOrRpc
    {

    }

    public abstract class UdpCmdOrRpc : CmdOrRpc
    {
    }

    public static class LightMessageRegister
    {
        /// <summary>
        /// JSON messages carry this value as their protocol ID while binary messages carry their
        /// own message ID, so a binary message with this ID would be decoded as JSON.
        /// </summary>
        public const ushort JSON_PROTOCAL = 10352;
        public const string MSG_ID = "msg_id";
        public const string MSG_CONTENT = "msg";

        /// <summary>
        /// Field attribute arrays keyed by FieldInfo.MetadataToken.
        /// </summary>
        static Dictionary<int, object[]> attributes;
        public static Dictionary<ushort, Type> MessageID2Type;
        public static Dictionary<Type, ushort> MessageType2ID;
        public static Dictionary<Type, ushort> MessageProtocal;
        /// <summary>
        /// Records whether each registered type carries the Discardable attribute.
        /// </summary>
        public static Dictionary<Type, Boolean> MessageDiscardable;

        static LightMessageRegister()
        {
            MessageID2Type = new Dictionary<ushort, Type>();
            MessageType2ID = new Dictionary<Type, ushort>();
            MessageProtocal = new Dictionary<Type, ushort>();
            MessageDiscardable = new Dictionary<Type, bool>();

            attributes = new Dictionary<int, object[]>();
            Type[] allTypes = Assembly.GetAssembly(typeof(LightMessageRegister)).GetTypes();
            for (int i = 0; i < allTypes.Length; ++i)
            {
                // GetMessageID returns 0 for a type with no MessageID attribute, so 0 is never a
                // registered ID.
                if (GetMessageID(allTypes[i]) > 0)
                {
                    RegisterMessage(allTypes[i]);
                }
            }
        }

        static void RegisterMessage(Type _type)
        {

            ushort msgID = GetMessageID(_type);
            // On a clash the first type registered keeps the ID, and the later one is skipped with
            // a warning.
            if (MessageID2Type.ContainsKey(msgID) || MessageType2ID.ContainsKey(_type))
            {
                LogUtility.LogWarning("Duplicate Message Registed:" + _type.Name + " with ID=" + msgID);
            }
            else
            {
                MessageID2Type.Add(msgID, _type);
                MessageType2ID.Add(_type, msgID);
                // Must follow the MessageType2ID insert, because GetProtocal reads it for binary
                // types.
                MessageProtocal.Add(_type, GetProtocal(_type));
                MessageDiscardable.Add(_type, ContainsAttribute<Discardable>(_type));
            }
        }

        static ushort GetProtocal(Type _type)
        {
            // Types without a Protocal attribute, or with a non-Binary kind, use JSON.
            ushort protocal = JSON_PROTOCAL;
            var attributes = _type.GetCustomAttributes(typeof(Protocal), false);
            if (attributes.Length > 0)
            {
                Protocal protocalAttribute = attributes[0] as Protocal;
                if (protocalAttribute.type == ProtocalKind.Binary)
                {
                    protocal = MessageType2ID[_type];
                }
            }
            return protocal;
        }
        
        static Boolean ContainsAttribute<T>(Type _type)
        {
            var attributes = _type.GetCustomAttributes(typeof(T), false);
            return attributes.Length > 0;
        }

        static ushort GetMessageID(Type _type)
        {
            var attributes = _type.GetCustomAttributes(typeof(LightNet.MessageID), false);
            if (attributes.Length > 0)
            {
                LightNet.MessageID messageID = attributes[0] as LightNet.MessageID;
                return messageID.id;
            }
            return 0;
        }

        public static object[] GetCustomAttributes(FieldInfo field)
        {
            // The lock lets several threads share the cache; each field's attributes are read once
            // and the same array is returned afterwards.
            lock (attributes)
            {
                int token = field.MetadataToken;
                if (!attributes.ContainsKey(token))
                {
                    attributes.Add(token, field.GetCustomAttributes(false));
                }
                return attributes[token];
            }
        }

        public static T GetAttribute<T>(object[] attributes) where T : class
        {
            if (attributes != null)
            {
                for (int i = 0; i < attributes.Length; i++)
                {
                    // Returns the first attribute assignable to T, or null when none is or the
                    // array is null.
                    var value = attributes[i] as T;
                    if (value != null)
                        return value;
                }
            }

            return null;
        }

        static Dictionary<Type, List<FieldInfo>> fieldsMap = new Dictionary<Type, List<FieldInfo>>();
        public static List<FieldInfo> GetFieldInfoList(Type type)
        {
            List<FieldInfo> fields = null;
            if (!fieldsMap.TryGetValue(type, out fields))
            {
                // Includes inherited public fields; sorting by metadata token fixes one order that
                // both codecs use for the wire layout.
                FieldInfo[] publicFields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
                fields = publicFields.OrderBy(f => f.MetadataToken).ToList();
                fieldsMap.Add(type, fields);
            }
            return fields;
        }

    }

    public class LightNetBehaviour : MonoBehaviour
    {
        public virtual void OnConnected() { }

        public virtual void OnDisconnected() { }

        public virtual void OnReConnected() { }

        public virtual void OnSystemError(int code) { }

    }
}
