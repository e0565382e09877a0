/*
 * Thin wrapper that forwards the two synchronous component queries to a newly created COM agent
 * client object.
 */
using AppLibAgentClient;

namespace EikonDM.Update
{
    public class EikonDMAppLibAgentClient : IEikonDMAppLibAgentClient
    {
        private readonly CoAppLibAgentClient _agent;

        public EikonDMAppLibAgentClient()
        {
            // One COM agent object is created per wrapper instance and used for every call.
            _agent = new CoAppLibAgentClientClass();
        }

        public ResultType GetComponentSync(string componentName, out CoComponent component)
        {
            return _agent.GetComponentSync(componentName, out component);
        }

        public ResultType GetComponentListSync(ComponentType componentType, out CoComponent[] components)
        {
            return _agent.GetComponentListSync(componentType, out components);
        }
    }
}
