namespace Nordetia.Meteor.UtilityClasses
{
    // ReSharper disable once UnusedMember.Local
    internal class NamespaceDoc { }
}
