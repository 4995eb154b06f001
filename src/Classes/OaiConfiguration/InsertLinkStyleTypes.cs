/*
 * Two-way choice; Short is value 0 and thus the default, Full is 1.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    internal enum InsertLinkStyleTypes
    {
        Short,
        Full
    }
}
