/*
 * Marker attribute for classes and structs; it carries no data and enforces nothing by itself.
 */
using System;

namespace BelvaNex.Forex
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ImmutableAttribute : System.Attribute
    {
        public ImmutableAttribute()
        {

        }
    }
}
