using System;

namespace Solsarel.Core
{
    /// <summary>Turns objects into text and back (the suite's files are JSON).</summary>
    public interface IObjectSerializer
    {
        string SerializeObject(object value);

        string Serialize<T>(T value);

        T Deserialize<T>(string text);

        object Deserialize(string text, Type type);
    }
}
