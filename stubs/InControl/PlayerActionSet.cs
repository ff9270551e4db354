// Stands in for InControl's PlayerActionSet: the actions, read from the engine stand-in's keyboard and mouse at the start of every frame, listening for new bindings, and the bindings saved as JSON text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        static readonly BindingSource[] keySources = Enum.GetValues<Key>().Select(k => (BindingSource)new KeyBindingSource(k)).ToArray();
        static readonly BindingSource[] mouseSources = Enum.GetValues<Mouse>().Select(m => (BindingSource)new MouseBindingSource(m)).ToArray();
        static readonly BindingSource control = new KeyBindingSource(Key.Control);

        readonly List<PlayerAction> actions = new List<PlayerAction>();
        // While listening: the sources held last frame (a binding comes from a fresh press) and a
        // Control press that waits to see whether a key joins it.
        readonly HashSet<BindingSource> held = new HashSet<BindingSource>();
        bool controlPending;

        protected PlayerActionSet()
        {
            EngineLoop.BeforeUpdate += Update;
        }

        public ReadOnlyCollection<PlayerAction> Actions => actions.AsReadOnly();
        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();
        internal PlayerAction ListeningAction { get; private set; }

        internal void Add(PlayerAction action) => actions.Add(action);

        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);
        protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction) => new PlayerOneAxisAction(negativeAction, positiveAction);
        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
            => new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);

        public void Reset()
        {
            foreach (PlayerAction action in actions) action.ResetBindings();
        }

        public void Destroy()
        {
            EngineLoop.BeforeUpdate -= Update;
        }

        // {"ActionName": ["Key:Control+C", "Mouse:LeftButton"], ...}
        public string Save() => JsonConvert.SerializeObject(actions.ToDictionary(a => a.Name, a => a.Bindings.Select(b => b.Code).ToList()));

        // Actions named in the text take its bindings; the others keep theirs.
        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data)) return;
            var saved = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(data);
            foreach (PlayerAction action in actions)
            {
                if (!saved.TryGetValue(action.Name, out List<string> codes)) continue;
                action.ClearBindings();
                foreach (string code in codes) action.AddBinding(BindingSource.Parse(code));
            }
        }

        internal void StartListening(PlayerAction action)
        {
            ListeningAction = action;
            controlPending = false;
            held.Clear();
            held.UnionWith(HeldSources());
        }

        IEnumerable<BindingSource> HeldSources()
        {
            IEnumerable<BindingSource> sources = ListenOptions.IncludeMouseButtons ? keySources.Concat(mouseSources) : keySources;
            return sources.Where(s => s.GetValue() > 0f);
        }

        // The frame that captures a new binding reads no action either, so the captured key does not also act.
        void Update()
        {
            bool listening = ListeningAction != null;
            if (listening) Listen();
            foreach (PlayerAction action in actions) action.Update(!listening);
        }

        // A freshly pressed key or mouse control becomes the binding, with Control when Control is held;
        // Control alone binds when it is released without another key.
        void Listen()
        {
            List<BindingSource> now = HeldSources().ToList();
            List<BindingSource> fresh = now.Where(s => !held.Contains(s)).ToList();
            held.Clear();
            held.UnionWith(now);
            bool controlHeld = now.Contains(control);
            if (fresh.Contains(control)) controlPending = true;

            BindingSource found = fresh.FirstOrDefault(s => s != control);
            if (found is KeyBindingSource key && controlHeld) found = new KeyBindingSource(Key.Control, key.Control.Keys[0]);
            if (found == null && controlPending && !controlHeld) found = control;
            if (found == null) return;
            controlPending = false;
            Bind(ListeningAction, found);
        }

        void Bind(PlayerAction action, BindingSource binding)
        {
            BindingListenOptions options = ListenOptions;
            if (options.OnBindingFound != null && !options.OnBindingFound(action, binding)) return;
            if (!action.HasBinding(binding))
            {
                if (!options.AllowDuplicateBindingsPerSet && actions.Any(a => a.HasBinding(binding))) return;
                if (options.MaxAllowedBindings > 0)
                    while (action.bindings.Count >= options.MaxAllowedBindings) action.bindings.RemoveAt(0);
                action.AddBinding(binding);
            }
            action.StopListeningForBinding();
            options.OnBindingAdded?.Invoke(action, binding);
        }
    }
}
