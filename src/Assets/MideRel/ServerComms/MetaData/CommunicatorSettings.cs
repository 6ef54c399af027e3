/*
 * Holds one caching flag, and the shared Default turns PreventCachedReponses on. Default is a
 * single mutable instance, so setting its flag affects every later reader of Default.
 */
namespace MideRel.ServerComms.MetaData
{
	public class CommunicatorSettings
	{
		private static readonly CommunicatorSettings DefaultSettings = new CommunicatorSettings {PreventCachedReponses = true};
		public static CommunicatorSettings Default { get { return DefaultSettings; } }

		// *** PUBLIC PROPERTIES *** //
		public bool PreventCachedReponses { get; set; }
	}
}
