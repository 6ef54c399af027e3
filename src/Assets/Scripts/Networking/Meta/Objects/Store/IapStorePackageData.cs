using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Store {

    [Skip]
    public class IapStorePackageData : BaseStorePackageData {

        /// <summary>
        /// Store's external code, relevant only to Iap packages.
        /// </summary>
        public string ExternalCode { get; set; }

        /// <summary>
        /// For debugging purposes
        /// </summary>
        public string PackageName { get; set; }
    }
}
