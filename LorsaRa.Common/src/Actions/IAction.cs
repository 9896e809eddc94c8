using LorsaRa.Common.XML;

namespace LorsaRa.Common.Actions
{
    /// <summary>
    /// Represents an action that can be undone or redone.
    /// </summary>
    public interface IAction : ISerializable
    {
        /// <summary>
        /// Gets the name of the action.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Executes the undo of the current action.
        /// </summary>
        /// <returns>'true' if executed; otherwise 'false'.</returns>
        bool Undo();

        /// <summary>
        /// Executes the redo of the current action.
        /// </summary>
        /// <returns>'true' if executed; otherwise 'false'.</returns>
        bool Redo();

        /// <summary>
        /// Checks if this action is equal to the one received by parameter.
        /// </summary>
        /// <param name="otherAction">The action to compare the current one.</param>
        /// <returns>'True' if equal; otherwise 'false'.</returns>
        bool Equals(IAction otherAction);
    }
}
