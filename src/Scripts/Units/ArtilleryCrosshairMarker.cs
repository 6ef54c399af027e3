/*
 * A single shared instance that only turns its Image component on or off; it starts hidden when
 * initialized.
 */
using Assets.Scripts.Managers;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class ArtilleryCrosshairMarker : MonoSingleton<ArtilleryCrosshairMarker>
{
	#region Unity Functions

	protected override void InternalInit()
	{
		SetActive(false);
	}

    protected override void InternalOnDestroy()
    {
    }

    #endregion
    
    #region Public Functions
	
	public void SetActive(bool isActive)
	{
		// The Image is looked up on each call rather than cached.
		var imageComponent = GetComponent<Image>();
		imageComponent.enabled = isActive;
    }

    #endregion
}
