using System;

namespace launcher.Core
{
    public enum UpdaterStatus
    {
        None,
        CheckingForUpdate,
        NeedsInstall,
        NeedsUpdate,
        Ready,
        Updating,
        VerifyingInstallation
    }

    /// <summary>
    /// Raised on every change of Updater.Status; the handler reads the new status from the updater.
    /// </summary>
    public class UpdaterStatusEventArgs : EventArgs
    {
    }
}
