using UnityEngine;

// Global namespace, so that every caller sees it (one of them has no using of Assets.Scripts.Utils).
// Animator parameter setters that do nothing when the animator is missing or not running a controller
// (Unity would log a warning for each such call).
public static class AnimatorExtensions
{
    public static void TrySetTrigger(this Animator animator, int parameterHash)
    {
        if (IsReady(animator))
        {
            animator.SetTrigger(parameterHash);
        }
    }

    public static void TrySetTrigger(this Animator animator, AnimatorConsts.AnimatorParameterName parameterName)
    {
        animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[parameterName]);
    }

    public static void TryResetTrigger(this Animator animator, int parameterHash)
    {
        if (IsReady(animator))
        {
            animator.ResetTrigger(parameterHash);
        }
    }

    public static void TrySetBool(this Animator animator, int parameterHash, bool value)
    {
        if (IsReady(animator))
        {
            animator.SetBool(parameterHash, value);
        }
    }

    public static void TrySetBool(this Animator animator, AnimatorConsts.AnimatorParameterName parameterName, bool value)
    {
        animator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[parameterName], value);
    }

    public static void TrySetFloat(this Animator animator, AnimatorConsts.AnimatorParameterName parameterName, float value)
    {
        if (IsReady(animator))
        {
            animator.SetFloat(AnimatorConsts.AnimatorParameterHashes[parameterName], value);
        }
    }

    private static bool IsReady(Animator animator)
    {
        return animator != null && animator.isInitialized;
    }
}
