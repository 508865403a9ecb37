/*
 * Two attributes that each carry one string and may be placed on any target; EnumExtensions reads
 * them back through GetLongDescription and GetDataTemplateName, falling back to the member name
 * when they are absent.
 */
using System;
using System.Linq;

namespace SmartOrders
{
    [AttributeUsage(AttributeTargets.All)]
    public class LongDescriptionAttribute : System.Attribute
    {
        public LongDescriptionAttribute(string description)
        {
            this.Description = description;
        }

        public string Description { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DataTemplateName : System.Attribute
    {
        public DataTemplateName(string templateName)
        {
            TemplateName = templateName;
        }

        public string TemplateName { get; private set; }
    }
}
