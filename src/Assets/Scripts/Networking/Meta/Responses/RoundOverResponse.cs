/*
 * The round-end result: player outcomes, a map from a string key to each new mutation point value,
 * and the server version and parameters.
 */
using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class RoundOverResponse : BaseResponse {

        public RoundOverPlayerResult[] PlayersData { get; set; }

        public Dictionary<string, int> PlayersNewMutationPointState { get; set; }

        public string Version { get; set; }

        public ServerParams ServerParams { get; set; }
    }
}
