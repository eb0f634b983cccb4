/*
 * JSON contracts: objects that serialize themselves to a JsonObject for a usage, objects that can
 * resave, value and container kind enums, a chainable write stream, and a text layout mode.
 */
using System;

namespace pure.utils.json
{
    public interface IJsonable
    {
        JsonObject ToJson(JsonDataUsage usage);
        JsonDataUsage jsonUsage { get; }
    }
    
    public interface IResavble
    {
        void Resave();
    }
    
    /// <summary>
    /// Numbering starts at 1, so a default JsonValueType is 0 and matches no named case; Custom
    /// sits apart at 0xFF.
    /// </summary>
    public enum JsonValueType
    {
        Array = 1,
        Object = 2,
        String = 3,
        Number = 4,
        NullValue = 5,
        Boolean = 6,
        None = 7,
        Custom = 0xFF,
    }
    
    public enum JsonContainerType
    {
        Array,
        Object
    }
    
    /// <summary>
    /// Each Write returns a stream, so calls can chain, as in Write('{').WriteLine().
    /// </summary>
    public interface IJsonWriteStream
    {
        IJsonWriteStream Write(char ch);
        IJsonWriteStream Write(string str);
        IJsonWriteStream WriteLine(string str = "");
        IJsonWriteStream Write(char ch, int repeat);
    }

    /// <summary>
    /// No access modifier, so this enum is internal to its assembly.
    /// </summary>
    enum JsonTextMode
    {
        Compact,
        Indent
    }
}
