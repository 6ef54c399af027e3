/*
 * A plain settable holder for build identity values (product name, bundle id, company name, bundle
 * version and Android version code), exposed as an IConfigurable with no logic.
 */
using Beebyte.Obfuscator;
using MideRel.Configuration.Interfaces;

namespace MideRel.Configuration.BuiltIn
{
	[Skip]
    public class BuildConfiguration : IConfigurable
    {
        #region public properties

        public string ProductName { get; set; }

        public string BundleId { get; set; }

        public string CompanyName { get; set; }

        public string BundleVersion { get; set; }

        public int AndroidVersionCode { get; set; }

        #endregion
    }
}
