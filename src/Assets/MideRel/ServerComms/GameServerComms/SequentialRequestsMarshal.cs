/*
 * Runs queued server requests one at a time, driven by a per-frame update hook. SendRequest queues
 * a request together with its callback. Each frame, OnUpdateFrame starts the next queued request
 * if none is in flight. Once that request reports done, FinalizeRequest runs its callback,
 * detaches it and clears the in-flight slot. While a request is in flight, its send, response,
 * retry and error events are relayed through this marshal's own events.
 */
using MideRel.Logs;
using MideRel.ServerComms.EventArguments;
using MideRel.ServerComms.Interfaces;
using MideRel.Utils;
using MideRel.Extensions;
using static MideRel.Utils.JBMonoHelper;

using System;
using System.Collections.Generic;

namespace MideRel.ServerComms.GameServerComms
{
	public class SequentialRequestsMarshal : IRequestsMarshal, IJellyLoggable, IServerRequestCallbacks
	{
		// *** PRIVATE CONSTANTS *** //
		private const string CALLBACK_ERROR_FORMAT = "Failed while calling callback: {0}";

		// *** PRIVATE VARIABLES *** //
		private IServerRequest _pendingRequest;

		/// <summary>
		/// First-in, first-out, so requests start in the order SendRequest received them.
		/// </summary>
		private readonly Queue<IServerRequest> _gameServerRequests = new Queue<IServerRequest>();
		/// <summary>
		/// Holds an entry from enqueue until FinalizeRequest, so it also serves as the guard
		/// against queuing the same request object twice.
		/// </summary>
		private readonly IDictionary<IServerRequest, Action<IServerRequest>> _callbacksByRequest = new Dictionary<IServerRequest, Action<IServerRequest>>();

		// *** PUBLIC EVENTS *** //
		public event Action<ServerRequestEventArgs> OnSendRequest;
		public event Action<ServerResponse> OnReceivedResponse;
		public event Action<ServerResponse> OnRetry;
		public event Action<ServerResponse> OnError;

		// *** PUBLIC PROPERTIES *** //
		public IJellyLogger InternalLogger { get; set; }

		// *** CONSTRUCTORS *** //
		public SequentialRequestsMarshal()
		{
			// Subscribing here is what drives the queue; without frame updates, queued requests
			// never start.
			HelperGameObject.OnUpdateFrame += OnUpdateFrame;
		}

		// *** PUBLIC METHODS *** //
		public void SendRequest(IServerRequest gameServerRequest, Action<IServerRequest> callback)
		{
			ArgumentValidator.AssertNotNull(gameServerRequest, "gameServerRequest");
			ArgumentValidator.AssertNotNull(callback, "callback");

			// A request already tracked, whether queued or in flight, is ignored, and the second
			// callback is dropped.
			if (!_callbacksByRequest.ContainsKey(gameServerRequest))
			{
				LoggerUtils.SafeLog(InternalLogger, "Enqueuing new request");

				_gameServerRequests.Enqueue(gameServerRequest);
				_callbacksByRequest.Add(gameServerRequest, callback);
			}
		}

		// *** PROTECTED METHODS *** //
		protected void OnUpdateFrame()
		{
			if (IsThereNoPendingRequests())
			{
				return;
			}

			// The early return above guarantees the queue is non-empty here, so Dequeue cannot
			// fail on an empty queue.
			if (_pendingRequest == null)
			{
				_pendingRequest = StartNextRequest();
			}

			// This is checked in the same frame as the start, so a request that is done at once
			// finishes without waiting a frame.
			if (_pendingRequest.IsDone())
			{
				FinalizeRequest();
			}
		}

		// *** PRIVATE METHODS *** //
		private IServerRequest StartNextRequest()
		{
			IServerRequest gameServerRequest = _gameServerRequests.Dequeue();

			// Handlers are attached before StartRequest so that events raised during the start are
			// still relayed.
			gameServerRequest.OnSendRequest += PendingRequestOnSendRequest;
			gameServerRequest.OnReceivedResponse += PendingRequestOnReceivedResponse;
			gameServerRequest.OnRetry += PendingRequestOnRetry;
			gameServerRequest.OnError += PendingRequestOnOnError;

			gameServerRequest.StartRequest();

			return gameServerRequest;
		}

		private void PendingRequestOnSendRequest(ServerRequestEventArgs eventArgs)
		{
			OnSendRequest.SafeInvoke(eventArgs);
		}

		private void PendingRequestOnReceivedResponse(ServerResponse serverResponse)
		{
			OnReceivedResponse.SafeInvoke(serverResponse);
		}

		private void PendingRequestOnRetry(ServerResponse serverResponse)
		{
			OnRetry.SafeInvoke(serverResponse);
		}

		private void PendingRequestOnOnError(ServerResponse serverResponse)
		{
			OnError.SafeInvoke(serverResponse);
		}

		private void FinalizeRequest()
		{
			if (_callbacksByRequest.ContainsKey(_pendingRequest))
			{
				Action<IServerRequest> callback = _callbacksByRequest[_pendingRequest];

				// Callback exceptions are logged, not rethrown, so the cleanup below still runs
				// and the queue keeps moving.
				try
				{
					callback(_pendingRequest);
				}
				catch (Exception exception)
				{
					LoggerUtils.SafeLog(InternalLogger, CALLBACK_ERROR_FORMAT, LogLevelType.Error, exception);
				}

				_callbacksByRequest.Remove(_pendingRequest);
			}

			// Detaching stops later events from this request object from reaching the marshal's
			// events. Clearing the slot lets the next frame start the next request.
			_pendingRequest.OnSendRequest -= PendingRequestOnSendRequest;
			_pendingRequest.OnReceivedResponse -= PendingRequestOnReceivedResponse;
			_pendingRequest.OnRetry -= PendingRequestOnRetry;
			_pendingRequest.OnError -= PendingRequestOnOnError;

			_pendingRequest = null;
		}

		private bool IsThereNoPendingRequests()
		{
			return _gameServerRequests.Count <= 0 && _pendingRequest == null;
		}
	}
}
