/*
 * Two-way choice; Independent is value 0 and thus the default.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    internal enum FileSizeDependencyTypes
    {
        Independent,
        Dependent
    }
}
