/*
 * Raises OnPostUpdate once per frame from Update, and drops every subscriber when destroyed.
 */
using System;
using UnityEngine;

public class PostUpdateManager : MonoBehaviour
{
    #region Events

    public event Action OnPostUpdate;

    #endregion

    #region Unity lifecycle

    private void Update()
    {
        OnPostUpdate.SafeInvoke(false);
    }

    private void OnDestroy()
    {
        OnPostUpdate = null;
    }

    #endregion
}
