// Stand-in for Easy Save 3 (ES3): Save/Load/KeyExists of a value under a key in a save file, and the
// [ES3Serializable] attribute.
// Storage: one JSON file per save name (the `file` argument) in ES3.SaveFolder, holding an object of
// key -> value. ES3.SaveFolder defaults to "saves" beside the program (AppContext.BaseDirectory);
// the environment variable GAME_SAVE_DIR overrides the default; code may also set it.
// What is saved: public instance fields and non-public ones marked [ES3Serializable] (also the backing
// field of a property marked [field: ES3Serializable]); not properties, not [NonSerialized] or static
// fields. Runtime types ($type) and shared object references ($id/$ref) survive a round trip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ES3SerializableAttribute : Attribute { }

public static class ES3
{
    private static string _saveFolder;

    public static string SaveFolder
    {
        get => _saveFolder ??= Environment.GetEnvironmentVariable("GAME_SAVE_DIR") is { Length: > 0 } dir
            ? dir : Path.Combine(AppContext.BaseDirectory, "saves");
        set => _saveFolder = value;
    }

    private static readonly JsonSerializerSettings Settings = new()
    {
        ContractResolver = new FieldResolver(),
        TypeNameHandling = TypeNameHandling.Auto,
        PreserveReferencesHandling = PreserveReferencesHandling.Objects,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        DateParseHandling = DateParseHandling.None,
    };

    private static string PathOf(string file) => Path.Combine(SaveFolder, file);

    private static JObject Read(string file)
    {
        var path = PathOf(file);
        if (!File.Exists(path)) return new JObject();
        using var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None };
        return JObject.Load(reader);
    }

    public static void Save(string key, object value, string file)
    {
        var root = Read(file);
        using (var writer = new JTokenWriter())
        {
            JsonSerializer.Create(Settings).Serialize(writer, value, typeof(object));
            root[key] = writer.Token ?? JValue.CreateNull();
        }
        Directory.CreateDirectory(SaveFolder);
        File.WriteAllText(PathOf(file), root.ToString(Formatting.Indented));
    }

    public static object Load(string key, string file)
    {
        var token = Read(file)[key] ?? throw new KeyNotFoundException($"Key \"{key}\" was not found in {file}");
        using var reader = token.CreateReader();
        return JsonSerializer.Create(Settings).Deserialize(reader, typeof(object));
    }

    public static bool KeyExists(string key, string file) => Read(file).ContainsKey(key);

    private class FieldResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(ES3SerializableAttribute))))
                        members.Add(f);
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Readable = p.Writable = true;
            p.Ignored = false;
            if (member.Name.StartsWith('<') && member.Name.EndsWith(">k__BackingField"))
                p.PropertyName = member.Name[1..member.Name.IndexOf('>')];
            return p;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            var contract = base.CreateContract(objectType);
            // lists and dictionaries keep their identity too; arrays cannot (Newtonsoft's limit)
            if (contract is JsonArrayContract && !objectType.IsArray || contract is JsonDictionaryContract)
                contract.IsReference = true;
            return contract;
        }
    }
}
