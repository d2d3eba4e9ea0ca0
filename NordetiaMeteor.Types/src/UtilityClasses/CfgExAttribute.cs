/*
 * Attribute with a config-file key and an integer scale, both set as named arguments.
 */
using System;

namespace Nordetia.Meteor.UtilityClasses
{
    /// <summary>
    /// Lacking AttributeUsage, it can mark any target, but only once per target.
    /// </summary>
    public class CfgExAttribute : Attribute
    {
        public string CfgFileKey = null;
        public int Scale;
    }
}
