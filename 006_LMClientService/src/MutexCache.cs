using System.Collections.Generic;
using System.Threading;

namespace LMClientService
{
    /// <summary>
    /// Holds the licence signal of each configured role, for the other GFC services of the machine.
    /// </summary>
    static class MutexCache
    {
        public static readonly Dictionary<CONFIGURED_ROLES, LicenseSignal> Map = new Dictionary<CONFIGURED_ROLES, LicenseSignal>();
    }

    /// <summary>
    /// Named machine-wide event "Global\GFCLicense-{role}": set while the role's licence is valid
    /// (or within grace), reset once it has expired. It starts reset, so nothing is valid before a check.
    /// </summary>
    class LicenseSignal
    {
        private readonly EventWaitHandle _handle;

        public LicenseSignal(CONFIGURED_ROLES role)
        {
            _handle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\GFCLicense-" + role.ToString().ToLower());
        }

        public void RaiseLicenseValid() => _handle.Set();

        public void RaiseLicenseInvalid() => _handle.Reset();
    }
}
