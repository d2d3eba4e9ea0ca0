using System;

namespace Nordetia.Meteor.UtilityClasses
{
    /// <summary>
    /// To mark an Enum to control inclusion in the processing scope
    /// and thus output language (if parent not marked)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Struct |
                    AttributeTargets.Enum,
                    AllowMultiple = false,
                    Inherited = false)]
    class IncludeInScopeAttribute : Attribute
    {
        /// <summary>
        /// The scope name is stored as given; nothing here checks it against known scopes.
        /// </summary>
        public IncludeInScopeAttribute(string incScope) { Scope = incScope; }

        public string Scope { get; }
    }
}
