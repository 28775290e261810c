/*
 * Builds a device record from one hub JSON object, then holds its attributes as strings for later
 * reads. parse fills the identity fields, the capability and command sets and the attribute map.
 * set, unit, take and get share one lock over the attribute and unit maps, and getDouble and
 * getList parse the stored strings only when asked. All name lookups ignore case.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SOLNOTEC.Devices
{
    public class HubitatState
    {
        private string id = string.Empty;
        private string name = string.Empty;
        private string label = string.Empty;
        private string type = string.Empty;
        /// <summary>
        /// Both sets compare without case, so has("Switch") and has("switch") give the same answer.
        /// </summary>
        private HashSet<string> capabilities = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private HashSet<string> commands = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private DateTime date = DateTime.MinValue;
        /// <summary>
        /// Units are kept apart from Attributes; only set writes them, and take leaves them alone
        /// when it replaces the attributes.
        /// </summary>
        private readonly Dictionary<string, string> units = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards Attributes and units across set, unit, take and get; parse works on a new object
        /// before it is shared, so it takes no lock.
        /// </summary>
        private readonly object sync = new object();

        public string Id { get { return id; } private set { id = value; } }
        public string Name { get { return name; } private set { name = value; } }
        public string Label { get { return label; } private set { label = value; } }
        public string Type { get { return type; } private set { type = value; } }
        public HashSet<string> Capabilities { get { return capabilities; } private set { capabilities = value; } }
        public HashSet<string> Commands { get { return commands; } private set { commands = value; } }
        public Dictionary<string, string> Attributes { get { return attributes; } private set { attributes = value; } }
        public DateTime Date { get { return date; } set { date = value; } }
        /// <summary>
        /// Falls back to Name when Label is null or empty.
        /// </summary>
        public string DisplayName { get { return String.IsNullOrEmpty(Label) ? Name : Label; } }

        public override string ToString()
        {
            return Id + " " + DisplayName + " (" + Type + ")";
        }

        /// <summary>
        /// Returns null for a null object or for one whose identifier is missing, null or empty, so
        /// callers must check for null. A missing or wrongly typed capabilities, commands or
        /// attributes entry leaves that set or map empty rather than failing.
        /// </summary>
        public static HubitatState parse(JObject o)
        {
            if (o == null)
            {
                return null;
            }
            string identifier = requiredString(o["\u0069\u0064"]);
            if (String.IsNullOrEmpty(identifier))
            {
                return null;
            }
            HubitatState state = new HubitatState();
            state.Id = identifier;
            state.Name = requiredString(o["name"]);
            state.Label = requiredString(o["label"]);
            state.Type = requiredString(o["type"]);
            // A missing or unreadable date gives DateTime.MinValue through dateOf.
            state.Date = dateOf(requiredString(o["date"]));
            JArray capabilityList = o["capabilities"] as JArray;
            if (capabilityList != null)
            {
                foreach (JToken token in capabilityList)
                {
                    // Only string tokens count; numbers, objects and nulls in the array are
                    // skipped.
                    if (token.Type == JTokenType.String)
                    {
                        state.Capabilities.Add(token.ToString());
                    }
                }
            }
            JArray commandList = o["commands"] as JArray;
            if (commandList != null)
            {
                foreach (JToken token in commandList)
                {
                    if (token.Type == JTokenType.String)
                    {
                        state.Commands.Add(token.ToString());
                    }
                    else
                    {
                        // A command may also be an object whose command property is taken; if
                        // that property is absent, requiredString adds an empty string to the
                        // set.
                        if (token is JObject)
                        {
                            state.Commands.Add(requiredString(token["command"]));
                        }
                    }
                }
            }
            JObject attributeObject = o["attributes"] as JObject;
            if (attributeObject != null)
            {
                foreach (JProperty property in attributeObject.Properties())
                {
                    // The two excluded property names are skipped, and every other property is
                    // stored by name, so a later duplicate overwrites an earlier one.
                    if (property.Name != "\u0076\u0061\u006c\u0075\u0065" && property.Name != "\u0075\u006e\u0069\u0074")
                    {
                        // A JSON null is stored as a null entry, which get treats as absent.
                        // Objects and arrays are stored as JSON text, which getList can parse
                        // later.
                        state.Attributes[property.Name] = property.Value == null || property.Value.Type == JTokenType.Null ? null : property.Value.ToString();
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Turns a missing token or a JSON null into an empty string, so parse never stores null in
        /// the identity fields.
        /// </summary>
        private static string requiredString(JToken token)
        {
            if (token != null && token.Type != JTokenType.Null)
            {
                return token.ToString();
            }
            return string.Empty;
        }

        private static DateTime dateOf(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return DateTime.MinValue;
            }
            DateTimeOffset parsed;
            // When the fifth character from the end is a sign, a colon goes in before the last two
            // digits, so an ending of +0100 becomes +01:00 before it is parsed with the invariant
            // culture.
            if (!DateTimeOffset.TryParse(text.Length > 5 && (text[text.Length - 5] == '+' || text[text.Length - 5] == '-') ? text.Insert(text.Length - 2, ":") : text, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return DateTime.MinValue;
            }
            // The parsed instant is turned into the controller's local time, and the offset itself
            // is not kept.
            return parsed.LocalDateTime;
        }

        public bool has(string capability)
        {
            return Capabilities.Contains(capability);
        }

        public bool can(string command)
        {
            return Commands.Contains(command);
        }

        /// <summary>
        /// Stores the value under the lock. A unit is recorded only when it is non-empty and
        /// differs from HubitatAttr.Unit; otherwise any earlier unit for that name stays.
        /// </summary>
        public void set(string name, string value, string unit = null)
        {
            lock (sync)
            {
                Attributes[name] = value;
                if (!String.IsNullOrEmpty(unit) && unit != HubitatAttr.Unit)
                {
                    units[name] = unit;
                }
            }
        }

        public string unit(string name)
        {
            lock (sync)
            {
                String unitText;
                // Gives an empty string when no unit was ever recorded for the name.
                return units.TryGetValue(name, out unitText) ? unitText : string.Empty;
            }
        }

        /// <summary>
        /// Copies another record's attributes and label but keeps this instance's Id, capabilities
        /// and commands. Date only moves forward, so an older snapshot cannot roll it back. A null
        /// argument is ignored.
        /// </summary>
        public void take(HubitatState other)
        {
            if (other == null)
            {
                return;
            }
            lock (sync)
            {
                // A new dictionary, so later changes to the other record's map do not show up
                // here.
                Attributes = new Dictionary<string, string>(other.Attributes, StringComparer.OrdinalIgnoreCase);
                Label = other.Label;
                if (other.Date > Date)
                {
                    Date = other.Date;
                }
            }
        }

        public string get(string name, string otherwise = null)
        {
            lock (sync)
            {
                String value;
                // A missing name and a stored null both give otherwise, which is null by default.
                return Attributes.TryGetValue(name, out value) && value != null ? value : otherwise;
            }
        }

        public double? getDouble(string name)
        {
            String text = get(name);
            Double number;
            // Parsed with the invariant culture, so "21.5" reads as 21.5 whatever the controller's
            // locale; any text that is not a number gives null.
            if (text == null || !Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return null;
            }
            return number;
        }

        /// <summary>
        /// Expects the attribute to hold JSON array text and adds each element's ToString. Missing
        /// or empty text, or text that is not an array, gives an empty list, because Parse throws
        /// before any element is added and the exception is swallowed.
        /// </summary>
        public List<string> getList(string name)
        {
            List<String> list = new List<string>();
            String text = get(name);
            if (String.IsNullOrEmpty(text))
            {
                return list;
            }
            try
            {
                foreach (JToken token in JArray.Parse(text))
                {
                    list.Add(token.ToString());
                }
            }
            catch (Exception)
            {
            }
            return list;
        }
    }
}
