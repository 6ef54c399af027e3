/*
 * Sends objects to an Amazon SQS queue through its query-style SendMessage action, reusing the
 * game-server communicator pipeline. SendMessage wraps the content and type in a
 * SendMessageRequest and passes it to the inherited SendRequest, which relies on the overrides
 * here. SerializeRequest turns the request into a form-encoded body, CreateServerRequest supplies
 * the SQS request type that posts it, and DeserializeResponse reads the XML reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using MideRel.Logs;
using MideRel.ServerComms.GameServerComms;
using MideRel.ServerComms.Interfaces;
using MideRel.ServerComms.MetaData;
using MideRel.Utils;

namespace MideRel.InfraClient.SQS
{
    public class SqsCommunicator : GameServerCommunicator, ISqsCommunicator
    {
        #region Class Fields

        /// <summary>
        /// Shared by all instances; cached responses are not prevented for queue posts.
        /// </summary>
        private static readonly CommunicatorSettings SqsSettings = new CommunicatorSettings
                                                                       {
                                                                           PreventCachedReponses = false,
                                                                       };

        /// <summary>
        /// Placeholders: {0} is the URL-escaped JSON body, and {1} is the message type, sent as a
        /// string message attribute named MessageType.
        /// </summary>
        private const string SQS_DATA_FORMAT = @"Action=SendMessage&Version=2012-11-05&MessageBody={0}&MessageAttribute.1.Value.StringValue={1}&MessageAttribute.1.Value.DataType=String&MessageAttribute.1.Name=MessageType";
        private const string IVALID_REQUEST_ERROR_FORMAT = "{0} does not support non SQSMessageRequests";

        private const string SEND_MESSAGE_RESPONSE_ROOT = "SendMessageResponse";
        private const string SEND_MESSAGE_RESPONSE_NAMESPACE = "http://queue.amazonaws.com/doc/2012-11-05/";

        #endregion

        #region ConstructorsJ

        public SqsCommunicator(string serverBaseAddress) : base(serverBaseAddress, SqsSettings)
        {
        }

        /// <summary>
        /// Exposes the inherited logger so that owners can switch it off.
        /// </summary>
        public IJellyLogger SqsLogger { get { return InternalLogger; } }

        public void SendMessage<TContent>(string endPoint, TContent messageContent, string messageType, RequestParameters requestParameters = null) where TContent : class
        {
            ArgumentValidator.AssertNotNull(messageContent, "messageContent");
            ArgumentValidator.AssertNotNullOrEmpty(messageType, "messageType");

            SendMessageRequest requset = new SendMessageRequest
            {
                MessageType = messageType,
                MessageBody = messageContent,
            };

            // The response type is fixed to SendMessageResponse, so DeserializeResponse applies
            // the SQS root element.
            SendRequest<SendMessageRequest, SendMessageResponse>(endPoint, requset, requestParameters: requestParameters);
        }

        #endregion

        #region --GameServerCommunicator impl--

        protected override IServerRequest CreateServerRequest(string url, Dictionary<string, string> headers, byte[] serializedRequest, RequestParameters parameters)
        {
            return new SqsServerRequest(url, headers, serializedRequest, parameters);
        }

        protected override byte[] SerializeRequest(object request)
        {
            SendMessageRequest requestMessage = request as SendMessageRequest;

            if (requestMessage == null)
            {
                // Any other request type is rejected, because the body format only covers
                // SendMessageRequest.
                throw new InvalidOperationException(string.Format(IVALID_REQUEST_ERROR_FORMAT, GetType().Name));
            }

            // The body is serialized to JSON and then URL-escaped so that characters such as & and
            // = cannot break the form fields; the type is inserted without escaping.
            string jsonMessage = JsonUtil.Serialize(requestMessage.MessageBody);

            string stringData = String.Format(SQS_DATA_FORMAT, UnityEngine.WWW.EscapeURL(jsonMessage), requestMessage.MessageType);

            return Encoding.UTF8.GetBytes(stringData);
        }

        protected override TResponse DeserializeResponse<TResponse>(string responseData)
        {
            Type responseType = typeof(TResponse);

            XmlRootAttribute xmlRoot = new XmlRootAttribute();

            // SQS wraps its reply in a namespaced SendMessageResponse root, so the serializer must
            // be given that element name and namespace to match it.
            if (responseType.IsDerivingFrom(typeof(SendMessageResponse)))
            {
                xmlRoot.ElementName = SEND_MESSAGE_RESPONSE_ROOT;
                xmlRoot.Namespace = SEND_MESSAGE_RESPONSE_NAMESPACE;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(TResponse), xmlRoot);

            TResponse responseResult = default(TResponse);

            try
            {
                // Malformed or mismatched XML yields the default value (null for reference types)
                // instead of an exception.
                responseResult = serializer.Deserialize(new StringReader(responseData)) as TResponse;
            }
            catch
            {
                return default(TResponse);
            }


            return responseResult;
        }
        #endregion
    }
}
