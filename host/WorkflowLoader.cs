/*
 * Builds a runnable workflow from XML and runs it outside the engine. Load reads root-level
 * variable elements into a shared data holder, then turns each step element into a component. For
 * each component it creates the type by name, applies each set element to a property, reads every
 * property once, and, if the component is IStorable, saves it and reloads the saved state into a
 * fresh instance. Run then calls the steps in document order on that one data holder, and
 * PrintVariables writes out the final values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;

namespace WorkflowHost
{
    /// <summary>One loaded workflow: its starting variables and its configured steps, in order.</summary>
    public class Workflow
    {
        /// <summary>
        /// The single data holder that every step reads from and writes to, so a variable one step
        /// sets is visible to all later steps.
        /// </summary>
        public readonly IData Data = new DataHolder();
        /// <summary>
        /// Each entry must derive from AbstractMultiPathProcessComponent or
        /// AbstractSinglePathProcessComponent; any other object fails the cast in Run with
        /// InvalidCastException.
        /// </summary>
        public readonly List<object> Steps = new List<object>();

        /// <summary>Runs every step on the workflow's data; returns the path each step took (null for single-path steps).</summary>
        public List<string> Run(TextWriter output)
        {
            // One entry per step, at the step's index; single-path steps add null, so the list
            // length always equals the step count once all steps finish.
            List<string> paths = new List<string>();
            for (int i = 0; i < Steps.Count; i++)
            {
                object step = Steps[i];
                string path = null;
                // An exception from a step leaves Run at once: later steps do not run and no path
                // list is returned.
                if (step is AbstractMultiPathProcessComponent)
                {
                    path = ((AbstractMultiPathProcessComponent)step).Run(Data);
                }
                else
                {
                    ((AbstractSinglePathProcessComponent)step).Run(Data);
                }
                paths.Add(path);
                // A null writer turns logging off while the steps still run.
                if (output != null)
                {
                    // Steps are numbered from 1; a multi-path step at index 1 that returns "Yes"
                    // logs "step 2 TypeName -> Yes", and a single-path step logs no arrow.
                    output.WriteLine("step {0} {1}{2}", i + 1, step.GetType().Name, path == null ? "" : " -> " + path);
                }
            }
            return paths;
        }
    }

    /// <summary>Does the engine's part: reads a workflow file, creates and configures each step's component.</summary>
    public static class WorkflowLoader
    {
        public static Workflow Load(string path)
        {
            XmlDocument document = new XmlDocument();
            // Reads the file, then builds from its root element exactly as LoadXml does from a
            // string.
            document.Load(path);
            return Load(document.DocumentElement);
        }

        public static Workflow LoadXml(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return Load(document.DocumentElement);
        }

        /// <summary>
        /// Variables are read before steps so that the data exists before any component is created.
        /// Only direct children of the root are selected, and steps are kept in document order,
        /// which becomes their run order.
        /// </summary>
        private static Workflow Load(XmlElement root)
        {
            Workflow workflow = new Workflow();
            foreach (XmlElement variable in root.SelectNodes("variable"))
            {
                Type type = ResolveType(variable.GetAttribute("type"));
                workflow.Data[variable.GetAttribute("name")] = ReadValue(variable, type);
            }
            foreach (XmlElement step in root.SelectNodes("step"))
            {
                workflow.Steps.Add(CreateStep(step));
            }
            return workflow;
        }

        /// <summary>
        /// An empty or missing name means string. Type.GetType is tried first and returns null
        /// instead of throwing when it does not know the name. Only then is every assembly already
        /// loaded into the domain searched, using the text before the first comma. For example,
        /// "Ns.Foo, SomeAssembly" is looked up as "Ns.Foo", and the first assembly that has that
        /// type wins. An assembly that is not yet loaded is not searched, and the lookup ends in
        /// ArgumentException.
        /// </summary>
        public static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return typeof(string);
            }
            Type type = Type.GetType(name, false);
            if (type == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(name.Split(',')[0].Trim());
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            if (type == null)
            {
                throw new ArgumentException("Unknown type " + name);
            }
            return type;
        }

        /// <summary>Creates the component, sets its properties, then saves and reloads it as the engine does between design and run.</summary>
        private static object CreateStep(XmlElement step)
        {
            Type type = ResolveType(step.GetAttribute("component"));
            // The component type needs a public parameterless constructor, or
            // Activator.CreateInstance throws.
            object component = Activator.CreateInstance(type);
            foreach (XmlElement set in step.SelectNodes("set"))
            {
                string name = set.GetAttribute("name");
                // Only public instance properties can be configured; a name matching none of them
                // stops loading with ArgumentException.
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                {
                    throw new ArgumentException(type.Name + " has no property " + name);
                }
                Configure(component, property, set);
            }
            // A designer's property sheet reads every property before the step is saved; some getters make defaults.
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped because GetValue with no index arguments would throw for
                // them, and write-only properties are skipped because they cannot be read.
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    property.GetValue(component, null);
                }
            }
            // The save-and-reload round trip means only state that WriteToStream writes survives:
            // anything set on the first instance but not written is gone from the returned
            // component. A component that is not IStorable is returned as configured.
            IStorable storable = component as IStorable;
            if (storable != null)
            {
                ObjectWriteStream saved = new ObjectWriteStream();
                storable.WriteToStream(saved);
                component = Activator.CreateInstance(type);
                ((IStorable)component).ReadFromStream(new ObjectReadStream(saved));
            }
            return component;
        }

        /// <summary>The type a designer gives a new value of the property: its [VariableType], else string.</summary>
        private static Type DeclaredType(PropertyInfo property)
        {
            // The attribute is also looked up on base declarations. When the attribute is missing,
            // or its Type is null, the value type falls back to string.
            object[] declared = property.GetCustomAttributes(typeof(VariableTypeAttribute), true);
            return declared.Length > 0 && ((VariableTypeAttribute)declared[0]).Type != null ? ((VariableTypeAttribute)declared[0]).Type : typeof(string);
        }

        private static void Configure(object component, PropertyInfo property, XmlElement set)
        {
            // An element with a variable attribute binds the property to that variable name, even
            // when the attribute is empty; without the attribute the element's content is the
            // literal value.
            string variable = set.HasAttribute("variable") ? set.GetAttribute("variable") : null;
            // Reading the current value first lets a second set element for the same property
            // build on the object the first one stored, provided the getter returns it. For
            // example, variable="a" and then variable="b" leaves both names in Variables.
            object current = property.GetValue(component, null);
            if (property.PropertyType == typeof(VariableOrValueDataType))
            {
                VariableOrValueDataType value = (VariableOrValueDataType)current ?? new VariableOrValueDataType(DeclaredType(property));
                if (variable != null)
                {
                    value.Variables.Add(variable);
                }
                else
                {
                    // The literal is parsed as the wrapper's own value type, falling back to
                    // string when that type is null.
                    value.DefaultValue = ReadValue(set, value.ValueType ?? typeof(string));
                }
                property.SetValue(component, value, null);
            }
            else if (property.PropertyType == typeof(ArrayBuilderDataType))
            {
                ArrayBuilderDataType value = (ArrayBuilderDataType)current ?? new ArrayBuilderDataType(DeclaredType(property));
                if (variable != null)
                {
                    value.Variables.Add(variable);
                }
                else
                {
                    // Each item child is parsed as the element type. Three item elements give an
                    // array of length 3, and no items give an empty array, not null.
                    Type itemType = value.ValueType ?? typeof(string);
                    XmlNodeList items = set.SelectNodes("item");
                    Array array = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(ReadValue((XmlElement)items[i], itemType), i);
                    }
                    value.DefaultValue = array;
                }
                property.SetValue(component, value, null);
            }
            else
            {
                // Any other property type takes the element's content converted straight to the
                // property's own type.
                property.SetValue(component, ReadValue(set, property.PropertyType), null);
            }
        }

        /// <summary>A value written as text, or as the XmlSerializer form of the type in a child element.</summary>
        public static object ReadValue(XmlElement element, Type type)
        {
            // Only the first child element counts; text, comments and any later sibling elements
            // are ignored for this choice. If any element child exists, the element's text is not
            // used.
            XmlElement child = null;
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    child = (XmlElement)node;
                    break;
                }
            }
            if (child != null)
            {
                using (XmlNodeReader reader = new XmlNodeReader(child))
                {
                    // The expected root is taken from the child's own name and namespace, so the
                    // child may be named anything rather than only the type's default root name.
                    XmlRootAttribute root = new XmlRootAttribute(child.LocalName) { Namespace = child.NamespaceURI };
                    return new XmlSerializer(type, root).Deserialize(reader);
                }
            }
            // InnerText joins all descendant text; a requested type of Type resolves the text as a
            // type name, and every other type goes through VariableOrValueDataType.ConvertTo.
            string text = element.InnerText;
            return type == typeof(Type) ? ResolveType(text) : VariableOrValueDataType.ConvertTo(text, type);
        }

        /// <summary>Writes every variable: arrays item by item, objects by their ToString().</summary>
        public static void PrintVariables(IData data, TextWriter output)
        {
            // Arrays get a count line and then one line per item. A variable Ids holding two
            // values prints "Ids (2 items)", then "Ids[0] = …" and "Ids[1] = …". Strings are not
            // arrays, so they print on one line.
            foreach (string name in data.Keys)
            {
                object value = data[name];
                Array array = value as Array;
                if (array != null)
                {
                    output.WriteLine("{0} ({1} items)", name, array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        output.WriteLine("{0}[{1}] = {2}", name, i, Format(array.GetValue(i)));
                    }
                }
                else
                {
                    output.WriteLine("{0} = {1}", name, Format(value));
                }
            }
        }

        /// <summary>
        /// Null prints as "(null)". DateTime uses the sortable yyyy-MM-ddTHH:mm:ss pattern, and
        /// everything else uses invariant culture, so 1.5 prints as "1.5" whatever the machine's
        /// culture is.
        /// </summary>
        private static string Format(object value)
        {
            if (value == null)
            {
                return "(null)";
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
