// Stand-in for Easy Save 3 (ES3), the game's save library: each file keeps its keys as JSON.
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

/// <summary>
/// Relative paths use the working directory here, not Easy Save's persistent data folder.
/// </summary>
public static class ES3
{
    public static void Save<T>(string key, T value, string filePath)
    {
        JObject file = Read(filePath) ?? new JObject();
        file[key] = JToken.FromObject(value);
        File.WriteAllText(filePath, file.ToString());
    }

    public static T Load<T>(string key, string filePath, T defaultValue)
    {
        JToken value = Read(filePath)?[key];
        return value == null ? defaultValue : value.ToObject<T>();
    }

    public static bool FileExists(string filePath)
    {
        return File.Exists(filePath);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void DeleteFile(string filePath)
    {
        File.Delete(filePath);
    }

    static JObject Read(string filePath)
    {
        return File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : null;
    }
}
