using CobraNewtonsoft.Json;

namespace MideRel.Analytics
{
  // A payment appended to a player's profile transactions.
  public class MixpanelPlayerTransactionEvent : MixpanelPlayerDataEvent
  {
    private const string TRANSACTION_EVENT_NAME = "Transaction";

    public MixpanelPlayerTransactionEvent(string distinctId, float price) : base(distinctId, PlayerDataActionType.append)
    {
      Price = price;
    }

    public override string EventName
    {
      get { return TRANSACTION_EVENT_NAME; }
    }

    [JsonProperty("price")]
    public float Price { get; private set; }
  }
}
