// Stand-in for the update agent's COM type library (VUAgentLib): the agent's object as the history
// reads it. The object itself is created from the agent's COM class, which only a machine with
// the agent has; elsewhere creating it fails and the history goes on without the agent's entries.
namespace VUAgentLib
{
    public interface MiteVelObject
    {
        /// <summary>The agent's update history: a root element with one element per update.</summary>
        void GetUpdateHistory(out string history);
    }
}
