/*
 * Wraps a UnityEngine.WWW transfer as the request bus. Constructing it starts a POST of the given
 * data to the URL, the properties read its progress and result, and Dispose releases it.
 */
using System.Collections.Generic;
using MideRel.ServerComms.Interfaces;

namespace MideRel.InfraClient.SQS
{
    public class SqsRequestResponseBus : IRequestResponseBus
    {
        #region Class Fields

        private readonly UnityEngine.WWW _www;
        #endregion

        #region Constructors
        public SqsRequestResponseBus(string url, byte[] postData, Dictionary<string, string> headers)
        {
            // Passing post data makes WWW send a POST rather than a GET.
            _www = new UnityEngine.WWW(url, postData);
        }
        #endregion

        #region Implementation of IRequestResoponseBus
        public string Text
        {
            get { return _www.text; }
        }

        public string Error
        {
            get { return _www.error; }
        }

        public bool IsDone
        {
            get { return _www.isDone; }
        }

        public void Dispose()
        {
            _www.Dispose();
        }
        #endregion
    }
}
