/*
 * The request pairs a type with any body; the response has no members to read.
 */
using System;
using MideRel.ServerComms.Interfaces;

namespace MideRel.InfraClient.SQS
{
    public class SendMessageRequest
    {
       public string MessageType { get; set; }

       public object MessageBody { get; set; } 
    }

    [Serializable]
    public class SendMessageResponse
    {
        
    }
}
