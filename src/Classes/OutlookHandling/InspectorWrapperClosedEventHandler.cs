/*
 * Delegate type for handlers that take one Guid and return nothing.
 */
using System;

namespace MELNORIX.Classes.OutlookHandling
{
    internal delegate void InspectorWrapperClosedEventHandler(Guid id);
}
