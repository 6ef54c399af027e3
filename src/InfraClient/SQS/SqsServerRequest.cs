/*
 * A game-server request for SQS whose only change is the transport: the base request logic runs
 * unchanged, but its bus is an SqsRequestResponseBus built from the same URL, body and headers.
 */
using System.Collections.Generic;
using MideRel.ServerComms.GameServerComms;
using MideRel.ServerComms.Interfaces;
using MideRel.ServerComms.MetaData;

namespace MideRel.InfraClient.SQS
{
    public class SqsServerRequest : GameServerRequest
    {
        #region Constructors
        public SqsServerRequest(string url, Dictionary<string, string> headers, byte[] serializedRequest, RequestParameters parameters)
            : base(url, headers, serializedRequest, parameters)
        {
            
        }
        #endregion

        #region --GameServerRequest impl--

        protected override IRequestResponseBus CreateRequestBus(string url, byte[] serializedRequest, Dictionary<string, string> headers)
        {
            return new SqsRequestResponseBus(url, serializedRequest, headers);
        }

        #endregion
    }
}
