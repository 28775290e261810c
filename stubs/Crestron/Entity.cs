/*
 * Stand-in for the host SDK (Crestron Home): the entity a driver hands the host for each device.
 * The host reads its property values and their changes, lists and runs its actions and receives
 * its events; the driver reports changes through the property-change tracker, whose batches
 * reach the host as one change.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public class BaseDriverEntity
    {
        private readonly Dictionary<string, DriverEntityValue?> values = new Dictionary<string, DriverEntityValue?>();
        private readonly Dictionary<string, (string label, Action<IDictionary<string, DriverEntityValue>> run)> actions = new Dictionary<string, (string, Action<IDictionary<string, DriverEntityValue>>)>();
        private readonly HashSet<string> events = new HashSet<string>();

        public BaseDriverEntity() { PropertyChangeTracker = new PropertyChangeTracker(this); }

        public PropertyChangeTracker PropertyChangeTracker { get; }

        public event Action<BaseDriverEntity, IReadOnlyDictionary<string, DriverEntityValue?>>? PropertiesChanged;
        public event Action<BaseDriverEntity>? DefinitionChanged;
        public event Action<BaseDriverEntity, string, string>? EventRaised;

        public IReadOnlyDictionary<string, DriverEntityValue?> Values { get { lock (values) return new Dictionary<string, DriverEntityValue?>(values); } }

        public IReadOnlyDictionary<string, string> Actions
        {
            get { lock (actions) { Dictionary<string, string> l = new Dictionary<string, string>(); foreach (var a in actions) l[a.Key] = a.Value.label; return l; } }
        }

        public void RaiseDefinitionChangedEvent() => DefinitionChanged?.Invoke(this);

        public void AddAction(string id, string label, Action<IDictionary<string, DriverEntityValue>> run) { lock (actions) actions[id] = (label, run); }

        public void RemoveAction(string id) { lock (actions) actions.Remove(id); }

        /// <summary>
        /// Runs an action the way the host does when a user triggers it; false when there is none.
        /// </summary>
        public bool ExecuteAction(string id, IDictionary<string, DriverEntityValue> parameters)
        {
            Action<IDictionary<string, DriverEntityValue>> run;
            lock (actions) { if (!actions.TryGetValue(id, out var a)) return false; run = a.run; }
            run(parameters);
            return true;
        }

        public void AddEvent(string id) { lock (events) events.Add(id); }

        public void RemoveEvent(string id) { lock (events) events.Remove(id); }

        /// <summary>
        /// Delivers an event the entity declared; false for an undeclared one.
        /// </summary>
        public bool RaiseEvent(string id, string text)
        {
            lock (events) if (!events.Contains(id)) return false;
            EventRaised?.Invoke(this, id, text);
            return true;
        }

        internal void store(string id, DriverEntityValue? value) { lock (values) values[id] = value; }

        internal void changed(IReadOnlyDictionary<string, DriverEntityValue?> changes) => PropertiesChanged?.Invoke(this, changes);
    }

    public sealed class PropertyChangeTracker
    {
        private readonly BaseDriverEntity entity;
        private readonly object sync = new object();
        private Dictionary<string, DriverEntityValue?> pending = new Dictionary<string, DriverEntityValue?>();
        private int depth;

        internal PropertyChangeTracker(BaseDriverEntity entity) { this.entity = entity; }

        /// <summary>
        /// Changes made until the returned object is disposed reach the host as one change.
        /// </summary>
        public IDisposable StartBatchedUpdate()
        {
            lock (sync) depth++;
            return new Batch(this);
        }

        public void Changed(string id, DriverEntityValue? value)
        {
            entity.store(id, value);
            lock (sync) pending[id] = value;
            flush();
        }

        private void flush()
        {
            Dictionary<string, DriverEntityValue?> changes;
            lock (sync)
            {
                if (depth > 0 || pending.Count == 0) return;
                changes = pending;
                pending = new Dictionary<string, DriverEntityValue?>();
            }
            entity.changed(changes);
        }

        private sealed class Batch : IDisposable
        {
            private PropertyChangeTracker? tracker;

            public Batch(PropertyChangeTracker tracker) { this.tracker = tracker; }

            public void Dispose()
            {
                PropertyChangeTracker? t = tracker;
                tracker = null;
                if (t == null) return;
                lock (t.sync) t.depth--;
                t.flush();
            }
        }
    }
}
