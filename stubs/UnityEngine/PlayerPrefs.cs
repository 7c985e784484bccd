// Stand-in for the engine's PlayerPrefs: kept in playerprefs.xml under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.xml";

        static Dictionary<string, object> s_values;
        static string s_loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        // Read from the file on first use, and again when the folder has changed.
        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                // When persistentDataPath points elsewhere, values that were set but never saved
                // are dropped and the file in the new folder is read.
                if (s_values != null && s_loadedFrom == path) return s_values;
                s_values = new Dictionary<string, object>();
                s_loadedFrom = path;
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("pref"))
                    {
                        string key = e.GetAttribute("key");
                        string type = e.GetAttribute("type");
                        string text = e.InnerText;
                        if (type == "int") s_values[key] = int.Parse(text, CultureInfo.InvariantCulture);
                        else if (type == "float") s_values[key] = float.Parse(text, CultureInfo.InvariantCulture);
                        else s_values[key] = text;
                    }
                }
                return s_values;
            }
        }

        internal static void Forget()
        {
            s_values = null;
            s_loadedFrom = null;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is int ? (int)value : 0;
        }

        public static float GetFloat(string key)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is float ? (float)value : 0f;
        }

        public static string GetString(string key)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is string ? (string)value : "";
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        /// <summary>
        /// Only this writes the file in this stub; values set and never saved are lost, whereas the
        /// engine also writes its preferences when the application quits.
        /// </summary>
        public static void Save()
        {
            Dictionary<string, object> values = Values;
            Directory.CreateDirectory(Application.persistentDataPath);
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("playerprefs");
            doc.AppendChild(root);
            foreach (KeyValuePair<string, object> pair in values)
            {
                XmlElement e = doc.CreateElement("pref");
                e.SetAttribute("key", pair.Key);
                if (pair.Value is int)
                {
                    e.SetAttribute("type", "int");
                    e.InnerText = ((int)pair.Value).ToString(CultureInfo.InvariantCulture);
                }
                else if (pair.Value is float)
                {
                    e.SetAttribute("type", "float");
                    e.InnerText = ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    e.SetAttribute("type", "string");
                    e.InnerText = (string)pair.Value;
                }
                root.AppendChild(e);
            }
            doc.Save(FilePath);
        }
    }
}
