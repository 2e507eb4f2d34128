/*
 * Contract for a command object with a single parameterless method that carries out its own
 * action.
 */
namespace CommonModules
{
    public interface ICustomCommand
    {
        void ExecuteCustomCommand();
    }
}
