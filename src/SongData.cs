/*
 * Holds a song's length, analyses, and int-keyed beats and changes, and writes them to a file with
 * BinaryFormatter. Load returns null if the file is missing. Otherwise it deserializes through a
 * binder that accepts only song-data types, and any other type makes Load throw a
 * SerializationException.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

[Serializable]
public class SongData
{
    public List<AnalysisData> analyses { get; private set; }
    public ReadOnlyDictionary<int, Beat> beats { get; private set; }
    public ReadOnlyDictionary<int, float> changes { get; private set; }
    public int length { get; private set; }

    public SongData(int length, List<AnalysisData> analyses, ReadOnlyDictionary<int, Beat> beats, ReadOnlyDictionary<int, float> changes)
    {
        this.analyses = analyses;
        this.length = length;
        this.beats = beats;
        this.changes = changes;
    }

    public void Save(string path)
    {
        Save(path, this);
    }
    public static SongData Load(string path)
    {
        if (!File.Exists(path)) {
            return null;
        }

        // FileShare.Read lets other readers open the file during loading. Save uses
        // FileMode.Create, which truncates an existing file.
        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
            
            object obj = new BinaryFormatter { Binder = new SongDataBinder() }.Deserialize(stream);

            return (SongData)obj;
        }
    }
    public static void Save(string path, SongData songData)
    {
        using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None)) {

            new BinaryFormatter().Serialize(stream, songData);
        }
    }

    /// <summary>
    /// Lets Load build only the types a SongData is made of, so a replaced file can't make others.
    /// </summary>
    sealed class SongDataBinder : SerializationBinder
    {
        /// <summary>
        /// int and float cover the dictionary keys and values. The generic definitions cover the
        /// collection wrappers and the default int comparer that a dictionary keyed by int is
        /// serialized with.
        /// </summary>
        static readonly Type[] types = { typeof(SongData), typeof(AnalysisData), typeof(Onset), typeof(Beat), typeof(int), typeof(float) };
        static readonly Type[] generics = { typeof(List<>), typeof(Dictionary<,>), typeof(ReadOnlyDictionary<,>), typeof(KeyValuePair<,>), EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition() };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType returns null for a name it cannot resolve, and IsSongDataType rejects
            // null.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (!IsSongDataType(type))
            {
                throw new SerializationException("Not a type of song data: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Recurses through array elements and generic arguments. For example,
        /// ReadOnlyDictionary&lt;int, Beat&gt; passes because its definition, int and Beat are all
        /// listed, while List&lt;string&gt; fails on string.
        /// </summary>
        static bool IsSongDataType(Type type)
        {
            return type != null && (types.Contains(type)
                || type.IsArray && IsSongDataType(type.GetElementType())
                || type.IsGenericType && generics.Contains(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsSongDataType));
        }
    }
}
