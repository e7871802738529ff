using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DataCollection
{
    /// <summary>
    /// Keeps the parts of a tree that a data valve rule lists. A field is a path of names joined
    /// by "/" from the top of the tree (JSON property names; XML element names under the root,
    /// without their namespace); a listed node keeps all it holds, one on the way to a listed node
    /// keeps only that way, the rest goes. Array items are looked at with the array's path. A null
    /// field list keeps the whole tree.
    /// </summary>
    static class TreeFilter
    {
        public static string FilterJson(string tree, IList<string> fields)
        {
            var root = JToken.Parse(tree);
            if (fields == null)
            {
                return root.ToString(Formatting.None);
            }
            return (Keep(root, string.Empty, fields) ?? new JObject()).ToString(Formatting.None);
        }

        public static string FilterXml(string tree, IList<string> fields)
        {
            var document = XDocument.Parse(tree);
            if (fields != null)
            {
                Keep(document.Root, string.Empty, fields);
            }
            return document.ToString(SaveOptions.DisableFormatting);
        }

        static JToken Keep(JToken token, string path, IList<string> fields)
        {
            switch (token)
            {
                case JObject obj:
                    var kept = new JObject();
                    foreach (var property in obj.Properties())
                    {
                        var childPath = path.Length == 0 ? property.Name : path + "/" + property.Name;
                        if (fields.Contains(childPath))
                        {
                            kept[property.Name] = property.Value.DeepClone();
                        }
                        else if (IsOnTheWay(childPath, fields))
                        {
                            var child = Keep(property.Value, childPath, fields);
                            if (child != null)
                            {
                                kept[property.Name] = child;
                            }
                        }
                    }
                    return kept.HasValues || path.Length == 0 ? kept : null;
                case JArray array:
                    var items = new JArray(array.Select(item => Keep(item, path, fields)).Where(item => item != null));
                    return items.HasValues ? items : null;
                default:
                    return null;
            }
        }

        static void Keep(XElement element, string path, IList<string> fields)
        {
            foreach (var child in element.Elements().ToList())
            {
                var childPath = path.Length == 0 ? child.Name.LocalName : path + "/" + child.Name.LocalName;
                if (fields.Contains(childPath))
                {
                    continue;
                }
                if (IsOnTheWay(childPath, fields))
                {
                    Keep(child, childPath, fields);
                    if (child.HasElements)
                    {
                        continue;
                    }
                }
                child.Remove();
            }
            if (element.Parent != null)
            {
                element.Nodes().Where(n => !(n is XElement)).ToList().ForEach(n => n.Remove());
            }
        }

        static bool IsOnTheWay(string path, IList<string> fields)
        {
            return fields.Any(f => f.StartsWith(path + "/"));
        }
    }
}
