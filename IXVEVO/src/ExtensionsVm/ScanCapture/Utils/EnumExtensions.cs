/*
 * Gives an enum value's DisplayAttribute name, or its ToString text when the attribute is absent.
 */
using System;
using System.Reflection;
using Chimera.Scan.DataModel;

namespace IXVEVO.ExtensionsVm.ScanCapture.Utils
{
    public static class EnumExtensions
    {
        public static string GetDisplayName(this Enum enu)
        {
            DisplayAttribute attribute = GetDisplayAttribute(enu);

            return attribute == null ? enu.ToString() : attribute.Name;
        }

        private static DisplayAttribute GetDisplayAttribute(object value)
        {
            Type type = value.GetType();

            if (!type.IsEnum)
            {
                throw new ArgumentException(string.Format("Type {0} is not an enum", type));
            }

            // A flags combination or an undefined number names no field, so null comes back and
            // the caller falls back to ToString.
            FieldInfo field = type.GetField(value.ToString());

            return field == null ? null : field.GetCustomAttribute<DisplayAttribute>();
        }
    }
}
