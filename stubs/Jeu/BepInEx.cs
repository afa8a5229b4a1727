// Stand-in du chargeur de mods (BepInEx) : les attributs d'un plug-in, ses réglages, les
// raccourcis clavier, et le chargement qui crée chaque plug-in sur son GameObject, dans l'ordre de
// ses dépendances douces, en remplissant Chainloader.PluginInfos.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID;
        public DependencyFlags Flags;
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public BaseUnityPlugin Instance;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // Charge les assemblages nommés et crée leurs plug-ins : une dépendance présente passe avant
        // ce qui en dépend.
        public static void Charger(params string[] assemblages)
        {
            // Unlike BepInEx, which scans its plugins folder and skips a plug-in whose hard
            // dependency is missing, this stub loads only the named assemblies and silently passes
            // over any missing dependency.
            var types = assemblages.Select(Assembly.Load).SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null).ToList();
            var faits = new HashSet<Type>();
            void Creer(Type t)
            {
                if (!faits.Add(t)) return;
                foreach (var d in t.GetCustomAttributes<BepInDependency>())
                    foreach (var avant in types.Where(x => x.GetCustomAttribute<BepInPlugin>().GUID == d.DependencyGUID)) Creer(avant);
                var meta = t.GetCustomAttribute<BepInPlugin>();
                var info = new PluginInfo { Metadata = meta };
                PluginInfos[meta.GUID] = info;
                info.Instance = (BaseUnityPlugin)new GameObject(meta.Name).AddComponent(t);
            }
            foreach (var t in types) Creer(t);
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public override string ToString() => Section + "." + Key;
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Borner(object valeur);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        internal override object Borner(object v) => ((T)v).CompareTo(MinValue) < 0 ? MinValue : ((T)v).CompareTo(MaxValue) > 0 ? MaxValue : v;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        /// <summary>
        /// The tags are dropped in this stub, whereas BepInEx keeps them in the Tags property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public object DefaultValue { get; protected set; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }

        // Le texte d'un réglage, comme un joueur l'écrit dans le fichier : booléen, nombre,
        // couleur (RRGGBBAA), raccourci (« K + LeftShift »), énumération ou texte.
        public void SetSerializedValue(string texte)
        {
            // A value that does not parse throws here, and the host prints the message. BepInEx
            // instead logs a warning and leaves the setting unchanged.
            texte = texte.Trim();
            var t = SettingType;
            if (t == typeof(bool)) BoxedValue = bool.Parse(texte);
            else if (t == typeof(float)) BoxedValue = float.Parse(texte, CultureInfo.InvariantCulture);
            else if (t == typeof(int)) BoxedValue = int.Parse(texte, CultureInfo.InvariantCulture);
            else if (t == typeof(Color)) BoxedValue = ColorUtility.TryParseHtmlString(texte, out var c) ? c : throw new FormatException(texte);
            else if (t == typeof(KeyboardShortcut)) BoxedValue = KeyboardShortcut.Deserialize(texte);
            else if (t.IsEnum) BoxedValue = Enum.Parse(t, texte, true);
            else BoxedValue = texte;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T valeur;

        internal ConfigEntry(ConfigDefinition definition, T defaut, ConfigDescription description)
        {
            Definition = definition;
            Description = description;
            DefaultValue = defaut;
            Value = defaut;
        }

        public T Value
        {
            get => valeur;
            set => valeur = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Borner(value) : value;
        }

        public override Type SettingType => typeof(T);
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>
    /// This stub reads and writes no .cfg file, unlike BepInEx's ConfigFile, which is tied to a
    /// file path and saves settings there.
    /// </summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> entrees = new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var deja = entrees.FirstOrDefault(e => e.Key.Section == section && e.Key.Key == key).Value;
            if (deja is ConfigEntry<T> meme) return meme;
            var def = new ConfigDefinition(section, key);
            var entree = new ConfigEntry<T>(def, defaultValue, configDescription);
            entrees.Add(new KeyValuePair<ConfigDefinition, ConfigEntryBase>(def, entree));
            return entree;
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => entrees.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => modificateurs ?? Array.Empty<KeyCode>();
        private readonly KeyCode[] modificateurs;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            modificateurs = modifiers;
        }

        // La touche principale enfoncée à cette image, et chaque modificateur tenu.
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public static KeyboardShortcut Deserialize(string texte)
        {
            // An unknown key name throws in this stub; BepInEx logs the error and returns an empty
            // shortcut.
            var touches = texte.Split('+').Select(s => (KeyCode)Enum.Parse(typeof(KeyCode), s.Trim(), true)).ToArray();
            return touches.Length == 0 ? default : new KeyboardShortcut(touches[0], touches.Skip(1).ToArray());
        }

        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers));
    }
}
