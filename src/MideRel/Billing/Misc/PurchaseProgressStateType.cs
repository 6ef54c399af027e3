namespace MideRel.Billing.Misc
{
    // The steps of a purchase, from the request to the store through verification to consumption, and how each can fail.
    public enum PurchaseProgressStateType
    {
        InitiatePurchase,
        PurchaseStart,
        PurchaseAuth,
        PurchaseSuccessful,
        PurchaseCanceled,
        PurchaseError,
        VerificationSuccess,
        VerificationFailed,
        VerificationError,
        VerificationServiceErrorIapFailed,
        PurchaseConsumeSuccess,
        PurchaseConsumeError
    }
}
