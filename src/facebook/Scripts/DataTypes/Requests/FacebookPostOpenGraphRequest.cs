using System.Collections;
using System.Collections.Generic;

namespace MideRel.Facebook.DataTypes.Requests
{
    public class FacebookPostOpenGraphRequest
    {
        /// <summary>
        /// For example, namespace "myapp" and action "cook" give "me/myapp:cook".
        /// </summary>
        private const string QUERY_BASE_FORMAT_TEMPLATE = "me/{0}:{1}";

        public FacebookPostOpenGraphRequest(
            string graphNamespace,
            string action,
            IDictionary<string, string> parameters)
        {
            Namespace = graphNamespace;
            Action    = action;
            // The dictionary is held by reference, not copied.
            Parameters = parameters;
        }

        public string QueryBase
        {
            get
            {
                // Rebuilt on every read, so it follows the current Namespace and Action. A null
                // part formats as empty, giving "me/:cook".
                return string.Format(QUERY_BASE_FORMAT_TEMPLATE, Namespace, Action);
            }

        }

        /// <summary>
        /// Gets the namespace.
        /// </summary>
        /// <value>The namespace.</value>
        public string Namespace { get; private set; }

        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <value>The action.</value>
        public string Action { get; private set; }

        /// <summary>
        /// Gets the parameters for the action.
        /// </summary>
        /// <value>The parameters.</value>
        public IDictionary<string, string> Parameters { get; private set; }
    }
}
