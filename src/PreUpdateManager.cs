/*
 * Raises OnPreUpdate once per frame from Update, and releases every subscriber in OnDestroy.
 */
using System;
using UnityEngine;

public class PreUpdateManager : MonoBehaviour
{
    #region Events

    public event Action OnPreUpdate;
    #endregion

    #region Unity lifecycle

    private void Update()
    {
        OnPreUpdate.SafeInvoke(false);
    }

    private void OnDestroy()
    {
        OnPreUpdate = null;
    }

    #endregion
}
