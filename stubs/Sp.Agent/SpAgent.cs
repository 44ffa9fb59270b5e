// Stand-in for the licensing agent Sp.Agent, which isn't served: only what the installer calls to hand
// the agent a network licence server. It keeps the server's address as set and checks no licence.
using System;
using System.IO;

namespace Sp.Agent
{
    public static class SpAgent
    {
        public static ProductContext Product { get; } = new ProductContext();

        public static Distributor.DistributorConfiguration Configuration { get; } = new Distributor.DistributorConfiguration();
    }

    public class ProductContext
    {
        /// <summary>
        /// The agent's folder for the named configuration
        /// </summary>
        public string GetConfigurationFolder(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sp.Agent", name);
        }
    }
}

namespace Sp.Agent.Distributor
{
    public class DistributorConfiguration
    {
        /// <summary>
        /// The network licence server (distributor) that the agent asks
        /// </summary>
        public Uri DistributorBaseUri { get; set; }
    }
}
