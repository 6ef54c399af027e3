/*
 * The round-start result, declared in the global namespace, mapping string keys to new mutation
 * point values.
 */
using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Responses;
using Beebyte.Obfuscator;

[Skip]
public class RoundStartedResponse : BaseResponse {

    public Dictionary<string, int> PlayersNewMutationPointState { get; set; }
}
