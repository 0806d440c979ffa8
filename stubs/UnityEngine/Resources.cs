// Stand-in for Unity's Resources.Load and TextAsset: text files from Resources/ beside the build output.
using System;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        // path without extension, e.g. "XML/Item" -> Resources/XML/Item.xml; null if absent.
        public static Object Load(string path)
        {
            foreach (string extension in new[] { ".txt", ".xml", ".bytes" })
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
                if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }
}
