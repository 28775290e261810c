/*
 * Adapts a hub thermostat to the base HVAC device. The constructor sets setpoint ranges by unit,
 * builds the mode and fan-mode tables from the lists in the shared HubitatState, then runs update
 * once. update copies the state into the base fields: mode, fan mode, temperature, humidity and
 * setpoints. The send and set methods go the other way: they turn base-class labels back into hub
 * values through the same tables and send them through Owner.command. Both tables map labels on
 * the driver side to values on the hub side, so setupModes must run before update or any command.
 */
using SOLNOTEC.BaseClass;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SOLNOTEC.Devices
{
    public class HubitatThermostat : CPLLCHVACDevice, IHubitatDevice
    {
        public string DeviceId { get { return ID; } }
        public SOLNOTECHubitat Owner { get; private set; }
        public HubitatState State { get; private set; }
        public SOLNOTECBaseDevice Device { get { return this; } }

        public HubitatThermostat(SOLNOTECHubitat owner, HubitatState state)
        {
            Owner = owner;
            State = state;
            HubitatDevice.establish(this, owner, state);
            isCentigrade = owner.isCentigrade;
            useSingleSetPoint = false;
            hasThermostat = true;
            hasSync = false;
            // Celsius ranges run from 7 to 35 in steps of 0.5, Fahrenheit ranges from 45 to 95 in
            // steps of 1, and heat, cool and auto all share them.
            int minimum = isCentigrade ? 7 : 45;
            int maximum = isCentigrade ? 35 : 95;
            double step = isCentigrade ? 0.5 : 1;
            heat = new SOLNOTECRange
            {
                min = minimum,
                max = maximum,
                step = step,
            };
            cool = new SOLNOTECRange
            {
                min = minimum,
                max = maximum,
                step = step,
            };
            auto = new SOLNOTECRange
            {
                min = minimum,
                max = maximum,
                step = step,
            };
            // Order matters: update resolves the current modes through the tables setupModes
            // builds, and isInitialized is raised only after the first update.
            setupModes();
            update();
            isInitialized = true;
        }

        public override string ToString()
        {
            return string.Format("\u0048\u0054\u0048\u0065\u0072\u006d\u006f\u0020\u0074\u0068\u0065\u0072\u006d\u006f\u0073\u0074\u0061\u0074\u003a\u0020\u0020\u0020\u0049\u0044\u003d{0}\u0020\u006e\u0061\u006d\u0065\u003d{1}\u0020\u006d\u006f\u0064\u0065\u003d{2}\u0020\u0074\u0065\u006d\u0070\u003d{3}\u0020\u0074\u0068\u0065\u0072\u006d\u0073\u0065\u0074\u0048\u003d{4}\u0020\u0074\u0068\u0065\u0072\u006d\u0073\u0065\u0074\u0043\u003d{5}\u0020\u0066\u0061\u006e\u006d\u006f\u0064\u0065\u003d{6}\u0020\u0069\u0073\u0041\u0076\u0061\u0069\u006c\u0061\u0062\u006c\u0065\u003d{7}", ID, Name, currentMode, currentTemp, heat.value, cool.value, currentFanMode, isAvailable);
        }

        private void setupModes()
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0054\u003a\u0073\u0065\u0074\u0075\u0070\u004d\u006f\u0064\u0065\u0073" + ID);
            }
            // When the state's supported-modes list is missing, empty or not a JSON array, a fixed
            // list of four hub mode names is used instead.
            List<string> supported = State.getList("\u0073\u0075\u0070\u0070\u006f\u0072\u0074\u0065\u0064\u0054\u0068\u0065\u0072\u006d\u006f\u0073\u0074\u0061\u0074\u004d\u006f\u0064\u0065\u0073");
            if (supported.Count == 0)
            {
                supported = new List<string> { "\u006f\u0066\u0066", "\u0061\u0075\u0074\u006f", "\u0065\u006d\u0065\u0072\u0067\u0065\u006e\u0063\u0079\u0048\u0065\u0061\u0074", "\u0065\u0063\u006f\u006e\u006f\u006d\u0079" };
            }
            modes = new Dictionary<string, string>();
            foreach (string mode in supported)
            {
                // The four known hub names map to fixed base-class mode constants, and any
                // other name is keyed by its HubitatDevice.label text. A later name that lands
                // on an existing key replaces the earlier entry.
                switch (mode)
                {
                    case "\u006f\u0066\u0066":
                        {
                            modes[CPLLCHVACDevice.modeOFF] = mode;
                            break;
                        }
                    case "\u0061\u0075\u0074\u006f":
                        {
                            modes[CPLLCHVACDevice.modeCOOL] = mode;
                            break;
                        }
                    case "\u0065\u006d\u0065\u0072\u0067\u0065\u006e\u0063\u0079\u0048\u0065\u0061\u0074":
                        {
                            modes[CPLLCHVACDevice.modeHEAT] = mode;
                            break;
                        }
                    case "\u0065\u0063\u006f\u006e\u006f\u006d\u0079":
                        {
                            modes[CPLLCHVACDevice.modeAUTO] = mode;
                            break;
                        }
                    default:
                        {
                            modes[HubitatDevice.label(mode)] = mode;
                            break;
                        }
                }
            }
            fanModes = new Dictionary<string, string>();
            foreach (string fanMode in State.getList("\u0073\u0075\u0070\u0070\u006f\u0072\u0074\u0065\u0064\u0054\u0068\u0065\u0072\u006d\u006f\u0073\u0074\u0061\u0074\u0046\u0061\u006e\u004d\u006f\u0064\u0065\u0073"))
            {
                string fanLabel = HubitatDevice.label(fanMode);
                // For fan modes the first hub value wins when two share a label. An absent or
                // empty list leaves fanModes empty, so sendFanCommand then sends nothing.
                if (!fanModes.ContainsKey(fanLabel))
                {
                    fanModes.Add(fanLabel, fanMode);
                }
            }
        }

        /// <summary>
        /// Reverse lookup: returns the label whose hub value equals value exactly, with case
        /// counting, or HubitatDevice.label(value) when none does; null or empty input gives an
        /// empty string.
        /// </summary>
        private static string closest(Dictionary<string, string> candidates, string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // With no match, FirstOrDefault gives a default pair whose Key is null, and that null
            // brings in the ?? fallback.
            return candidates.FirstOrDefault(p => p.Value == value).Key ?? HubitatDevice.label(value);
        }

        /// <summary>
        /// Refreshes the base fields from State and can be called again whenever the state changes.
        /// An exception is reported through onException, and any fields already set in this pass
        /// keep their new values.
        /// </summary>
        public void update()
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0054\u003a\u0075\u0070\u0064\u0061\u0074\u0065" + ID);
            }
            try
            {
                HubitatDevice.available(this, Owner, State);
                // A missing mode attribute falls back to the same literal that isOn compares
                // against, so isOn is then false.
                string mode = State.get("\u0074\u0068\u0065\u0072\u006d\u006f\u0073\u0074\u0061\u0074\u004d\u006f\u0064\u0065", null) ?? "\u006f\u0066\u0066";
                isOn = mode != "\u006f\u0066\u0066";
                currentMode = closest(modes, mode);
                currentFanMode = closest(fanModes, State.get("\u0074\u0068\u0065\u0072\u006d\u006f\u0073\u0074\u0061\u0074\u0046\u0061\u006e\u004d\u006f\u0064\u0065", null));
                double? temperature = State.getDouble("\u0074\u0065\u006d\u0070\u0065\u0072\u0061\u0074\u0075\u0072\u0065");
                // hasCurrentTemp and hasHumidity follow whether a number could be read, and the
                // previous reading is kept when it could not.
                hasCurrentTemp = temperature.HasValue;
                if (temperature.HasValue)
                {
                    currentTemp = temperature.Value;
                }
                double? measuredHumidity = State.getDouble("\u0068\u0075\u006d\u0069\u0064\u0069\u0074\u0079");
                hasHumidity = measuredHumidity.HasValue;
                if (measuredHumidity.HasValue)
                {
                    humidity = measuredHumidity.Value;
                }
                double? heatingSetpoint = State.getDouble("\u0068\u0065\u0061\u0074\u0069\u006e\u0067\u0053\u0065\u0074\u0070\u006f\u0069\u006e\u0074");
                double? coolingSetpoint = State.getDouble("\u0063\u006f\u006f\u006c\u0069\u006e\u0067\u0053\u0065\u0074\u0070\u006f\u0069\u006e\u0074");
                if (heatingSetpoint.HasValue)
                {
                    heat.value = heatingSetpoint.Value;
                }
                if (coolingSetpoint.HasValue)
                {
                    cool.value = coolingSetpoint.Value;
                }
                // The auto setpoint is the midpoint rounded to one decimal and is set only when
                // both setpoints are known; 20 and 24 give 22.
                if (heatingSetpoint.HasValue && coolingSetpoint.HasValue)
                {
                    auto.value = Math.Round((heatingSetpoint.Value + coolingSetpoint.Value) / 2, 1);
                }
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("\u0048\u0054\u003a\u0075\u0070\u0064\u0061\u0074\u0065" + ID, ex);
                }
            }
        }

        /// <summary>
        /// The mode must be a key of modes, that is, a base-class label; an unknown or null mode is
        /// dropped with no command and no error.
        /// </summary>
        public override void sendModeCommand(string mode)
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0054\u003a\u0073\u0065\u006e\u0064\u004d\u006f\u0064\u0065\u0043\u006f\u006d\u006d\u0061\u006e\u0064\u0020" + ID + "\u0020" + mode + "\u0020\u003d\u003d\u003d");
            }
            string target;
            if (modes.TryGetValue(mode ?? string.Empty, out target))
            {
                Owner.command(this, "s\u0065\u0074\u0054\u0068\u0065\u0072\u006d\u006f\u0073\u0074\u0061\u0074\u004d\u006f\u0064\u0065", target);
            }
        }

        /// <summary>
        /// Same rule for fans: only a label present in fanModes produces a command.
        /// </summary>
        public override void sendFanCommand(string command)
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0054\u003a\u0073\u0065\u006e\u0064\u0046\u0061\u006e\u0043\u006f\u006d\u006d\u0061\u006e\u0064\u0020" + ID + "\u0020" + command + "\u0020\u003d\u003d\u003d");
            }
            string target;
            if (fanModes.TryGetValue(command ?? string.Empty, out target))
            {
                Owner.command(this, "s\u0065\u0074\u0054\u0068\u0065\u0072\u006d\u006f\u0073\u0074\u0061\u0074\u0046\u0061\u006e\u004d\u006f\u0064\u0065", target);
            }
        }

        /// <summary>
        /// heat.value changes locally before the command goes out, so reads show the new setpoint
        /// at once, until a later update overwrites it with the value the hub reports.
        /// </summary>
        public override void setHeatTemp(double temp)
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0054\u003a\u0073\u0065\u0074\u0048\u0065\u0061\u0074\u0054\u0065\u006d\u0070" + ID + "\u0020" + temp + "\u0020\u003d\u003d\u003d");
            }
            heat.value = temp;
            // The value is sent as text with one decimal in the invariant culture, for example 21
            // becomes "21.0".
            Owner.command(this, "s\u0065\u0074\u0048\u0065\u0061\u0074\u0069\u006e\u0067\u0053\u0065\u0074\u0070\u006f\u0069\u006e\u0074", setpointText(temp));
        }

        public override void setCoolTemp(double temp)
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0054\u003a\u0073\u0065\u0074\u0043\u006f\u006f\u006c\u0054\u0065\u006d\u0070" + ID + "\u0020" + temp + "\u0020\u003d\u003d\u003d");
            }
            cool.value = temp;
            Owner.command(this, "s\u0065\u0074\u0043\u006f\u006f\u006c\u0069\u006e\u0067\u0053\u0065\u0074\u0070\u006f\u0069\u006e\u0074", setpointText(temp));
        }

        /// <summary>
        /// Keeps the current spread between heat and cool centred on temp, but never narrower than
        /// two auto steps. In Celsius, with heat 20, cool 24 and temp 23, half is max(4, 1) / 2 =
        /// 2, so 21 and 25 are sent; if heat equalled cool, half would be 0.5. The results are not
        /// clamped to the ranges, and heat is sent before cool.
        /// </summary>
        public override void setAutoTemp(double temp)
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0054\u003a\u0073\u0065\u0074\u0041\u0075\u0074\u006f\u0054\u0065\u006d\u0070" + ID + "\u0020" + temp + "\u0020\u003d\u003d\u003d");
            }
            auto.value = temp;
            double half = Math.Max(cool.value - heat.value, auto.step * 2) / 2;
            setHeatTemp(temp - half);
            setCoolTemp(temp + half);
        }

        private static string setpointText(double c)
        {
            return c.ToString("\u0046\u0031", CultureInfo.InvariantCulture);
        }
    }
}
