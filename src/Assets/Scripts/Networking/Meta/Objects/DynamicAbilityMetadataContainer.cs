using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    // The abilities data file (Resources "Data/abilities").
    [Skip]
    public class DynamicAbilityMetadataContainer {

        public DynamicAbilityMetadata[] Abilities { get; set; }
    }
}
