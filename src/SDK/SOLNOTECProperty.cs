/*
 * The owner's side of what the host sees of a paired device: properties whose changes are
 * reported, actions the host runs, and events raised to it.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECProperty<T> : ICPLLCProperty
    {
        private readonly ICPLLCOwner owner;
        private T value = default!;
        private bool reported;

        public SOLNOTECProperty(ICPLLCOwner owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Setting a new value reports it to the host; an unchanged value is reported only once.
        /// </summary>
        public T Value
        {
            get => value;
            set
            {
                if (reported && EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                reported = true;
                owner.Entity.PropertyChangeTracker.Changed(Name, new DriverEntityValue(value));
            }
        }
    }

    /// <summary>
    /// A registered action; onExecuted runs with the action's name and parameters when the host runs it.
    /// </summary>
    public class SOLNOTECActionHandle
    {
        public event Action<string, IDictionary<string, DriverEntityValue>>? onExecuted;

        internal void run(string name, IDictionary<string, DriverEntityValue> parameters) => onExecuted?.Invoke(name, parameters);
    }

    public static class SOLNOTECAction
    {
        public static SOLNOTECActionHandle KV(ICPLLCOwner driver, string name, string label)
        {
            SOLNOTECActionHandle handle = new SOLNOTECActionHandle();
            driver.Entity.AddAction(name, label, parameters => handle.run(name, parameters));
            return handle;
        }

        public static void Remove(ICPLLCOwner driver, string name) => driver.Entity.RemoveAction(name);
    }

    public enum SOLNOTECAlertEvent { Information, Warning, Alarm }

    public static class SOLNOTECEvent
    {
        public static void Remove(ICPLLCOwner owner, string name) => owner.Entity.RemoveEvent(name);
    }

    /// <summary>
    /// An event that tells the host when a state becomes active (raised) or inactive (cleared).
    /// </summary>
    public class SOLNOTECChangeEvent
    {
        private readonly ICPLLCOwner owner;
        private readonly string name;
        private readonly string raised;
        private readonly string cleared;
        private bool active;

        public Action<string>? onConsole;
        public Action<string, Exception>? onException;

        public SOLNOTECChangeEvent(ICPLLCOwner owner, string name, SOLNOTECAlertEvent kind, string raised, string cleared)
        {
            this.owner = owner;
            this.name = name;
            this.raised = raised;
            this.cleared = cleared;
            Kind = kind;
            owner.Entity.AddEvent(name);
        }

        public SOLNOTECAlertEvent Kind { get; }

        /// <summary>
        /// Forgets the last state, so the next active state is raised again and nothing is cleared.
        /// </summary>
        public void Reset() => active = false;

        public void Update(bool active)
        {
            try
            {
                if (active == this.active) return;
                this.active = active;
                onConsole?.Invoke($"{name} {(active ? raised : cleared)}");
                owner.Entity.RaiseEvent(name, active ? raised : cleared);
            }
            catch (Exception e) { onException?.Invoke(name, e); }
        }
    }
}
