/*
 * The refreshed special-offers section, the same shape LoginResponse carries as
 * SpecialOffersStore.
 */
using Assets.Scripts.Networking.Meta.Objects.Store;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class ReprocessSpecialOffersStoreResponse : BaseResponse {

        public SpecialOffersStoreData SpecialOffersStore { get; set; }

    }
}
