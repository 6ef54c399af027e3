namespace MideRel.Appsflyer
{
  public class AppsflyerConversionData
  {
    public string RawConversionData;
    public string Error;
    public bool IsError => Error != null;

    public override string ToString()
    {
      if (IsError)
      {
        return $"[AppsflyerConversionData: Error={Error}]";
      }
      return $"[AppsflyerConversionData: RawConversionData={RawConversionData}]";
    }
  }
}
