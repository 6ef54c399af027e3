/*
 * Holds the Facebook app id as a configurable settings object.
 */
namespace MideRel.FacebookAdvanced.Configuration
{
	using MideRel.Configuration.Interfaces;

	public class FacebookConfiguration : IConfigurable, IConfigurableApplier
	{
		public string AppId { get; set; }

		public void ApplyConfiguration(IConfigurable configurable)
		{
		}
	}
}
