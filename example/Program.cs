/*
 * Runs the plug-in once against a terminal. It stores the key identifier and passphrase from the
 * first two arguments and connects. It then takes one payment for the amount and currency in the
 * third and fourth arguments, and sends capture, refund and cancel for that payment's transaction
 * id. Last, it tries a token authorisation. Any exception from these steps is printed and ends the
 * run.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Adyen.Model.Modification;
using Adyen.Model.Nexo;
using Adyen.Model.Nexo.Message;
using MelveDex.Domain;
using MelveDex.Plugin.AdyenCom.Local;

/// <summary>
/// Does the host's part: loads the plug-in, sets key and passphrase, connects and runs each job once.
/// </summary>
public static class Program
{
    public static async Task Main(string[] args)
    {
        var eaManagement = new EAManagement("1");
        var settings = eaManagement.SettingsService;
        var dal = eaManagement.Dal;
        try
        {
            settings.SetValue(SettingType.SETTING_PAYMENT_EAF_KEY, args[0]);
            settings.SetValue(SettingType.SETTING_PAYMENT_EAF_PWD, args[1]);
            dal.InitializeConnection(settings);
            // It returns a bool directly despite its name, so it is not awaited.
            Console.WriteLine("ValidateSettings: " + dal.ValidateSettingsAsync(settings));
            Console.WriteLine("IsTokenEFT: " + eaManagement.GetEFT().IsTokenEFT);

            // The amount is parsed with the invariant culture, so "12.50" reads as 12.5 on any
            // machine, while "12,50" reads as 1250 because the comma is taken as a group
            // separator.
            var request = new SaleToPOIRequest
            {
                MessageHeader = new MessageHeader { ServiceID = "1", SaleID = "example", POIID = "terminal" },
                PaymentRequest = new PaymentRequest
                {
                    SaleTransactionID = "1", Currency = args[3], RequestedAmount = decimal.Parse(args[2], CultureInfo.InvariantCulture)
                }
            };
            var payment = (await dal.ProcessTransactionAsync(request)).PaymentResponse;
            Console.WriteLine("Payment: " + payment.Result + " " + payment.AuthorizedAmount + " " + payment.Currency);
            // This sends the same request again, so the terminal handles a second payment with the
            // same SaleTransactionID, and only its JSON is printed.
            Console.WriteLine("Raw payment: " + await dal.ProcessTransactionRawAsync(request));

            // This is null when the payment was not approved, and then the three modifications
            // below carry no reference.
            var reference = payment.POITransactionID;
            var capture = await dal.ProcessModificationRequestAsync(new CaptureRequest { OriginalReference = reference });
            var refund = await dal.ProcessModificationRequestAsync(new RefundRequest { OriginalReference = reference });
            var cancel = await dal.ProcessModificationRequestAsync(new CancelRequest { OriginalReference = reference });
            Console.WriteLine("Capture, refund, cancel: " + capture.Response + " " + refund.Response + " " + cancel.Response);

            // The plug-in's tests expect token authorisations to throw an EFTException, so this
            // call is expected to end in the catch below.
            await dal.ProcessAuthorisationAsync(new Adyen.Model.PaymentRequest());
        }
        catch (Exception e)
        {
            // Only the message is printed, so the exception type and stack trace are lost.
            Console.WriteLine("Error: " + e.Message);
        }
    }
}
