/*
 * Extension methods that invoke Action delegates of up to four arguments, doing nothing when the
 * delegate is null. Each overload boxes its arguments and passes them to one shared routine that
 * calls DynamicInvoke. By default each subscriber of a multicast delegate is called on its own, so
 * an exception in one is logged and the rest still run.
 */
using System;
using UnityEngine;

public static class ActionExtensions
{
  public static void SafeInvoke(this Action action, bool useTryCatch = true)
  {
    SafeInvokeLogic(action, useTryCatch);
  }

  public static void SafeInvoke<T>(this Action<T> action, T parameter, bool useTryCatch = true)
  {
    SafeInvokeLogic(action, useTryCatch, parameter);
  }

  public static void SafeInvoke<T, J>(this Action<T, J> action, T parameter1, J parameter2, bool useTryCatch = true)
  {
    SafeInvokeLogic(action, useTryCatch, parameter1, parameter2);
  }

  public static void SafeInvoke<T, J, K>(this Action<T, J, K> action, T parameter1, J parameter2, K parameter3, bool useTryCatch = true)
  {
    SafeInvokeLogic(action, useTryCatch, parameter1, parameter2, parameter3);
  }

  public static void SafeInvoke<T, J, K, Q>(this Action<T, J, K, Q> action, T parameter1, J parameter2, K parameter3, Q parameter4, bool useTryCatch = true)
  {
    SafeInvokeLogic(action, useTryCatch, parameter1, parameter2, parameter3, parameter4);
  }

  private static void SafeInvokeLogic(Delegate action, bool useTryCatch, params object[] actionParameters)
  {
    if (action == null)
    {
      return;
    }

    if (!useTryCatch)
    {
      // Without the try/catch the whole invocation list runs in one call, and an exception stops
      // the remaining subscribers and reaches the caller.
      action.DynamicInvoke(actionParameters);
      return;
    }

    // Each subscriber is invoked separately, so a failing handler is logged with its target and
    // method and does not stop later handlers.
    var invocationList = action.GetInvocationList();
    foreach (var delegateInvoker in invocationList)
    {
      try
      {
        delegateInvoker.DynamicInvoke(actionParameters);
      }
      catch (Exception e)
      {
        Debug.LogError($"SafeInvokeLogic encountered an exception at '{delegateInvoker.Target}.{delegateInvoker.Method}:\n\n{e}");
      }
    }
  }
}
