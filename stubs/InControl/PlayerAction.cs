// Stands in for InControl's PlayerAction (a named action with its bindings, read once a frame) and its one- and two-axis pairs.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public class PlayerAction
    {
        internal readonly List<BindingSource> bindings = new List<BindingSource>();
        readonly List<BindingSource> defaultBindings = new List<BindingSource>();
        bool wasPressed;

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            owner.Add(this);
        }

        public string Name { get; }
        public PlayerActionSet Owner { get; }
        public ReadOnlyCollection<BindingSource> Bindings => bindings.AsReadOnly();

        public float Value { get; private set; }
        public bool IsPressed => Value > 0f;
        public bool WasPressed => IsPressed && !wasPressed;
        public bool WasReleased => !IsPressed && wasPressed;

        // The strongest of the bindings this frame; nothing reads while the set listens for a binding.
        internal void Update(bool read)
        {
            wasPressed = IsPressed;
            float value = 0f;
            if (read)
                foreach (BindingSource b in bindings) value = Mathf.Max(value, b.GetValue());
            Value = value;
        }

        public void AddDefaultBinding(params Key[] keys) => AddDefaultBinding(new KeyBindingSource(keys));
        public void AddDefaultBinding(KeyCombo keyCombo) => AddDefaultBinding(new KeyBindingSource(keyCombo));
        public void AddDefaultBinding(Mouse control) => AddDefaultBinding(new MouseBindingSource(control));
        public void AddDefaultBinding(BindingSource binding)
        {
            if (!defaultBindings.Contains(binding)) defaultBindings.Add(binding);
            AddBinding(binding);
        }

        public bool AddBinding(BindingSource binding)
        {
            if (binding == null || HasBinding(binding)) return false;
            bindings.Add(binding);
            return true;
        }

        public bool RemoveBinding(BindingSource binding) => bindings.Remove(binding);
        public void ClearBindings() => bindings.Clear();
        public bool HasBinding(BindingSource binding) => bindings.Contains(binding);

        public void ResetBindings()
        {
            bindings.Clear();
            bindings.AddRange(defaultBindings);
        }

        // The next key or mouse button pressed becomes a binding of this action (see PlayerActionSet).
        public void ListenForBinding() => Owner.StartListening(this);
        public void StopListeningForBinding()
        {
            if (IsListeningForBinding) Owner.StartListening(null);
        }
        public bool IsListeningForBinding => Owner.ListeningAction == this;
    }

    public class PlayerOneAxisAction
    {
        readonly PlayerAction negative, positive;

        internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            negative = negativeAction;
            positive = positiveAction;
        }

        public float Value => positive.Value - negative.Value;
    }

    public class PlayerTwoAxisAction
    {
        readonly PlayerAction negativeX, positiveX, negativeY, positiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            negativeX = negativeXAction;
            positiveX = positiveXAction;
            negativeY = negativeYAction;
            positiveY = positiveYAction;
        }

        public Vector2 Value => new Vector2(positiveX.Value - negativeX.Value, positiveY.Value - negativeY.Value);
    }
}
