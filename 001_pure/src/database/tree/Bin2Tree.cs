/*
 * Builds TreeCore object graphs from bytes. A map from hashed type name to concrete type is built
 * once, when the class is first used. Read loads the string table and then the root node. ReadNode
 * creates each node, gives it the next pre-order index, fills public fields by name through
 * ReadFields and read_value, and recurses into child blocks that AddNode attaches. Unknown type
 * codes and unsupported field types throw.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using pure.refactor;
using pure.refactor.serialize;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.database.tree
{
    // Node layout: int code (GUID hash of the class's full name), a field block, an int child
    // count and one child block per child. A field block holds (string index of the field name,
    // value block) pairs, so fields missing from a class are skipped. Strings are indexes into the
    // string table, -1 for null.
    public static class Bin2Tree
    {
        /// <summary>
        /// Covers only types in TreeCore's own assembly, because Scan walks the assembly of the
        /// type it is given.
        /// </summary>
        private static readonly Dictionary<int, Type> s_nodes = Scan(typeof(TreeCore));

        public static T Read<T>(byte[] data, string name) where T : TreeCore
        {
            var pool = new List<string>();
            IByteReader reader = new ByteReader(data);
            var strings = reader.ReadChild();
            while (strings.byteAvailable > 0)
            {
                pool.Add(strings.ReadString());
            }
            var index = 0;
            // index starts at 0, so the root gets treeIndex 0. A root of a type other than T
            // throws with the given name.
            if (ReadNode(reader.ReadChild(), pool, ref index) is T tree)
            {
                return tree;
            }
            throw new Exception($"{name} is not a tree of {typeof(T)}");
        }

        internal static TreeCore ReadNode(IByteReader bytes, IList<string> stringPool, ref int index)
        {
            var code = bytes.ReadInt();
            if (!s_nodes.TryGetValue(code, out var type))
            {
                throw new Exception($"tree node {code} is not defined");
            }
            var node = (TreeCore)Activator.CreateInstance(type);
            // index is shared by ref across the recursion, so numbering is pre-order: root 0,
            // first child 1, that child's own children next, then the second child.
            node.treeIndex = index++;
            ReadFields(node, bytes, stringPool);
            for (int i = 0, n = bytes.ReadInt(); i < n; i++)
            {
                node.AddNode(ReadNode(bytes.ReadChild(), stringPool, ref index));
            }
            return node;
        }

        internal static Dictionary<int, Type> Scan(Type baseType)
        {
            var map = new Dictionary<int, Type>();
            foreach (var t in baseType.Assembly.GetTypes())
            {
                // Only concrete, closed types with a parameterless constructor qualify, since
                // Activator.CreateInstance needs one. Two types whose names hash to the same code
                // make Dictionary.Add throw.
                if (!t.IsAbstract && !t.ContainsGenericParameters && baseType.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    map.Add(GUID.GetHashCode(t.FullName), t);
                }
            }
            return map;
        }

        internal static void ReadFields(object target, IByteReader bytes, IList<string> stringPool)
        {
            var block = bytes.ReadChild();
            var type = target.GetType();
            while (block.byteAvailable > 0)
            {
                // A name with no public instance field gives null. Its value block is still read,
                // so the stream stays in step and the value is skipped, as are readonly fields.
                var field = type.GetField(ByteArrayTools.ReadString(block, stringPool), BindingFlags.Public | BindingFlags.Instance);
                var value = block.ReadChild();
                if (field != null && !field.IsInitOnly)
                {
                    field.SetValue(target, read_value(field.FieldType, value, stringPool));
                }
            }
        }

        private static object read_value(Type t, IByteReader r, IList<string> pool)
        {
            // Enums are stored as their int value and rebuilt with Enum.ToObject, whatever their
            // underlying type.
            if (t.IsEnum) return Enum.ToObject(t, r.ReadInt());
            if (t == typeof(int)) return r.ReadInt();
            if (t == typeof(float)) return r.ReadFloat();
            if (t == typeof(bool)) return r.ReadBool();
            if (t == typeof(string)) return ByteArrayTools.ReadString(r, pool);
            if (t == typeof(long)) return r.ReadLong();
            if (t == typeof(double)) return r.ReadDouble();
            if (t == typeof(byte)) return r.ReadByte();
            if (t == typeof(short)) return r.ReadShort();
            if (t == typeof(HashCode)) return r.ReadHash();
            if (t == typeof(Vector2)) return new Vector2(r.ReadFloat(), r.ReadFloat());
            if (t == typeof(Vector3)) return new Vector3(r.ReadFloat(), r.ReadFloat(), r.ReadFloat());
            if (t == typeof(Color)) return new Color(r.ReadFloat(), r.ReadFloat(), r.ReadFloat(), r.ReadFloat());
            if (t.IsArray)
            {
                // Arrays are an int count followed by one child block per element, so each element
                // carries its own length. Example: int[] {5, 6} is count 2, then two 4-byte
                // blocks.
                var array = Array.CreateInstance(t.GetElementType(), r.ReadInt());
                for (var i = 0; i < array.Length; i++)
                {
                    array.SetValue(read_value(t.GetElementType(), r.ReadChild(), pool), i);
                }
                return array;
            }
            // Only structs marked with SerializeStructAttribute are read. The instance is boxed so
            // that SetValue in ReadFields changes the box rather than a copy.
            if (t.IsValueType && t.IsDefined(typeof(SerializeStructAttribute), false))
            {
                var boxed = Activator.CreateInstance(t);
                ReadFields(boxed, r, pool);
                return boxed;
            }
            throw new Exception($"field type {t} can not be read");
        }
    }
}
