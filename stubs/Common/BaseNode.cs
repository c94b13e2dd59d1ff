// Stand-in for the XML node library: a node saves its public instance fields as XML and loads them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Hik.Xml
{
    // Scalar fields (strings, bools, numbers, enums) become attributes; node fields and list fields
    // become child elements named after the field, holding one element per node named after its type.
    public class BaseNode
    {
        private BaseNode _parent;

        private static readonly Dictionary<string, Type> _nodeTypes = new Dictionary<string, Type>();

        public BaseNode GetTopBaseNode()
        {
            BaseNode node = this;
            while (node._parent != null)
                node = node._parent;
            return node;
        }

        public string ToXmlStringWithHead(bool indent)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine
                + ToElement().ToString(indent ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        // The flag is kept for the callers; it changes nothing here.
        public void loadXml(byte[] xml, bool flag)
        {
            XDocument doc;
            using (MemoryStream stream = new MemoryStream(xml))
                doc = XDocument.Load(stream);
            Load(doc.Root);
        }

        private static bool IsScalar(Type t)
        {
            return t == typeof(string) || t.IsPrimitive || t.IsEnum || t == typeof(decimal);
        }

        private static IEnumerable<FieldInfo> NodeFields(Type t)
        {
            return t.GetFields(BindingFlags.Instance | BindingFlags.Public);
        }

        private XElement ToElement()
        {
            XElement element = new XElement(GetType().Name);
            foreach (FieldInfo field in NodeFields(GetType()))
            {
                object value = field.GetValue(this);
                if (value == null)
                    continue;
                if (IsScalar(field.FieldType))
                {
                    element.SetAttributeValue(field.Name, Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else if (value is BaseNode node)
                {
                    element.Add(new XElement(field.Name, node.ToElement()));
                }
                else if (value is IList list)
                {
                    element.Add(new XElement(field.Name, list.OfType<BaseNode>().Select(n => n.ToElement())));
                }
            }
            return element;
        }

        private void Load(XElement element)
        {
            foreach (FieldInfo field in NodeFields(GetType()))
            {
                Type t = field.FieldType;
                if (IsScalar(t))
                {
                    XAttribute attr = element.Attribute(field.Name);
                    if (attr != null)
                        field.SetValue(this, t.IsEnum ? Enum.Parse(t, attr.Value) : Convert.ChangeType(attr.Value, t, CultureInfo.InvariantCulture));
                    continue;
                }
                XElement holder = element.Element(field.Name);
                if (holder == null)
                    continue;
                if (typeof(BaseNode).IsAssignableFrom(t))
                {
                    XElement child = holder.Elements().FirstOrDefault();
                    if (child != null)
                        field.SetValue(this, CreateChild(child));
                }
                else if (typeof(IList).IsAssignableFrom(t))
                {
                    IList list = (IList)field.GetValue(this);
                    if (list == null)
                    {
                        list = (IList)(t.IsInterface || t.IsAbstract ? new List<object>() : Activator.CreateInstance(t));
                        field.SetValue(this, list);
                    }
                    list.Clear();
                    foreach (XElement child in holder.Elements())
                        list.Add(CreateChild(child));
                }
            }
        }

        private BaseNode CreateChild(XElement element)
        {
            BaseNode node = (BaseNode)Activator.CreateInstance(FindNodeType(element.Name.LocalName));
            node._parent = this;
            node.Load(element);
            return node;
        }

        // A node type by its short name, among the assemblies loaded now.
        private static Type FindNodeType(string name)
        {
            lock (_nodeTypes)
            {
                Type found;
                if (_nodeTypes.TryGetValue(name, out found))
                    return found;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // Some types cannot load (e.g. those naming WPF under Mono); the rest can.
                        types = ex.Types;
                    }
                    found = types.FirstOrDefault(t => t != null && t.Name == name && typeof(BaseNode).IsAssignableFrom(t)
                        && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
                    if (found != null)
                        break;
                }
                if (found == null)
                    throw new InvalidOperationException("No node type named " + name);
                _nodeTypes[name] = found;
                return found;
            }
        }
    }
}
