using System;
using System.Reflection;

namespace common.FloatingDebug
{
    /// <summary>
    /// Marks a static method as an entry of the debug panel: ReadText shows the string it returns,
    /// BUTTON runs it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ItemAttribute : Attribute
    {
        public enum Type
        {
            ReadText,
            BUTTON,
        }

        public string category;
        public string name;
        public Type type;

        public ItemAttribute(string category, string name, Type type)
        {
            this.category = category;
            this.name = name;
            this.type = type;
        }
    }

    /// <summary>
    /// The panel's lookup: finds the [Item] method by category and name and runs it.
    /// </summary>
    public class Items
    {
        public static object Run(string category, string name)
        {
            foreach (var t in typeof(Items).Assembly.GetTypes())
            {
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var item = m.GetCustomAttribute<ItemAttribute>();
                    if (item != null && item.category == category && item.name == name)
                    {
                        return m.Invoke(null, null);
                    }
                }
            }
            throw new ArgumentException("no debug item " + category + "/" + name);
        }
    }
}
