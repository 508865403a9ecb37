/*
 * Returns an assembly's types even when some fail to load; in that case the array from
 * ReflectionTypeLoadException holds null for each type that failed, so callers must skip nulls.
 */
using System;
using System.Reflection;

namespace BelvaNex.Forex.Reflection
{
    public static class AssemblyExtensions
    {
        public static Type[] GetAllLoadableTypes(this Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types;
            }
            return types;
        }
    }
}
