/*
 * The package shape shared by the in-app and internal store packages: an id, a price and the
 * content entries it grants.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Store {

    [Skip]
    public class BaseStorePackageData {
        public string Id { get; set; }

        public float Price { get; set; }

        public BasePackageContentData[] Items { get; set; }
    }
}
