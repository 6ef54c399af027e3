/*
 * A store package sold inside the game, adding a discount, a price type and a package name to the
 * base id, price and contents.
 */
using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Store {

    [Skip]
    public class InternalStorePackageData : BaseStorePackageData {

        /// <summary>
        /// Discount percentage (0 for no discount)
        /// </summary>
        public int Discount { get; set; }

        public PriceType PriceType { get; set; }

        public string PackageName { get; set; }
    }
}
