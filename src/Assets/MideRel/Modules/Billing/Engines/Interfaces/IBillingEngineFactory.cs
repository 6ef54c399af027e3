namespace MideRel.Billing.Engines.Interfaces
{
    // Creates the billing engine of the platform the game runs on.
    public interface IBillingEngineFactory
    {
        IBillingEngine CreatePlatformBillingEngine();
    }
}
