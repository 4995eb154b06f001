/*
 * Two-way choice; CurrentCursorPosition is value 0 and thus the default.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    internal enum InsertIntoMailPositionTypes
    {
        CurrentCursorPosition,
        BeginningOfMail
    }
}
