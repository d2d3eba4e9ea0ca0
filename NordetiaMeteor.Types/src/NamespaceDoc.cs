namespace Nordetia.Meteor
{
    // ReSharper disable once UnusedMember.Local
    internal class NamespaceDoc { }
}
