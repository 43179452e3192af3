using System;
using System.Threading.Tasks;
using Adyen;
using Adyen.Model.Modification;
using Adyen.Model.Nexo;
using Adyen.Model.Nexo.Message;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Switch.COM
{
    public abstract class DALSwitch : IDAL
    {
        protected ISettingsService settingsService;
        protected Client client;

        public abstract void InitializeConnection(ISettingsService settingsService);

        public abstract Task<SaleToPOIResponse> ProcessTransactionAsync(SaleToPOIRequest requestData);

        public abstract Task<string> ProcessTransactionRawAsync(SaleToPOIRequest requestData);

        public abstract Task<Adyen.Model.PaymentResult> ProcessAuthorisationAsync(Adyen.Model.PaymentRequest request);

        public abstract Task<ModificationResult> ProcessModificationRequestAsync(object requestData);

        public abstract bool ValidateSettingsAsync(ISettingsService settingsService);

        protected void Log(LoggingLevel level, string message)
        {
            Console.WriteLine(level + ": " + message);
        }

        /// <summary>
        /// Handler of the client's log callback: the terminal requests and responses are logged at Info.
        /// </summary>
        protected void OnLogReceived(string message)
        {
            Log(LoggingLevel.Info, message);
        }

        /// <summary>
        /// Logs the error and returns the exception to throw: plug-in exceptions unchanged, any other
        /// as an EFTException with its message.
        /// </summary>
        protected Exception ProcessException(Exception e)
        {
            Log(LoggingLevel.Error, e.Message);
            if (e is EFTException || e is EAException)
            {
                return e;
            }

            return new EFTException(EFTException.EFTErrorCode.ZENLENIA_COMPONENT_FAILURE, e.Message);
        }
    }
}
