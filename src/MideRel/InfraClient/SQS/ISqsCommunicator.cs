using MideRel.ServerComms.MetaData;

namespace MideRel.InfraClient.SQS
{
    // Sends messages to an SQS queue.
    public interface ISqsCommunicator
    {
        void SendMessage<TContent>(string endPoint, TContent messageContent, string messageType, RequestParameters requestParameters = null) where TContent : class;
    }
}
