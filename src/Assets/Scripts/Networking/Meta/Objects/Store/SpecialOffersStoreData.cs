/*
 * Pairs the internal packages currently on special offer with the refresh countdown that
 * LoginResponse and ReprocessSpecialOffersStoreResponse carry.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Store {
    [Skip]
    public class SpecialOffersStoreData {

        /// <summary>
        /// Seconds until refresh
        /// </summary>
        public int TimeUntilRefresh { get; set; }

        public InternalStorePackageData[] Packages { get; set; }
    }
}
