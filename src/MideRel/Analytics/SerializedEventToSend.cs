namespace MideRel.Analytics
{
  // An encoded event and the address it is sent to.
  public class SerializedEventToSend
  {
    public string SendToUrl { get; set; }

    public string SerializedEvent { get; set; }
  }
}
