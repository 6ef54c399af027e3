/*
 * A marker attribute for properties. ConfigurationInjector fills each public instance property
 * that carries it.
 */
using System;

namespace MideRel.Configuration.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurationInjectAttribute : Attribute
    {
    }
}
