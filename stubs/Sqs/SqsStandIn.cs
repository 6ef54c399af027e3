// Plain stand-in for Amazon SQS (the queue service is not reachable here): it keeps the messages sent to it. A queue
// is a path under its address (Url + "<queue>"), as an SQS queue URL is; a client POSTs the form
// "Action=SendMessage&Version=...&MessageBody=<URL-escaped body>&MessageAttribute.1.Name=...&...Value.StringValue=...",
// and the stand-in keeps the body and the message attributes, then answers SQS's SendMessageResponse XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HttpStandIns;

namespace SqsService
{
    public class SqsMessage
    {
        public string Queue;
        public string Body;
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
    }

    public class SqsStandIn : HttpStandIn<SqsStandIn>
    {
        public IReadOnlyList<SqsMessage> MessagesIn(string queue) => Received.Where(r => r.Key == queue).Select(r => Parse(r.Key, r.Value)).Where(m => m != null).ToList();

        protected override (int status, string contentType, string body) Answer(string path, string body)
        {
            if (Parse(path, body) == null)
                return (400, "text/xml", "<ErrorResponse><Error><Code>InvalidAction</Code></Error></ErrorResponse>");
            return (200, "text/xml", "<SendMessageResponse xmlns=\"http://queue.amazonaws.com/doc/2012-11-05/\"><SendMessageResult><MessageId>"
                + Guid.NewGuid() + "</MessageId></SendMessageResult></SendMessageResponse>");
        }

        private static SqsMessage Parse(string queue, string body)
        {
            var form = body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            if (!form.TryGetValue("Action", out var action) || action != "SendMessage" || !form.TryGetValue("MessageBody", out var messageBody))
                return null;
            var message = new SqsMessage { Queue = queue, Body = messageBody };
            for (int i = 1; form.TryGetValue("MessageAttribute." + i + ".Name", out var name); i++)
                message.Attributes[name] = form.TryGetValue("MessageAttribute." + i + ".Value.StringValue", out var value) ? value : null;
            return message;
        }
    }
}
