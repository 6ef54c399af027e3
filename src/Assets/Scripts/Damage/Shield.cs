/*
 * Holds shield points that absorb damage before life is lost and shows how full they are through a
 * material's alpha.
 */
using UnityEngine;

public class Shield : MonoBehaviour
{
    public float Amount { get; private set; }

    private float _maxShield;
    private bool _isInit;

    private Material _shieldMaterial;
    private Color _shieldColor;

    public void SetShield(GameObject shieldPrefab, float maxShield)
    {
        if (_isInit) return;

        _maxShield = maxShield;
    }

    public void AddShield(float amount)
    {
        Amount = Mathf.Clamp(Amount + amount, 0, _maxShield);
        UpdateShieldMaterial();
    }

    public float Damage(float damageAmount)
    {
        if(Amount < damageAmount)
        {
            // Example: 30 shield against 50 damage empties the shield and returns 20 to be taken
            // from life; 20 damage leaves 10 and returns 0.
            float modifiedAmount = damageAmount - Amount;
            
            Amount = 0f;
            UpdateShieldMaterial();
            return modifiedAmount;
        }

        Amount -= damageAmount;
        UpdateShieldMaterial();

        return 0;
    }

    private void UpdateShieldMaterial()
    {
        // Alpha runs from 0 when empty to 0.5 when full, so a half-full shield gives 0.25.
        _shieldColor.a = Mathf.Lerp(0, 0.5f, Amount / _maxShield);
        _shieldMaterial.SetColor("_TintColor", _shieldColor);
    }
}
