/*
 * Creates the ResourceManager for this class's resources on first access and returns the same
 * instance on every later access.
 */
using System.Resources;

namespace EasySPP.Properties
{
    // The strings of Resources.resx
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager(typeof(Resources));
                return resourceManager;
            }
        }
    }
}
