/*
 * Two log levels; Debug is value 0 and thus the default.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    internal enum LogLevelTypes
    {
        Debug,
        Info
    }
}
