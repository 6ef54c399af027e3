/*
 * A marker attribute with no members, allowed on classes only.
 */
using System;

namespace MideRel.Configuration.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationIgnoreAttribute : Attribute
    {
      
    }
}
