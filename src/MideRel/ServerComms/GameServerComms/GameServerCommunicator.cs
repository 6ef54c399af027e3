/*
 * Sends JSON requests to a game server and delivers typed responses. SendRequest builds the URL,
 * serializes the request to UTF-8 JSON and hands a server request to the requests marshal. When
 * the marshal calls back, the body is deserialized to TResponse and passed to the caller's
 * callback, then raised through ServerMessaging to listeners added with Register. The marshal's
 * send, response, retry and error events are re-raised as this class's own events.
 */
namespace MideRel.ServerComms.GameServerComms
{
	using MideRel.Logs;
	using MideRel.ServerComms.Interfaces;
	using MideRel.ServerComms.EventArguments;
	using System;
	using MideRel.ServerComms.MetaData;
	using System.Collections.Generic;
	using MideRel.Extensions;
	using System.Text;
	using MideRel.Utils;

	public class GameServerCommunicator : IServerCommunicator, IJellyLoggable, IServerMessaging, IServerRequestCallbacks
	{
		protected IJellyLogger CurrentLogger;
		protected IServerMessaging ServerMessaging;
		protected IRequestsMarshal RequestsMarshal;
		protected string ServerBaseAddress;
		/// <summary>
		/// The Settings setter ignores null and the same instance, so the constructor's optional
		/// null argument keeps these defaults.
		/// </summary>
		protected CommunicatorSettings InternalSettings = CommunicatorSettings.Default;

		/// <summary>
		/// This one dictionary, holding the JSON Content-Type header, is passed to every request
		/// that CreateServerRequest builds.
		/// </summary>
		private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

		private const string DESERIALIZE_ERROR_MESSAGE = "{0}\nCouldn't deserialize response to target type";

		public GameServerCommunicator (string serverBaseAddress, CommunicatorSettings settings = null)
		{
			DefaultRequestParameters = RequestParameters.DefaultParameters;
			Settings = settings;
			// The logger is set before the marshal exists, so ApplyLogger finds no marshal and
			// does nothing, and CreateRequestMarshal can then pass this logger to the new marshal.
			InternalLogger = new UnityLogger();
			ServerBaseAddress = serverBaseAddress;

			ServerMessaging = new ServerMessaging();

			SetupRequestMarshal();

			_headers.Add("Content-Type", "application/json");
		}


		public event Action<ServerRequestEventArgs> OnSendRequest;
		public event Action<ServerResponse> OnReceivedResponse;
		public event Action<ServerResponse> OnRetry;
		public event Action<ServerResponse> OnError;
		public RequestParameters DefaultRequestParameters { get; set; }

		public IJellyLogger InternalLogger
		{
			get { return CurrentLogger; }
			set
			{
				CurrentLogger = value;
				ApplyLogger(CurrentLogger);
			}
		}

		public CommunicatorSettings Settings
		{
			get
			{
				return InternalSettings;
			}
			set
			{
				if (value == null || value == InternalSettings)
				{
					return;
				}
				InternalSettings = value;
			}
		}

		/// <summary>
		/// Creates the marshal and subscribes to its four events; without these subscriptions the
		/// communicator's own events would never fire.
		/// </summary>
		private void SetupRequestMarshal()
		{
			RequestsMarshal = CreateRequestMarshal();
			RequestsMarshal.OnSendRequest += RequestMarshalOnSendRequest;
			RequestsMarshal.OnReceivedResponse += RequestMarshalOnReceivedResponse;
			RequestsMarshal.OnRetry += RequestMarshalOnRetry;
			RequestsMarshal.OnError += RequestMarshalOnOnError;
		}

		protected virtual IRequestsMarshal CreateRequestMarshal()
		{
			return new SequentialRequestsMarshal { InternalLogger = InternalLogger };
		}

		private void RequestMarshalOnSendRequest(ServerRequestEventArgs eventArgs)
		{
			OnSendRequest.SafeInvoke(eventArgs);
		}
		private void RequestMarshalOnReceivedResponse(ServerResponse serverResponse)
		{
			OnReceivedResponse.SafeInvoke(serverResponse);
		}

		private void RequestMarshalOnRetry(ServerResponse serverResponse)
		{
			OnRetry.SafeInvoke(serverResponse);
		}

		private void RequestMarshalOnOnError(ServerResponse serverResponse)
		{
			OnError.SafeInvoke(serverResponse);
		}

		public void SendRequest<TRequest, TResponse>(string endPoint,
															TRequest request,
															Action<Response<TResponse>> callback = null,
															RequestParameters requestParameters = null,
															params string[] urlParameters)
			where TRequest : class
			where TResponse : class
		{

			var url = BuildUrl(endPoint, urlParameters);
			var serializedRequest = SerializeRequest(request);

			// Falls back from the argument to DefaultRequestParameters, which can be set to null,
			// and then to the static defaults.
			requestParameters = requestParameters ?? DefaultRequestParameters ?? RequestParameters.DefaultParameters;

			var serverRequest = CreateServerRequest(url, _headers, serializedRequest, requestParameters);
			// The lambda captures callback and TResponse, so typed handling runs when the marshal
			// reports the request finished.
			RequestsMarshal.SendRequest(serverRequest, gameServerRequest =>
						{
							HandleRequestCallback(callback, gameServerRequest);
						});
		}

		protected virtual IServerRequest CreateServerRequest(string url, Dictionary<string, string> headers, byte[] serializedRequest, RequestParameters parameters)
		{
			return new GameServerRequest(url, headers, serializedRequest, parameters) { InternalLogger = InternalLogger };
		}

		private void HandleRequestCallback<TResponse>(Action<Response<TResponse>> callback,
															IServerRequest gameServerRequest) where TResponse : class
		{
			var serverResponse = GetServerResponse(gameServerRequest);
			var responseData = DeserializeResponse<TResponse>(serverResponse.ResponseData);

			// An Ok status whose body deserializes to null is rewritten as Fail, with the original
			// error message prefixed and the id, body and retry count kept; Fail and Timeout
			// responses pass through unchanged even with null data.
			if (IsInvalidResponse(serverResponse, responseData))
			{
				var errorMessage = string.Format(DESERIALIZE_ERROR_MESSAGE, serverResponse.ErrorMessage);
				serverResponse = new ServerResponse(serverResponse.RequestId,
													ResponseStatusType.Fail,
													serverResponse.ResponseData,
													errorMessage,
													serverResponse.RetryCount);
			}

			var response = new Response<TResponse>(serverResponse, responseData);

			LoggerUtils.SafeLog(InternalLogger,
								"Response received:\n" + response,
								LogLevelType.Log);

			// The caller's callback runs before listeners are raised, and both get the same
			// Response instance.
			callback.SafeInvoke(response);
			Raise(response);
		}

		protected virtual ServerResponse GetServerResponse(IServerRequest gameServerRequest)
		{
			return gameServerRequest.GetResponse();
		}

		private static bool IsInvalidResponse<TResponse>(ServerResponse serverResponse, TResponse responseData) where TResponse : class
		{
			return serverResponse.ResponseStatus == ResponseStatusType.Ok && responseData == null;
		}

		/// <summary>
		/// Base address and endpoint are joined with no separator. Example: base A ending in "/",
		/// endpoint "users" and parameters "7", "x" give A + "users/7/x"; with no parameters, A +
		/// "users/".
		/// </summary>
		private string BuildUrl(string endPoint, params string[] parameters)
		{
			var urlStringBuilder = new StringBuilder(string.Format("{0}{1}", ServerBaseAddress, endPoint));

			if (!parameters.IsNullOrEmpty())
			{
				foreach (var parameter in parameters)
				{
					urlStringBuilder.Append(string.Format("/{0}", parameter));
				}
			}
			else
			{
				urlStringBuilder.Append("/");
			}
			// Appends the current local time as an OLE Automation date (day count with fractional
			// time), so repeated calls get different query strings and cached responses don't
			// match.
			if (Settings.PreventCachedReponses)
			{
				urlStringBuilder.Append(string.Format("?{0}", DateTime.Now.ToOADate()));
			}

			// Uri throws UriFormatException if the string is not an absolute URI; AbsoluteUri
			// gives the escaped form.
			var uri = new Uri(urlStringBuilder.ToString());
			return uri.AbsoluteUri;
		}

		protected virtual TResponse DeserializeResponse<TResponse>(string responseData) where TResponse : class
		{
			return JsonUtil.Deserialize<TResponse>(responseData);
		}

		protected virtual byte[] SerializeRequest(object request)
		{
			return Encoding.UTF8.GetBytes(GetRequestString(request));
		}

		protected virtual string GetRequestString(object request)
		{
			var serializedRequest = JsonUtil.Serialize(request);
			LoggerUtils.SafeLog(InternalLogger,
								"Serialized request:\n" + serializedRequest,
								LogLevelType.Log);

			return serializedRequest;
		}

		public void Register<TResponse>(Action<Response<TResponse>> listenerMethod)
		{
			ServerMessaging.Register<TResponse>(listenerMethod);
		}

		public void Unregister<TResponse>(Action<Response<TResponse>> listenerMethod)
		{
			ServerMessaging.Unregister<TResponse>(listenerMethod);
		}

		public void Raise<TResponse>(Response<TResponse> response)
		{
			ServerMessaging.Raise(response);
		}

		/// <summary>
		/// Only the marshal is updated; requests already created keep the logger they were given.
		/// </summary>
		protected virtual void ApplyLogger(IJellyLogger currentLogger)
		{
			var loggable = RequestsMarshal as IJellyLoggable;
			if (loggable != null)
			{
				loggable.InternalLogger = currentLogger;
			}
		}
	}
}
