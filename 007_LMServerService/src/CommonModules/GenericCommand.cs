using System;

namespace CommonModules
{
    /// <summary>
    /// A custom command that runs an action on its owner.
    /// </summary>
    public class GenericCommand<T> : ICustomCommand
    {
        private readonly T _owner;
        private readonly Action<T> _action;

        public GenericCommand(T owner, Action<T> action)
        {
            _owner = owner;
            _action = action;
        }

        public void ExecuteCustomCommand()
        {
            _action(_owner);
        }
    }
}
