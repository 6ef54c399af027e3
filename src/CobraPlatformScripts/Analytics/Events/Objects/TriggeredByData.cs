/*
 * Holds a trigger pair, a TriggeredByType value and optional data, fixed at construction because
 * both setters are private.
 */
using Beebyte.Obfuscator;

namespace Analytics.Events.Objects
{
    [Skip]
    public class TriggeredByData
    {
        public TriggeredByData(Types.TriggeredByType triggeredByType, string data = null)
        {
            TriggeredByType = triggeredByType;
            Data = data;
        }

        public Types.TriggeredByType TriggeredByType
        {
            get; private set;
        }

        public string Data
        {
            get; private set;
        }

        public override string ToString()
        {
            // string.Format writes a null Data as empty text, so a value built without data prints
            // the type and then "TriggeredByData: " followed by nothing.
            return string.Format("TriggeredBy: {0}, TriggeredByData: {1}", TriggeredByType, Data);
        }
    }
}
