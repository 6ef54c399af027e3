/*
 * Keeps listeners keyed by the exact response payload type and dispatches typed responses to them
 * by reflection. Register stores each delegate as its target plus MethodInfo and skips one already
 * present. Unregister removes the matching entry, and Raise invokes every listener stored for
 * TResponse with the whole Response. Lookup uses typeof(TResponse) as a dictionary key, so a
 * listener for a base type does not receive derived payloads.
 */
using MideRel.Extensions;
using MideRel.ServerComms.Interfaces;
using MideRel.Utils;

using System;
using System.Collections.Generic;
using System.Reflection;

namespace MideRel.ServerComms.GameServerComms
{
	public class ServerMessaging : IServerMessaging
	{
		// *** PRIVATE CONTAINERS *** //
		private readonly IDictionary<Type, IList<CallerInfo>> _listenersDictionary = new Dictionary<Type, IList<CallerInfo>>();
		
		// *** PUBLIC METHODS *** //
		public int ListenersCountByType(Type type)
		{
			IList<CallerInfo> listenersList = GetListenersListByType(type);
			// Gives 0 both for a type never registered, which yields a null list, and for a list
			// emptied by Unregister.
			return (!listenersList.IsNullOrEmpty()) ? listenersList.Count : 0;
		}

		public void Register<TResponse>(Action<Response<TResponse>> listenerMethod)
		{
			ArgumentValidator.AssertNotNull(listenerMethod, "listenerMethod");

			IList<CallerInfo> listenersList = GetOrAddListenersList(typeof(TResponse));
			// Storing target and method separately lets a later, separately created delegate to
			// the same method be matched.
			CallerInfo listenerCallerInfo = new CallerInfo(listenerMethod.Target, listenerMethod.Method);

			CallerInfo existingListenerCallerInfo = FindCallerInfo(listenersList, listenerCallerInfo);

			if (existingListenerCallerInfo == null)
			{
				listenersList.Add(listenerCallerInfo);
			}
		}

		private IList<CallerInfo> GetOrAddListenersList(Type responseType)
		{
			IList<CallerInfo> listenersList;

			if (_listenersDictionary.ContainsKey(responseType))
			{
				listenersList = _listenersDictionary[responseType];
			}
			else
			{
				listenersList = new List<CallerInfo>();
				// Lists are created on first registration and stay in the dictionary even after
				// becoming empty.
				_listenersDictionary.Add(responseType, listenersList);
			}

			return listenersList;
		}

		public void Unregister<TResponse>(Action<Response<TResponse>> listenerMethod)
		{
			Type responseType = typeof(TResponse);
			IList<CallerInfo> listenersList = GetListenersListByType(responseType);

			if (listenersList.IsNullOrEmpty())
			{
				return;
			}

			CallerInfo listenerCallerInfo = new CallerInfo(listenerMethod.Target, listenerMethod.Method);
			CallerInfo existingListenerCallerInfo = FindCallerInfo(listenersList, listenerCallerInfo);

			if (existingListenerCallerInfo != null)
			{
				listenersList.Remove(existingListenerCallerInfo);
			}
		}

		private CallerInfo FindCallerInfo(IList<CallerInfo> listenersList, CallerInfo listenerCallerInfo)
		{
			CallerInfo foundCallerInfo = null;

			foreach (CallerInfo listenerElementCallerInfo in listenersList)
			{
				if (listenerElementCallerInfo.IsEqualTo(listenerCallerInfo))
				{
					foundCallerInfo = listenerElementCallerInfo;

					break;
				}
			}

			return foundCallerInfo;
		}

		public void Raise<TResponse>(Response<TResponse> response)
		{
			Type responseType = typeof(TResponse);

			IList<CallerInfo> listenersList = GetListenersListByType(responseType);

			if (!listenersList.IsNullOrEmpty())
			{
				// Iterating a copy lets a listener register or unregister during dispatch without
				// breaking the enumeration.
				foreach (CallerInfo listenerCallerInfo in new List<CallerInfo>(listenersList))
				{
					// MethodInfo.Invoke wraps a listener's exception in TargetInvocationException,
					// and the exception stops the remaining listeners in this loop.
					listenerCallerInfo.MethodInfo.Invoke(listenerCallerInfo.Target, new object[] { response });
				}
			}
		}

		private IList<CallerInfo> GetListenersListByType(Type responseType)
		{
			// Returns null for a type with no entry, which is why callers test with IsNullOrEmpty.
			IList<CallerInfo> listenersList = null;

			if (_listenersDictionary.ContainsKey(responseType))
			{
				listenersList = _listenersDictionary[responseType];
			}

			return listenersList;
		}

		// *** PRIVATE CLASSES *** //
		private class CallerInfo
		{
			public CallerInfo(object target, MethodInfo methodInfo)
			{
				Target = target;
				MethodInfo = methodInfo;
			}

			public object Target { get; private set; }
			public MethodInfo MethodInfo { get; private set; }

			public bool IsEqualTo(CallerInfo callerInfo)
			{
				// Returns false when this entry's target or method is null.
				if (Target == null || MethodInfo == null)
				{
					return false;
				}

				// Uses the target's Equals, which is reference identity unless the target's type
				// overrides it.
				bool targetsAreEqual = Target.Equals(callerInfo.Target);
				bool methodInfosAreEqual = MethodInfo.Equals(callerInfo.MethodInfo);

				return targetsAreEqual && methodInfosAreEqual;
			}
		}
	}
}
