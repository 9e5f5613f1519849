/*
 * Builds the queued command of a given CommandType for a receiver of type T.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;

namespace Quamenia.ManagementSuite.PatchAutomation.Common.Execution
{
    public interface ISpecializedCommandFactory<T>
    {
        IPatchAutomationCommand CreateCommand(T receiver, CommandType commandType);
    }
}
