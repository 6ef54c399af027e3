using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Data
{
  // A damage or life amount relative to a side's base damage (DynamicVariableManager), for dynamic balancing.
  // RecalculateDamage(amount) overrides the amount for a while (the tutorial's harmless shots); RecalculateDamage()
  // goes back to the configured amount.
  [Serializable]
  [JsonObject(MemberSerialization.OptIn)]
  public class DynamicDamageAmount
  {
    [SerializeField, JsonProperty]
    private UnitMetaType _unitMetaType;

    [SerializeField, JsonProperty]
    private float _amount;

    private float? _overrideAmount;

    public DynamicDamageAmount()
    {
    }

    public DynamicDamageAmount(UnitMetaType unitMetaType, float amount)
    {
      _unitMetaType = unitMetaType;
      _amount = amount;
    }

    public float Amount
    {
      get { return _amount; }
    }

    public float CalculatedDamage
    {
      get
      {
        var amount = _overrideAmount ?? _amount;
        var dynamicVariableManager = DynamicVariableManager.instance;
        return dynamicVariableManager != null ? dynamicVariableManager.GetCalculatedDamage(_unitMetaType, amount) : amount;
      }
    }

    public void RecalculateDamage()
    {
      _overrideAmount = null;
    }

    public void RecalculateDamage(float amount)
    {
      _overrideAmount = amount;
    }
  }
}
