/*
 * Declares a contract for action executors with one initialization step.
 */
namespace Solution.ServiceCore.Contracts
{
    public interface IActionExecution
    {
        void Initialize();
    }
}
