/*
 * Plain data carrier for one installed component's details.
 */
namespace EikonDM.Interfaces
{
    public class ComponentData
    {
        public string Name;
        public string Version;
        public string AssemblyPath;
    }
}
