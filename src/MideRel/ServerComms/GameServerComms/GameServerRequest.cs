/*
 * Runs one HTTP request with a per-attempt timeout and bounded retries, driven by outside polling.
 * StartRequest sets the deadline, creates the transport bus and raises OnSendRequest; each IsDone
 * call then either inspects the finished bus or checks the deadline. An error or timeout replaces
 * the stored response and raises its event. While retries remain, the bus is disposed and the
 * request starts again. GetResponse returns the latest stored response.
 */
namespace MideRel.ServerComms.GameServerComms
{
	using System;
	using MideRel.Logs;
	using MideRel.ServerComms.Interfaces;
	using MideRel.ServerComms.EventArguments;
	using System.Collections.Generic;
	using MideRel.Extensions;
	using MideRel.ServerComms.MetaData;
	using UnityEngine;


	public class GameServerRequest : IServerRequest, IJellyLoggable, IServerRequestCallbacks
	{
		public IJellyLogger InternalLogger { get; set; }
		public event Action<ServerRequestEventArgs> OnSendRequest;
		public event Action<ServerResponse> OnReceivedResponse;
		public event Action<ServerResponse> OnRetry;
		public event Action<ServerResponse> OnError;
		public event Action<ServerResponse> OnTimeoutEvent;
		public int RequestId { get; private set; }

		private readonly string _url;
		private readonly Dictionary<string, string> _headers;
		private readonly byte[] _serializedRequest;
		private readonly RequestParameters _parameters;

		private IRequestResponseBus _requestResponseBus;
		private ServerResponse _serverResponse;

		private int _currentTry;
		private float _timeoutTimeSecs;

		private const string SENDING_REQUEST_MESSAGE_FORMAT = "Sending remote request to: {0}, try number {1}";
		private const string TIMEOUT_ERROR_MESSAGE_FORMAT = "Request timed out after {0} seconds.";

		public GameServerRequest(string url, Dictionary<string, string> headers,
								byte[] serializedRequest, RequestParameters parameters)
		{
			_url = url;
			_headers = headers;
			_serializedRequest = serializedRequest;
			_parameters = parameters ?? RequestParameters.DefaultParameters;

			// Unity's integer Range excludes the maximum, so ids run from int.MinValue to
			// int.MaxValue - 1; being random, they are not guaranteed unique.
			RequestId = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			// Until an attempt finishes, GetResponse reports Pending with an empty body and error.
			_serverResponse = new ServerResponse(RequestId, ResponseStatusType.Pending, string.Empty, string.Empty, 0);
		}

		public void StartRequest()
		{

			// Unscaled time ignores Time.timeScale, so pausing the game doesn't stall the timeout;
			// each attempt gets a fresh deadline.
			_timeoutTimeSecs = Time.unscaledTime + _parameters.TimeoutSecs;
			
			LoggerUtils.SafeLog(InternalLogger,
								string.Format(SENDING_REQUEST_MESSAGE_FORMAT, _url, _currentTry),
								LogLevelType.Log);

			_requestResponseBus = CreateRequestBus(_url, _serializedRequest, _headers);

			OnSendRequest.SafeInvoke(new ServerRequestEventArgs(RequestId, _url, _serializedRequest, _headers));
		}

		protected virtual IRequestResponseBus CreateRequestBus(string url, byte[] serializedRequest, Dictionary<string, string> headers)
		{
			return new RequestResponseBusWww(_url, _serializedRequest, _headers);
		}

		/// <summary>
		/// Must be polled only after StartRequest, which creates the bus. Returns true once a
		/// success arrives or a failure has no retries left, and false while waiting or after a
		/// retry has started.
		/// </summary>
		public bool IsDone()
		{
			return _requestResponseBus.IsDone ? CheckResponseState() : CheckTimeoutAndRetry();
		}

		private bool CheckResponseState()
		{
			var isEndOfRequest = true;
			if (_requestResponseBus.Error.IsNullOrEmpty())
			{
				OnResponseOk();
			}
			else
			{
				isEndOfRequest = OnResponseError();
			}
			return isEndOfRequest;
		}

		private void OnResponseOk()
		{
			UpdatePendingServerResponse(ResponseStatusType.Ok, _requestResponseBus.Text, string.Empty);
			OnReceivedResponse.SafeInvoke(_serverResponse);
		}

		private bool OnResponseError()
		{
			var error = _requestResponseBus.Error;
			UpdatePendingServerResponse(ResponseStatusType.Fail, string.Empty, error);

			OnError.SafeInvoke(_serverResponse);

			return TryRequestRetry();
		}

		private bool TryRequestRetry()
		{
			var isRequestDone = true;
			if (CanRetry())
			{
				Retry();
				isRequestDone = false;
			}

			return isRequestDone;
		}

		private bool CanRetry()
		{
			// _currentTry counts from 0, so MaxRetries of 3 allows attempts 0, 1 and 2, three in
			// all; MaxRetries of 1 or less allows only the first.
			return _currentTry < _parameters.MaxRetries - 1;
		}

		private void Retry()
		{
			++_currentTry;
			// This runs after the increment but before any new response is stored, so it returns
			// the failed attempt's response, which carries the previous try number.
			var serverResponse = GetResponse();
			OnRetry.SafeInvoke(serverResponse);
			LoggerUtils.SafeLog(InternalLogger,
								string.Format("Retrying {0}", serverResponse),
								LogLevelType.Log);

			// The old transfer is disposed before StartRequest replaces the bus and resets the
			// deadline.
			_requestResponseBus.Dispose();
			StartRequest();
		}

		private bool CheckTimeoutAndRetry()
		{
			var requestDone = false;
			if (IsTimedOut())
			{
				requestDone = OnTimeout();
			}

			return requestDone;
		}

		private bool IsTimedOut()
		{
			return Time.unscaledTime >= _timeoutTimeSecs;
		}

		private bool OnTimeout()
		{
			var timeoutError = string.Format(TIMEOUT_ERROR_MESSAGE_FORMAT, _parameters.TimeoutSecs);
			UpdatePendingServerResponse(ResponseStatusType.Timeout, string.Empty, timeoutError);
			OnTimeoutEvent.SafeInvoke(_serverResponse);

			return TryRequestRetry();
		}

		public ServerResponse GetResponse()
		{
			return _serverResponse;
		}

		private void UpdatePendingServerResponse(ResponseStatusType responseStatus, string responseData,  string errorMessage)
		{
			_serverResponse = new ServerResponse(RequestId, responseStatus, responseData, errorMessage, _currentTry);
		}
	}
}
