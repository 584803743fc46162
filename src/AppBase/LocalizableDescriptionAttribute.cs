using System;
using System.ComponentModel;
using System.Reflection;

namespace AppBase
{
    /// <summary>
    /// Description read from the static member key of type: a method without parameters, a
    /// property or a field. Falls back to key when there is no such member.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private const BindingFlags Flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        private readonly Type type;

        public LocalizableDescriptionAttribute(string key, Type type)
            : base(key)
        {
            this.type = type;
        }

        public override string Description
        {
            // read on every call, so the text follows the current UI language
            get { return lookup(DescriptionValue); }
        }

        private string lookup(string key)
        {
            object value = null;
            MethodInfo method = type.GetMethod(key, Flags, null, Type.EmptyTypes, null);
            PropertyInfo property = type.GetProperty(key, Flags);
            FieldInfo field = type.GetField(key, Flags);
            if (method != null)
            {
                value = method.Invoke(null, null);
            }
            else if (property != null)
            {
                value = property.GetValue(null, null);
            }
            else if (field != null)
            {
                value = field.GetValue(null);
            }
            return value != null ? value.ToString() : key;
        }
    }
}
