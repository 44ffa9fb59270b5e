/*
 * Sets the distributor base address in the Sp.Agent configuration from a string, logging to the
 * installer session when one is given. The string is parsed with Uri, so a null, relative or
 * malformed address throws. That exception is caught and logged, and the method returns false; it
 * returns true only after the address has been assigned.
 */
namespace Selnotia.MsiAppInstaller.Services
{
    using System;
    using Sp.Agent;
    using Microsoft.Deployment.WindowsInstaller;
    using Sp.Agent.Distributor;

    public static class DistributorRepository
    {
        public static bool SaveWithoutCheck(string distributorUrl, Session session = null)
        {
            try
            {
                var folder = SpAgent.Product.GetConfigurationFolder("Sp.Agent.Distributor.Configuration");
                session?.Log($"TOOlS4BIM DOCK: formating uri from {distributorUrl}");
                var uri = new Uri(distributorUrl);
                session?.Log($"TOOlS4BIM DOCK: uri formatted {uri}");
                SpAgent.Configuration.DistributorBaseUri = uri;

                return true;
            }
            catch (Exception exception)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK SetDefaultUri(): License server network path set error:\n{exception.Message}.\nStack trace:\n{exception.StackTrace}\nExeption string:\n{exception.ToString()}");
            }

            return false;
        }
    }
}
