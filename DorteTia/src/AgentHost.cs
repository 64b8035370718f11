/*
 * Declares an empty public class with no members or behavior.
 */
namespace DorteTia
{
    public class AgentHost
    {
    }
}
