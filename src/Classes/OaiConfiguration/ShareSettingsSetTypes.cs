/*
 * Three choices valued 0 to 2; UseDefault, at 0, is the default.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    internal enum ShareSettingsSetTypes
    {
        UseDefault,
        AskOnlySharePassword,
        AskAlways
    }
}
