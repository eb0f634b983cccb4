using System;
using System.Collections.Generic;
using System.Reflection;
using game.mono.ai;
using pure.database.tree;
using pure.refactor.serialize;
using pure.utils.mathTools;

// Tree bytes in the layout Bin2Tree reads: string table block, then node blocks.
sealed class TreeBytes
{
    readonly List<string> _strings = new List<string>();

    int S(string s)
    {
        var i = _strings.IndexOf(s);
        if (i < 0) { _strings.Add(s); i = _strings.Count - 1; }
        return i;
    }

    internal static ByteWriter Child(Action<ByteWriter> fill)
    {
        var w = new ByteWriter();
        fill(w);
        return w;
    }

    // fields: name followed by a value writer; values are int (or enum), float, bool, Vector2 or string.
    public ByteWriter Node(Type t, object[] fields, params ByteWriter[] children)
    {
        return Child(w =>
        {
            w.WriteInt(GUID.GetHashCode(t.FullName));
            w.WriteChild(Child(f =>
            {
                for (var i = 0; i < fields.Length; i += 2)
                {
                    f.WriteInt(S((string)fields[i]));
                    var v = fields[i + 1];
                    f.WriteChild(Child(b =>
                    {
                        if (v is string s) b.WriteInt(S(s));
                        else if (v is float x) b.WriteFloat(x);
                        else if (v is bool o) b.WriteByte((byte)(o ? 1 : 0));
                        else if (v is UnityEngine.Vector2 p) { b.WriteFloat(p.x); b.WriteFloat(p.y); }
                        else b.WriteInt(Convert.ToInt32(v));
                    }));
                }
            }));
            w.WriteInt(children.Length);
            foreach (var c in children) w.WriteChild(c);
        });
    }

    // An old-format tree file (TreePackageExpired): string table, then (name, tree) entries.
    public byte[] Package(string name, ByteWriter root)
    {
        var n = S(name);
        return Child(w => { w.WriteChild(Child(s => { foreach (var x in _strings) s.WriteString(x); })); w.WriteChild(Child(l => { l.WriteInt(n); l.WriteChild(root); })); }).ToBuffer();
    }

    public byte[] Tree(ByteWriter root)
    {
        return Child(w => { w.WriteChild(Child(s => { foreach (var x in _strings) s.WriteString(x); })); w.WriteChild(root); }).ToBuffer();
    }

    // What the engine's serializer fills in a TreeData_Dll component.
    public static void Serialize<T>(TreeData_Dll<T> c, byte[] data) where T : TreeCore
    {
        var t = typeof(TreeData_Dll<T>);
        t.GetField("_data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, data);
        t.GetField("_contentHash", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, data.Length * 31 + data[data.Length - 1]);
    }
}
