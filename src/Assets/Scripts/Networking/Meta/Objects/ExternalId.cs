using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    // One of the ids a player logs in with (device, game services, Facebook).
    [Skip]
    public class ExternalId {

        public ExternalId(string id, IdType type) {
            Id = id;
            Type = type;
        }

        public ExternalId(string id, IdType type, string name, string accessToken) : this(id, type) {
            Name = name;
            AccessToken = accessToken;
        }

        public string Id { get; set; }

        public IdType Type { get; set; }

        public string Name { get; set; }

        public string AccessToken { get; set; }
    }
}
