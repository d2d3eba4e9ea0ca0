using System;
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Nordetia.Meteor.UtilityClasses
{
    /// <summary>
    /// At most one format per class or enum, and derived types do not inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Enum,
                    AllowMultiple = false,
                    Inherited = false)]
    class NumberFormatAttribute : Attribute
    {
        public NumberFormatAttribute(NumberFormat nFormat)
        {
            Format = nFormat;
        }

        public NumberFormat Format { get; }
    }
}

namespace Nordetia.Meteor.UtilityClasses
{
    /// <summary>
    /// How the numbers of a class or enum marked with NumberFormatAttribute are written.
    /// </summary>
    enum NumberFormat
    {
        Unsigned,
        Hex,
    }
}
