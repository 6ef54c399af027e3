/*
 * Log severities: Debug is 0, Warning is 1 and Error is 2.
 */
namespace Assets.Scripts.Types
{
  public enum LogSeverityLevel
  {
    Debug,
    Warning,
    Error
  }
}
