/*
 * Data holder for an in-app purchase that is still in progress: its transaction ID, store package,
 * trigger information, and whether the user balance should be updated when the transaction ends.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Billing
{
    [Skip]
    public class InprogressIAPTransactionData 
    {
        public string TransactionId { get; set; }
        public IapStorePackageData IapStorePackageData { get; set; }
        public TriggeredByData TriggeredByData { get; set; }
        public bool UpdateUserBalanceOnTransactionEnd { get; set; }
    }
}
