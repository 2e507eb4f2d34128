/*
 * Declares the wizard's shared contracts: the page interface driven by Next, Previous and
 * activation, the menu and apply callback delegates, and enums for license mode, menu IDs and menu
 * status.
 */
using System.Windows.Controls;

namespace RFASTSetupWizard
{
    public interface IPageUserControl
    {
        bool PerformNext();
        bool PerformPrevious();
        void OnActivatePage();
    }

    public delegate void Delegate_SetMenus();

    public enum LicenseConfigType
    {
        LEGACY,
        LMS,
        GetLicenseFromFile = LEGACY
    }

    public enum MenuID
    {
        License = 1
    }

    public enum MenuStatus
    {
        Configured,
        NotConfigured,
        Warning,
        Error
    }

    public delegate void Delegate_ApplyConfiguration();
}
