// Stand-in for the art that Unity builds into the player's resources: an asset described in a plain JSON file,
// <Resources.folder>/<path>.json, is built from it (the same file serves the asset whatever bundle it is asked from).
// A game object: { "position": [x,y,z], "rotation": [euler x,y,z], "scale": [x,y,z], "components": { "Type": {fields} },
// "children": [ { "name": ..., the same } ] }; it stays a placeholder (parts it lacks are blank). Any other asset:
// { "field or property": value }. A value is a number, string, bool, array or object (a class instance, or a Unity
// asset given inline, with its "name"); a string for a Unity asset is the path of another resource; a Vector3 is
// [x,y,z], a Quaternion its Euler angles. Fields are set by name, public or not, as Unity's serializer does. A file
// holding only a string is the same asset as the resource of that path (models that share one skeleton).
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class ResourceFile
    {
        private const BindingFlags es_Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static Object Load(Type type, string path, string name = null)
        {
            if (Resources.folder == null) return null;
            string file = Path.Combine(Resources.folder, path + ".json");
            if (!File.Exists(file)) return null;
            name = name ?? Path.GetFileNameWithoutExtension(path);
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                return doc.RootElement.ValueKind == JsonValueKind.String ? Load(type, doc.RootElement.GetString(), name) : Build(type, doc.RootElement, name);
        }

        private static Object Build(Type type, JsonElement e, string name)
        {
            if (e.TryGetProperty("name", out JsonElement n)) name = n.GetString();
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = BuildObject(e, name, null);
                return type == typeof(GameObject) ? (Object)go : go.m_Components.Find(c => type.IsInstanceOfType(c));
            }
            Object o = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
            o.name = name;
            Fill(o, e);
            return o;
        }

        private static GameObject BuildObject(JsonElement e, string name, Transform parent)
        {
            var go = new GameObject(name, true) { m_Placeholder = true };
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.TryGetProperty("position", out JsonElement p)) go.transform.localPosition = (Vector3)Value(typeof(Vector3), p);
            if (e.TryGetProperty("rotation", out JsonElement r)) go.transform.localRotation = (Quaternion)Value(typeof(Quaternion), r);
            if (e.TryGetProperty("scale", out JsonElement s)) go.transform.localScale = (Vector3)Value(typeof(Vector3), s);
            if (e.TryGetProperty("components", out JsonElement cs))
                foreach (JsonProperty c in cs.EnumerateObject())
                {
                    Type t = FindType(c.Name) ?? throw new InvalidDataException("Unknown component " + c.Name + " in resource " + name);
                    var comp = (Component)Activator.CreateInstance(t, true);
                    go.Attach(comp);
                    Fill(comp, c.Value);
                }
            if (e.TryGetProperty("children", out JsonElement ch))
                foreach (JsonElement c in ch.EnumerateArray())
                    BuildObject(c, c.GetProperty("name").GetString(), go.transform);
            return go;
        }

        private static Type FindType(string name)
        {
            foreach (Assembly a in System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Component).Assembly).Assemblies)   // the game this stand-in runs (a test may load several)
            {
                Type t = a.GetType(name, false);
                if (t != null) return t;
                foreach (Type u in a.GetTypes())
                    if (u.Name == name && typeof(Component).IsAssignableFrom(u)) return u;
            }
            return null;
        }

        private static void Fill(object target, JsonElement e)
        {
            foreach (JsonProperty m in e.EnumerateObject())
            {
                if (m.Name == "name" && target is Object) continue;
                for (Type t = target.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(m.Name, es_Members | BindingFlags.DeclaredOnly);
                    if (f != null) { f.SetValue(target, Value(f.FieldType, m.Value)); break; }
                    PropertyInfo pr = t.GetProperty(m.Name, es_Members | BindingFlags.DeclaredOnly);
                    if (pr != null) { pr.SetValue(target, Value(pr.PropertyType, m.Value)); break; }
                    if (t.BaseType == null) throw new InvalidDataException("No member " + m.Name + " in " + target.GetType().Name);
                }
            }
        }

        private static object Value(Type type, JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (type == typeof(string)) return e.GetString();
            if (type == typeof(bool)) return e.GetBoolean();
            if (type.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt32());
            if (type.IsPrimitive) return Convert.ChangeType(e.GetDouble(), type);
            if (type == typeof(Vector3)) return new Vector3(e[0].GetSingle(), e[1].GetSingle(), e[2].GetSingle());
            if (type == typeof(Quaternion)) return Quaternion.Euler(e[0].GetSingle(), e[1].GetSingle(), e[2].GetSingle());
            if (type.IsArray)
            {
                Array a = Array.CreateInstance(type.GetElementType(), e.GetArrayLength());
                int i = 0;
                foreach (JsonElement x in e.EnumerateArray()) a.SetValue(Value(type.GetElementType(), x), i++);
                return a;
            }
            if (typeof(Object).IsAssignableFrom(type))
                return e.ValueKind == JsonValueKind.String ? Resources.Load(e.GetString(), type) : Build(type, e, string.Empty);
            object o = Activator.CreateInstance(type, true);
            Fill(o, e);
            return o;
        }
    }
}
