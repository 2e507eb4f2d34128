/*
 * Declares a parameterless void delegate type, Delegate_ApplyConfig, in the View namespace.
 */
namespace RFASTSetupWizard.View
{
    public delegate void Delegate_ApplyConfig();
}
