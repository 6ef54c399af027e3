/*
 * Immutable result of billing initialization: a success flag plus an error message that defaults
 * to the empty string. ToString builds a multi-line log text that starts with a blank line.
 */
using System.Text;

namespace MideRel.Billing.BillingEventArgs
{
    /// <summary>
    /// An object used as the event args of the class BillingManager's event InitializationCompleteEvent.
    /// </summary>
    public class InitializationCompleteEventArgs
    {
        #region Constructor

        /// <summary>
        /// The message is optional and is left empty on success.
        /// </summary>
        public InitializationCompleteEventArgs(bool isInitializedSuccessfully, string initializationErrorMessage = "")
        {
            IsInitializedSuccessfully = isInitializedSuccessfully;
            InitializationErrorMessage = initializationErrorMessage;
        }

        #endregion Constructor

        #region Properties

        public bool IsInitializedSuccessfully { get; private set; }

        public string InitializationErrorMessage { get; private set; }

        #endregion Properties

        #region Custom Methods

        public override string ToString()
        {
            StringBuilder logBuilder = new StringBuilder();
            logBuilder.AppendLine("\n[InitializationCompleteEventArgs]");
            // The label text differs from the property name, but the value written is
            // IsInitializedSuccessfully.
            logBuilder.AppendLine("IsUpdatedSuccessfully: " + IsInitializedSuccessfully);
            logBuilder.AppendLine("initializationErrorMessage: " + InitializationErrorMessage);

            return logBuilder.ToString();
        }

        #endregion Custom Methods
    }
}
