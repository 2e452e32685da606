/*
 * Permission levels, such as MonitorViews, that GallerelAuthorization attributes use to guard
 * controllers.
 */
using System;

namespace Gallerel.WebClient.Attributes
{
    [Flags]
    public enum ProtectionLevels
    {
        None = 0,
        Authenticated = 1,
        Administrator = 2,
        LogViews = 3,
        MonitorViews = 4,
        Repository = 5,
        Repository_AC = 6,        
        Repository_A = 7
    }
}
