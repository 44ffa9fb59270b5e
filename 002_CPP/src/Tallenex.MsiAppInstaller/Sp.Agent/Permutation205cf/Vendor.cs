/*
 * Defines compile-time string constants for a product's vendor, name and version, plus a short
 * code in a second namespace.
 */
namespace Sp.Agent
{
    internal static class SpProduct
    {
        public const string Vendor = "PELRELIA";
        public const string Name = "TOOLS 4 BIM";
        public const string Version = "2018";
    }
}

namespace Sp.Agent.Permutation205Cf 
{
    internal static class Identifiers
    {
        public const string ShortCode = "205cf";
    }
}
