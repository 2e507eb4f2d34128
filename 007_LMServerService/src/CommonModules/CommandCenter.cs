using System.Collections.Concurrent;

namespace CommonModules
{
    /// <summary>
    /// Holds the custom commands of the service by number; the service hands each custom command
    /// it receives to Execute.
    /// </summary>
    public static class CommandCenter
    {
        private static readonly ConcurrentDictionary<int, ICustomCommand> _commands = new ConcurrentDictionary<int, ICustomCommand>();

        public static void AddCommand(int command, ICustomCommand customCommand)
        {
            _commands[command] = customCommand;
        }

        /// <summary>
        /// Runs the command registered under the number; a number with none is ignored.
        /// </summary>
        public static void Execute(int command)
        {
            ICustomCommand customCommand;
            if (_commands.TryGetValue(command, out customCommand))
            {
                customCommand.ExecuteCustomCommand();
            }
        }
    }
}
