// Stand-in for the CommandLineParser package's 1.9 API (verbs, options, option arrays), which
// NuGet no longer serves: only the members that BlackboxEditor calls, written from its callers.
namespace CommandLine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Marks a property of the options object as a verb; its type holds the verb's options.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class VerbOptionAttribute : Attribute
    {
        public VerbOptionAttribute(string longName)
        {
            LongName = longName;
        }

        public string LongName { get; private set; }

        public string HelpText { get; set; }
    }

    /// <summary>
    /// An option given as -shortName or --longName; a bool option is a switch.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public char ShortName { get; private set; }

        public string LongName { get; private set; }

        public bool Required { get; set; }

        public string HelpText { get; set; }
    }

    /// <summary>
    /// An option of a string[] property, taking every value up to the next option.
    /// </summary>
    public class OptionArrayAttribute : OptionAttribute
    {
        public OptionArrayAttribute(char shortName, string longName) : base(shortName, longName)
        {
        }
    }

    public class Parser
    {
        public static readonly Parser Default = new Parser();

        /// <summary>
        /// args[0] names the verb; the rest fill a new instance of that verb's type. Calls
        /// onVerbCommand with the verb and the instance, or null when the arguments do not parse.
        /// </summary>
        public bool ParseArguments(string[] args, object options, Action<string, object> onVerbCommand)
        {
            var verb = args.Length > 0 ? args[0] : null;
            var property = options.GetType().GetProperties()
                .FirstOrDefault(p => p.GetCustomAttribute<VerbOptionAttribute>()?.LongName == verb);
            var sub = property == null ? null : Activator.CreateInstance(property.PropertyType);
            if (sub == null || !Fill(sub, args.Skip(1).ToArray()))
            {
                onVerbCommand(verb, null);
                return false;
            }
            onVerbCommand(verb, sub);
            return true;
        }

        private static bool IsOption(string arg) => arg.Length > 1 && arg[0] == '-';

        private static bool Fill(object sub, string[] args)
        {
            var options = sub.GetType().GetProperties()
                .Select(p => new { Property = p, Attribute = p.GetCustomAttribute<OptionAttribute>() })
                .Where(o => o.Attribute != null)
                .ToList();
            var seen = new HashSet<PropertyInfo>();

            for (int i = 0; i < args.Length; i++)
            {
                if (!IsOption(args[i]))
                    return false;
                bool isLong = args[i].StartsWith("--");
                string attached = !isLong && args[i].Length > 2 ? args[i].Substring(2) : null;
                var option = options.FirstOrDefault(o => isLong
                    ? o.Attribute.LongName == args[i].Substring(2)
                    : o.Attribute.ShortName == args[i][1]);
                if (option == null)
                    return false;

                var type = option.Property.PropertyType;
                object value;
                if (type == typeof(bool))
                {
                    if (attached != null)
                        return false;
                    value = true;
                }
                else if (option.Attribute is OptionArrayAttribute)
                {
                    var values = new List<string>();
                    if (attached != null)
                        values.Add(attached);
                    while (i + 1 < args.Length && !IsOption(args[i + 1]))
                        values.Add(args[++i]);
                    if (!values.Any())
                        return false;
                    value = values.ToArray();
                }
                else
                {
                    if (attached == null && (i + 1 == args.Length || IsOption(args[i + 1])))
                        return false;
                    string text = attached ?? args[++i];
                    if (type.IsEnum && !Enum.GetNames(type).Contains(text))
                        return false;
                    value = type.IsEnum ? Enum.Parse(type, text) : text;
                }
                option.Property.SetValue(sub, value);
                seen.Add(option.Property);
            }

            return options.All(o => !o.Attribute.Required || seen.Contains(o.Property));
        }
    }
}

namespace CommandLine.Text
{
}
