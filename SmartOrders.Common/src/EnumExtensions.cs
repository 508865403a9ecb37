/*
 * Reads display metadata attached to enum members through reflection. Each method finds the field
 * named by the value's ToString, takes the first attribute of the wanted type, and falls back to
 * the member name when there is none, so an unannotated member still shows a readable name.
 */
using SmartOrders.MT4;
using System;
using System.Reflection;

namespace SmartOrders
{
    public static class EnumExtensions
    {
        public static string GetDescription(this System.Enum value)
        {
            // The value must be a single named member; for an undefined value or a combined flags
            // value, GetField finds no field of that name and returns null, and the next line then
            // throws.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0) return attributes[0].Description;
            else return value.ToString();
        }

        public static string GetLongDescription(this System.Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            LongDescriptionAttribute[] attributes = (LongDescriptionAttribute[])fi.GetCustomAttributes(typeof(LongDescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0) return attributes[0].Description;
            else return value.ToString();
        }

        public static string GetDataTemplateName(this System.Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DataTemplateName[] attributes = (DataTemplateName[])fi.GetCustomAttributes(typeof(DataTemplateName), false);
            if (attributes != null && attributes.Length > 0)
                return attributes[0].TemplateName;
            return value.ToString();
        }
    }
}
