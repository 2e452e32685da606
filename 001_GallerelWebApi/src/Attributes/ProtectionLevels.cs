/*
 * Protection levels are bit flags, so several can be combined in one value.
 */
using System;

namespace Gallerel.WebApi.Attributes
{
    [Flags]
    public enum ProtectionLevels
    {
        None = 0,

        Authenticated = 1,

        Administrator = 2,

        Access = 4,

        Create = 8,

        Modify = 16,

        LogViews = 32,

        MonitorViews = 64,

        // build-on-values
        Repository = 128,
        /// <summary>
        /// The Repository values add access, create or modify bits to the Repository bit; for
        /// example, Repository_C is 128 | 4 | 8 = 140.
        /// </summary>
        Repository_A = Repository | Access,
        Repository_C = Repository | Access | Create,
        Repository_M = Repository | Access | Modify,
        
    }
}
