/*
 * Contract behind the management object's Dal: connect from settings first, then run nexo payments
 * (parsed or as raw JSON), modifications and authorisations, all asynchronous.
 */
using System.Threading.Tasks;
using Adyen.Model.Modification;
using Adyen.Model.Nexo;
using Adyen.Model.Nexo.Message;
using MelveDex.Core;

namespace MelveDex.Plugin.AdyenCom.Switch.COM
{
    public interface IDAL
    {
        void InitializeConnection(ISettingsService settingsService);

        Task<SaleToPOIResponse> ProcessTransactionAsync(SaleToPOIRequest requestData);

        Task<string> ProcessTransactionRawAsync(SaleToPOIRequest requestData);

        Task<Adyen.Model.PaymentResult> ProcessAuthorisationAsync(Adyen.Model.PaymentRequest request);

        /// <summary>
        /// It takes an object so that one method serves capture, refund and cancel; the tests
        /// expect a payment request passed here to throw an EFTException.
        /// </summary>
        Task<ModificationResult> ProcessModificationRequestAsync(object requestData);

        bool ValidateSettingsAsync(ISettingsService settingsService);
    }
}
