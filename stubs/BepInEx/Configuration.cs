// Stand-in for BepInEx.Configuration (config files): entries bound, kept, saved to and reloaded from a .cfg text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// This stub checks nothing; BepInEx throws on a null section or key, and on one holding
        /// characters such as '=' or square brackets that would break the file.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section ?? "").GetHashCode() * 397 ^ (Key ?? "").GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        public AcceptableValueList(params T[] acceptableValues)
        {
            if (acceptableValues == null || acceptableValues.Length == 0) throw new ArgumentException("No acceptable values");
            AcceptableValues = acceptableValues;
        }
        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];
        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(x => x.Equals(v));
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(x => x.ToString()));
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        { Description = description ?? ""; AcceptableValues = acceptableValues; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class ConfigEntryBase
    {
        private static readonly Logging.ManualLogSource Log = Logging.Logger.CreateLogSource("BepInEx");
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        /// <summary>
        /// This stub drops the file argument and never checks the type; BepInEx keeps the owning
        /// ConfigFile and throws for a type its TOML converter cannot handle.
        /// </summary>
        protected internal ConfigEntryBase(ConfigFile file, ConfigDefinition def, Type type, object defaultValue, ConfigDescription desc)
        { Definition = def; SettingType = type; DefaultValue = defaultValue; Description = desc ?? ConfigDescription.Empty; }

        protected object Clamp(object value) => Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

        public string GetSerializedValue() => Format(BoxedValue);
        public void SetSerializedValue(string value)
        {
            try { BoxedValue = Parse(value, SettingType); }
            catch (Exception e) { Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }

        internal static string Format(object v) => v switch
        {
            null => "",
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString(),
        };

        internal static object Parse(string s, Type t)
        {
            // This stub keeps strings exactly as written; BepInEx escapes them on save and
            // unescapes them on load, so text with a backslash or newline round-trips differently
            // here.
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        internal void Write(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(Description.Description))
                sb.AppendLine("## " + Description.Description.Replace("\n", "\n## "));
            sb.AppendLine("# Setting type: " + SettingType.Name);
            sb.AppendLine("# Default value: " + Format(DefaultValue));
            if (Description.AcceptableValues != null) sb.AppendLine(Description.AcceptableValues.ToDescriptionString());
            sb.AppendLine(Definition.Key + " = " + GetSerializedValue());
            sb.AppendLine();
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition def, T defaultValue, ConfigDescription desc)
            : base(file, def, typeof(T), defaultValue, desc) { Value = defaultValue; }

        /// <summary>
        /// Here Value is only clamped and stored; BepInEx also raises SettingChanged and, with
        /// SaveOnConfigSet on by default, writes the file, which this stub does only on an explicit
        /// Save.
        /// </summary>
        public T Value { get => value; set => this.value = (T)Clamp(value); }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>A config file: entries by section and key, read from the file at creation/Reload, written at Save.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin owner;

        public string ConfigFilePath { get; }
        public ICollection<ConfigDefinition> Keys => entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath ?? throw new ArgumentNullException(nameof(configPath)));
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
            => Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition def, T defaultValue, ConfigDescription configDescription = null)
        {
            if (entries.TryGetValue(def, out var old))
                return old as ConfigEntry<T> ?? throw new ArgumentException($"The setting {def} is already bound with type {old.SettingType.Name}");
            var e = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            if (orphans.TryGetValue(def, out var raw)) { e.SetSerializedValue(raw); orphans.Remove(def); }
            // This stub does not write a new binding out; BepInEx saves the file after binding
            // when SaveOnConfigSet is on.
            entries[def] = e;
            return e;
        }

        /// <summary>Reads the file again: bound entries take its values, unbound ones are kept until bound.</summary>
        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                var val = line.Substring(eq + 1).Trim();
                if (entries.TryGetValue(def, out var e)) e.SetSerializedValue(val);
                else orphans[def] = val;
            }
        }

        /// <summary>Writes every section (sorted) with its entries in bind order, and values read but not bound.</summary>
        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var sb = new StringBuilder();
            if (owner != null)
            {
                sb.AppendLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
                sb.AppendLine("## Plugin GUID: " + owner.GUID);
                sb.AppendLine();
            }
            var all = entries.Keys.Concat(orphans.Keys).GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal);
            foreach (var g in all)
            {
                sb.AppendLine("[" + g.Key + "]");
                sb.AppendLine();
                foreach (var def in g)
                {
                    if (entries.TryGetValue(def, out var e)) e.Write(sb);
                    else { sb.AppendLine(def.Key + " = " + orphans[def]); sb.AppendLine(); }
                }
            }
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}
