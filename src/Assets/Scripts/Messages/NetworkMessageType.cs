namespace Assets.Scripts.Messages
{
	// UNet message ids of the unit selection screen (UnitSelectionControllerServer sends, UnitSelectionControllerClient
	// handles). They take ids that GameNetworkMessageType leaves free, so no two messages share an id.
	public enum NetworkMessageType : short
	{
		UnitSelectionStarted = 53,
		UnitSelection = 55
	}
}
