/*
 * Declares synchronous lookups of a component by name or of components by type, each returning a
 * result code with the data in an out parameter.
 */
namespace EikonDM.Update
{
    public interface IEikonDMAppLibAgentClient
    {
        AppLibAgentClient.ResultType GetComponentSync(string componentName, out AppLibAgentClient.CoComponent component);
        AppLibAgentClient.ResultType GetComponentListSync(AppLibAgentClient.ComponentType componentType, out AppLibAgentClient.CoComponent[] components);
    }
}
