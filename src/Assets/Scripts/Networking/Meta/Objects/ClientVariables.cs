using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class ClientVariables {

        // Crown points that fill the crown chest.
        public int CrownChestMaxPoints { get; set; }

        public bool IsStaticJoysticks { get; set; }

        public string ExperimentId { get; set; }

        public string ExperimentVariationId { get; set; }
    }
}
