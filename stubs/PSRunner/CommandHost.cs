// Stand-in for the Windows PowerShell host: finds a cmdlet of a binary module by its [Cmdlet] attribute, binds the
// command-line arguments to its [Parameter] properties (by name, alias and position; Mandatory,
// ValidateSet, ValidateRange), runs BeginProcessing/ProcessRecord/EndProcessing and prints what the cmdlet writes:
// objects in list view (collections one item at a time), warnings, verbose text (with -Verbose) and the error that
// ends it. No scripting language and no pipeline: one cmdlet per run.
// Argument values: text converted to the parameter's type (numbers, enums, bool, TimeSpan, DateTime; arrays split
// on ','); JSON text for a PSObject parameter (a custom object, as ConvertFrom-Json makes) or for a class/struct
// parameter (as PowerShell converts a hashtable); [TypeName]{json} for an object parameter (as a cast of a
// hashtable does); a PSCredential parameter takes the user name and reads the password from standard input.
// -WhatIf and -Confirm exist when the cmdlet declares SupportsShouldProcess; ShouldProcess is answered as confirmed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Security;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PSRunner
{
    public class CommandHost : ICommandRuntime
    {
        private readonly TextWriter output;
        private readonly TextWriter error;
        private readonly TextReader input;
        private bool verbose;

        private class Param
        {
            public PropertyInfo Property;
            public ParameterAttribute Attribute;
            public string[] Aliases;
        }

        public CommandHost(TextWriter output, TextWriter error, TextReader input)
        {
            this.output = output;
            this.error = error;
            this.input = input;
        }

        /// <summary>Runs one cmdlet; returns 0, 2 when no cmdlet is named, or 1 when the cmdlet is not found, binding fails or the cmdlet ends with an error.</summary>
        public int Run(string[] args)
        {
            List<string> arguments = new List<string>(args);
            string modulePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PSModules.dll");
            if (arguments.Count == 0)
            {
                error.WriteLine("usage: PSRunner.exe <Verb-Noun> [-Name value | value | -Switch] ...");
                return 2;
            }

            string commandName = arguments[0];
            arguments.RemoveAt(0);
            Type cmdletType = FindCmdlet(Assembly.LoadFrom(modulePath), commandName);
            if (cmdletType == null)
            {
                error.WriteLine("The term '" + commandName + "' is not recognized as the name of a cmdlet of " + Path.GetFileName(modulePath) + ".");
                return 1;
            }

            CmdletAttribute attribute = cmdletType.GetCustomAttribute<CmdletAttribute>();
            commandName = attribute.VerbName + "-" + attribute.NounName;
            try
            {
                Cmdlet cmdlet = (Cmdlet)Activator.CreateInstance(cmdletType);
                cmdlet.CommandRuntime = this;
                Bind(cmdlet, attribute, arguments);
                cmdlet.DoBeginProcessing();
                cmdlet.DoProcessRecord();
                cmdlet.DoEndProcessing();
                return 0;
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                error.WriteLine(commandName + " : " + ex.Message);
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    error.WriteLine("    " + inner.GetType().Name + ": " + inner.Message);
                }
                return 1;
            }
        }

        private static Type FindCmdlet(Assembly module, string commandName)
        {
            Type[] types;
            try
            {
                types = module.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            return types.FirstOrDefault(t =>
            {
                CmdletAttribute attribute = t.GetCustomAttribute<CmdletAttribute>();
                return attribute != null && typeof(Cmdlet).IsAssignableFrom(t)
                    && string.Equals(attribute.VerbName + "-" + attribute.NounName, commandName, StringComparison.OrdinalIgnoreCase);
            });
        }

        private void Bind(Cmdlet cmdlet, CmdletAttribute attribute, List<string> arguments)
        {
            List<Param> parameters = cmdlet.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new Param
                {
                    Property = p,
                    Attribute = p.GetCustomAttribute<ParameterAttribute>(),
                    Aliases = p.GetCustomAttribute<AliasAttribute>()?.AliasNames ?? new string[0],
                })
                .Where(p => p.Attribute != null).ToList();
            HashSet<Param> bound = new HashSet<Param>();
            List<string> positional = new List<string>();

            for (int i = 0; i < arguments.Count; i++)
            {
                string argument = arguments[i];
                // "-1" is a value; "-Name" or "-Name:value" names a parameter.
                if (argument.Length < 2 || argument[0] != '-' || char.IsDigit(argument[1]) || argument[1] == '.')
                {
                    positional.Add(argument);
                    continue;
                }
                string name = argument.Substring(1);
                string value = null;
                int colon = name.IndexOf(':');
                if (colon >= 0)
                {
                    value = name.Substring(colon + 1);
                    name = name.Substring(0, colon);
                }

                // Only a full name or an alias matches here; PowerShell also accepts any
                // unambiguous prefix, so -Comp for a parameter named ComputerName fails in this
                // host but binds in PowerShell.
                Param parameter = parameters.FirstOrDefault(p => p.Property.Name.Equals(name, StringComparison.OrdinalIgnoreCase)
                    || p.Aliases.Any(a => a.Equals(name, StringComparison.OrdinalIgnoreCase)));
                if (parameter == null)
                {
                    if (name.Equals("Verbose", StringComparison.OrdinalIgnoreCase))
                    {
                        verbose = value == null || ToBool(value);
                        continue;
                    }
                    if (attribute.SupportsShouldProcess && (name.Equals("WhatIf", StringComparison.OrdinalIgnoreCase) || name.Equals("Confirm", StringComparison.OrdinalIgnoreCase)))
                    {
                        // -WhatIf and -Confirm are accepted and then ignored: ShouldProcess still
                        // answers true, so under -WhatIf the cmdlet goes ahead as it would without
                        // the switch, where PowerShell would only describe the action.
                        continue;
                    }
                    // Common parameters other than -Verbose, -WhatIf and -Confirm, such as -Debug
                    // or -ErrorAction, end here with an error, while PowerShell gives them to
                    // every compiled cmdlet.
                    throw new ParameterBindingException("A parameter cannot be found that matches parameter name '" + name + "'.");
                }
                if (bound.Contains(parameter))
                {
                    throw new ParameterBindingException("Cannot bind parameter because parameter '" + parameter.Property.Name + "' is specified more than once.");
                }
                if (value == null && parameter.Property.PropertyType != typeof(SwitchParameter))
                {
                    if (i + 1 >= arguments.Count)
                    {
                        throw new ParameterBindingException("Missing an argument for parameter '" + parameter.Property.Name
                            + "'. Specify a parameter of type '" + parameter.Property.PropertyType.FullName + "' and try again.");
                    }
                    value = arguments[++i];
                }
                SetParameter(cmdlet, parameter, value ?? "true");
                bound.Add(parameter);
            }

            // Positional values go, in order, to the unbound parameters that have a position (never to a switch).
            List<Param> slots = parameters
                .Where(p => p.Attribute.Position >= 0 && p.Property.PropertyType != typeof(SwitchParameter) && !bound.Contains(p))
                .OrderBy(p => p.Attribute.Position).ToList();
            foreach (string value in positional)
            {
                if (slots.Count == 0)
                {
                    throw new ParameterBindingException("A positional parameter cannot be found that accepts argument '" + value + "'.");
                }
                SetParameter(cmdlet, slots[0], value);
                bound.Add(slots[0]);
                slots.RemoveAt(0);
            }

            List<string> missing = parameters.Where(p => p.Attribute.Mandatory && !bound.Contains(p)).Select(p => p.Property.Name).ToList();
            if (missing.Count > 0)
            {
                // An interactive PowerShell console prompts for missing mandatory values; this
                // host always fails instead.
                throw new ParameterBindingException("Cannot process command because of one or more missing mandatory parameters: " + string.Join(" ", missing) + ".");
            }
        }

        private void SetParameter(Cmdlet cmdlet, Param parameter, string text)
        {
            Type type = parameter.Property.PropertyType;
            object value;
            try
            {
                value = ConvertArgument(text, type);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                throw new ParameterBindingException("Cannot process argument transformation on parameter '" + parameter.Property.Name
                    + "'. Cannot convert value \"" + text + "\" to type \"" + type.FullName + "\". Error: \"" + ex.Message + "\"");
            }
            Validate(parameter, value);
            parameter.Property.SetValue(cmdlet, value);
            (cmdlet as PSCmdlet)?.MyInvocation.BoundParameters.Add(parameter.Property.Name, value);
        }

        private object ConvertArgument(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(SwitchParameter))
            {
                return new SwitchParameter(ToBool(text));
            }
            if (type == typeof(bool))
            {
                return ToBool(text);
            }
            if (type.IsArray)
            {
                string[] parts = text.Split(',').Select(s => s.Trim()).ToArray();
                Array array = Array.CreateInstance(type.GetElementType(), parts.Length);
                for (int i = 0; i < parts.Length; i++)
                {
                    array.SetValue(ConvertArgument(parts[i], type.GetElementType()), i);
                }
                return array;
            }
            if (type == typeof(PSObject))
            {
                return ToPSObject(ParseJson(text));
            }
            if (type == typeof(PSCredential))
            {
                return ReadCredential(text);
            }
            if (type == typeof(object))
            {
                Match typed = Regex.Match(text, @"^\[([\w.+]+)\]\s*(\{.*\})$", RegexOptions.Singleline);
                return typed.Success ? JsonConvert.DeserializeObject(typed.Groups[2].Value, ResolveType(typed.Groups[1].Value)) : text;
            }
            if (type.IsEnum)
            {
                object member = Enum.Parse(type, text, true);
                if (!Enum.IsDefined(type, member))
                {
                    throw new ArgumentException("Specify one of the values: " + string.Join(", ", Enum.GetNames(type)) + ".");
                }
                return member;
            }
            MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), typeof(IFormatProvider) }, null);
            if (parse != null)
            {
                return parse.Invoke(null, new object[] { text, CultureInfo.InvariantCulture });
            }
            parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null)
            {
                return parse.Invoke(null, new object[] { text });
            }
            return JsonConvert.DeserializeObject(text, type);
        }

        private static bool ToBool(string text)
        {
            string value = text.TrimStart('$');
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
            {
                return number != 0;
            }
            throw new FormatException("Boolean parameters accept only Boolean values and numbers, such as $True, $False, 1 or 0.");
        }

        private static Type ResolveType(string name)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
                })
                .FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                throw new ArgumentException("Unable to find type [" + name + "].");
            }
            return type;
        }

        private static JToken ParseJson(string text)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        private static object ToPSObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    PSObject obj = new PSObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj.Properties.Add(new PSNoteProperty(property.Name, ToPSObject(property.Value)));
                    }
                    return obj;
                case JTokenType.Array:
                    return token.Select(ToPSObject).ToArray();
                default:
                    return ((JValue)token).Value;
            }
        }

        private PSCredential ReadCredential(string userName)
        {
            error.Write("Password for user " + userName + ": ");
            SecureString password = new SecureString();
            // The password is read as an ordinary line of standard input, so a console echoes it
            // as typed, unlike PowerShell's masked credential prompt.
            foreach (char c in input.ReadLine() ?? string.Empty)
            {
                password.AppendChar(c);
            }
            password.MakeReadOnly();
            return new PSCredential(userName, password);
        }

        private static void Validate(Param parameter, object value)
        {
            string name = parameter.Property.Name;
            ValidateSetAttribute set = parameter.Property.GetCustomAttribute<ValidateSetAttribute>();
            ValidateRangeAttribute range = parameter.Property.GetCustomAttribute<ValidateRangeAttribute>();
            foreach (object item in value is Array ? (IEnumerable)value : new[] { value })
            {
                string text = Convert.ToString(item, CultureInfo.InvariantCulture);
                if (set != null && !set.ValidValues.Any(v => string.Equals(v, text, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ParameterBindingException("Cannot validate argument on parameter '" + name + "'. The argument \"" + text
                        + "\" does not belong to the set \"" + string.Join(",", set.ValidValues)
                        + "\" specified by the ValidateSet attribute. Supply an argument that is in the set and then try the command again.");
                }
                if (range != null)
                {
                    IComparable comparable = (IComparable)item;
                    object min = Convert.ChangeType(range.MinRange, item.GetType(), CultureInfo.InvariantCulture);
                    object max = Convert.ChangeType(range.MaxRange, item.GetType(), CultureInfo.InvariantCulture);
                    if (comparable.CompareTo(min) < 0)
                    {
                        throw new ParameterBindingException("Cannot validate argument on parameter '" + name + "'. The " + text
                            + " argument is less than the minimum allowed range of " + range.MinRange
                            + ". Supply an argument that is greater than or equal to " + range.MinRange + " and then try the command again.");
                    }
                    if (comparable.CompareTo(max) > 0)
                    {
                        throw new ParameterBindingException("Cannot validate argument on parameter '" + name + "'. The " + text
                            + " argument is greater than the maximum allowed range of " + range.MaxRange
                            + ". Supply an argument that is less than or equal to " + range.MaxRange + " and then try the command again.");
                    }
                }
            }
        }

        /// <summary>
        /// Every object with properties is printed in list view; PowerShell shows an object with
        /// four or fewer properties and no format data as a table instead.
        /// </summary>
        public void WriteObject(object sendToPipeline)
        {
            if (sendToPipeline is PSObject psObject)
            {
                WriteList(psObject.Properties.Select(p => new KeyValuePair<string, object>(p.Name, p.Value)));
                return;
            }
            if (sendToPipeline == null)
            {
                return;
            }
            if (IsScalar(sendToPipeline))
            {
                output.WriteLine(Convert.ToString(sendToPipeline, CultureInfo.CurrentCulture));
            }
            else if (sendToPipeline is IDictionary dictionary)
            {
                WriteList(dictionary.Keys.Cast<object>().Select(k => new KeyValuePair<string, object>(k.ToString(), dictionary[k])));
            }
            else if (sendToPipeline is IEnumerable items)
            {
                foreach (object item in items)
                {
                    WriteObject(item);
                }
            }
            else
            {
                WriteList(sendToPipeline.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m is FieldInfo || (m is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0))
                    .Select(m => new KeyValuePair<string, object>(m.Name, m is FieldInfo f ? f.GetValue(sendToPipeline) : ((PropertyInfo)m).GetValue(sendToPipeline))));
            }
        }

        private static bool IsScalar(object value)
        {
            return value is string || value is Enum || value is decimal || value is DateTime || value is TimeSpan || value is Guid || value.GetType().IsPrimitive;
        }

        /// <summary>PowerShell's list view: one "Name : Value" line per property, names padded to one width.</summary>
        private void WriteList(IEnumerable<KeyValuePair<string, object>> properties)
        {
            List<KeyValuePair<string, object>> list = properties.ToList();
            int width = list.Count == 0 ? 0 : list.Max(p => p.Key.Length);
            output.WriteLine();
            foreach (KeyValuePair<string, object> property in list)
            {
                output.WriteLine(property.Key.PadRight(width) + " : " + Display(property.Value));
            }
        }

        private static string Display(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is PSObject psObject)
            {
                return "@{" + string.Join("; ", psObject.Properties.Select(p => p.Name + "=" + Display(p.Value))) + "}";
            }
            if (!(value is string) && value is IEnumerable items)
            {
                return "{" + string.Join(", ", items.Cast<object>().Select(Display)) + "}";
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public void WriteWarning(string text)
        {
            output.WriteLine("WARNING: " + text);
        }

        public void WriteVerbose(string text)
        {
            if (verbose)
            {
                output.WriteLine("VERBOSE: " + text);
            }
        }

        public bool ShouldProcess(string verboseDescription, string verboseWarning, string caption)
        {
            return true;
        }
    }
}
