// Stands in for InControl's binding sources (a key combo or a mouse control bound to an action) and its listen options.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace InControl
{
    public abstract class BindingSource
    {
        public abstract string Name { get; }
        public abstract float GetValue();

        // The saved form, e.g. "Key:Control+C" or "Mouse:LeftButton"; two sources are equal when it is the same.
        internal abstract string Code { get; }

        internal static BindingSource Parse(string code)
        {
            string[] parts = code.Split(':');
            if (parts.Length != 2) return null;
            if (parts[0] == "Mouse") return Enum.TryParse(parts[1], out Mouse m) ? new MouseBindingSource(m) : null;
            if (parts[0] != "Key") return null;
            var keys = new List<Key>();
            foreach (string k in parts[1].Split('+'))
            {
                if (!Enum.TryParse(k, out Key key)) return null;
                keys.Add(key);
            }
            return new KeyBindingSource(keys.ToArray());
        }

        public override bool Equals(object obj) => obj is BindingSource other && other.Code == Code;
        public override int GetHashCode() => Code.GetHashCode();
        public static bool operator ==(BindingSource a, BindingSource b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);
        public override string ToString() => Name;

        // "PageUp" reads "Page Up", "Key1" reads "1".
        internal static string Readable(string name) => Regex.Replace(name.StartsWith("Key") ? name.Substring(3) : name, "(?<=[a-z])(?=[A-Z0-9])", " ");
    }

    public struct KeyCombo
    {
        readonly Key[] keys;

        public KeyCombo(params Key[] keys) { this.keys = keys; }

        internal Key[] Keys => keys ?? new Key[0];
        public bool IsPressed => Keys.Length > 0 && Keys.All(Controls.IsHeld);
        public override string ToString() => string.Join("+", Keys.Select(k => BindingSource.Readable(k.ToString())));
    }

    public class KeyBindingSource : BindingSource
    {
        public KeyBindingSource(KeyCombo keyCombo) { Control = keyCombo; }
        public KeyBindingSource(params Key[] keys) : this(new KeyCombo(keys)) { }

        public KeyCombo Control { get; }
        public override string Name => Control.ToString();
        public override float GetValue() => Control.IsPressed ? 1f : 0f;
        internal override string Code => "Key:" + string.Join("+", Control.Keys);
    }

    public class MouseBindingSource : BindingSource
    {
        public MouseBindingSource(Mouse mouseControl) { Control = mouseControl; }

        public Mouse Control { get; }
        public override string Name => Readable(Control.ToString());
        public override float GetValue() => Controls.ValueOf(Control);
        internal override string Code => "Mouse:" + Control;
    }

    public class BindingListenOptions
    {
        public bool IncludeMouseButtons;
        public bool AllowDuplicateBindingsPerSet;
        // 0 means any number; otherwise the oldest bindings make room for a new one.
        public uint MaxAllowedBindings;
        // Returning false ignores the source and listening goes on.
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
    }
}
