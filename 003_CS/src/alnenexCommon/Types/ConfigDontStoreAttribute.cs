/*
 * Declares an attribute that has no members beyond a parameterless constructor.
 */
using System;

public class ConfigDontStoreAttribute : Attribute
{
    public ConfigDontStoreAttribute()
    {
    }
}
