/*
 * Connects to a payment terminal over the local network through the Adyen library's local Terminal
 * API, and reads every connection detail from the settings service. InitializeConnection must run
 * first: it stores the settings service, checks the required values and builds the shared client.
 * Each request method then reloads the client's config from the current settings, wraps the client
 * in a PosPaymentLocalApi and sends the request with encryption credentials built from the
 * settings. Failures go through the inherited ProcessException, and the exception it returns is
 * the one thrown.
 */
using System;
using Adyen.Model.Nexo;
using Adyen.Model.Nexo.Message;
using Adyen.Security;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Plugin.AdyenCom.Switch.COM;
using Adyen;
using Adyen.Model.Enum;
using Adyen.Model.Modification;
using Adyen.Service;
using Newtonsoft.Json;
using Environment = Adyen.Model.Enum.Environment;

namespace MelveDex.Plugin.AdyenCom.Local
{
    internal class DAL : DALSwitch
    {
        /// <summary>
        /// Built again on every read, so a changed key identifier or passphrase is used on the next
        /// request; the crypto version and key version are both fixed at 1.
        /// </summary>
        private EncryptionCredentialDetails encryptionCredentialDetails =>
            new EncryptionCredentialDetails
            {
                AdyenCryptoVersion = 1,
                KeyIdentifier = settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_KEY),
                Password = settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_PWD),
                KeyVersion = 1
            };


        /// <summary>
        /// Also built again on every read. The endpoint is the IP setting plus fixed port 8443 and
        /// path /nexo/, and the timeout setting is multiplied by 1000 into milliseconds, so 30
        /// becomes 30000.
        /// </summary>
        private Config config
        {
            get
            {
                return new Config
                {
                    Endpoint = "https://" + settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_IP) + ":8443/nexo/",
                    MerchantAccount = settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_ID),
                    HttpRequestTimeout = settingsService.GetValueInt(SettingType.SETTING_PAYMENT_EAF_TIME_OUT) * 1000
                };
            }
        }

        public override void InitializeConnection(ISettingsService ss)
        {
            // Must be assigned before anything else, because the config and credential properties
            // read through this field.
            settingsService = ss;

            try
            {
                string key = settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_KEY);
                string pass = settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_PWD);
                string ip = settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_IP);
                string env = settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_ENVIRONMENT);

                // Key, password, IP and environment are checked in that order, and the first empty
                // one stops setup with BAD_CONFIGURATION.
                if (string.IsNullOrEmpty(key))
                {
                    Log(LoggingLevel.Error,
                        "Identifier is missing, cannot establish connection");
                    throw new EAException(EAException.EAErrorCode.BAD_CONFIGURATION,
                        "Identifier is missing, cannot establish connection");
                }

                if (string.IsNullOrEmpty(pass))
                {
                    Log(LoggingLevel.Error,
                        "Password is missing, cannot establish connection");
                    throw new EAException(EAException.EAErrorCode.BAD_CONFIGURATION,
                        "Password is missing, cannot establish connection");
                }

                if (string.IsNullOrEmpty(ip))
                {
                    Log(LoggingLevel.Error,
                        "IP Address is missing, cannot establish connection");
                    throw new EAException(EAException.EAErrorCode.BAD_CONFIGURATION,
                        "IP Address is missing, cannot establish connection");
                }

                 if (string.IsNullOrEmpty(env))
                {
                    throw new EAException(EAException.EAErrorCode.BAD_CONFIGURATION,
                        "Environment is missing in settings");
                }

                 // Only the exact, case-sensitive value "LIVE" selects the live environment; any
                 // other non-empty value, such as "live" or "TEST", selects test.
                 if (env.Equals("LIVE"))
                {
                    client = new Client("", Environment.Live, "liveendpointurlprefix");
                }
                else
                {
                    client = new Client("", Environment.Test);
                }

                client.Config = config;

                // Sends the client's log messages to the inherited OnLogReceived handler.
                client.LogCallback += OnLogReceived;
            }
            catch (Exception e)
            {
                // The bare throw keeps the original stack trace after the failure is logged.
                Log(LoggingLevel.Error, "Unable to initialize connection: e: " + e);
                throw;
            }
        }

        public override async Task<SaleToPOIResponse> ProcessTransactionAsync(SaleToPOIRequest requestData)
        {
            // TerminalApiLocal blocks until the terminal answers, so it runs on the thread pool;
            // errors are converted inside the task and reach the caller at the await.
            return await Task.Run(() =>
            {
                try
                {
                    // Reloads settings changed since InitializeConnection; the client is shared,
                    // so every call writes the same Config object.
                    client.Config = config;
                    var posPayment = new PosPaymentLocalApi(client);

                    return posPayment.TerminalApiLocal(requestData, encryptionCredentialDetails);
                }
                catch (Exception e)
                {
                    throw ProcessException(e);
                }
            });
        }

        public override async Task<string> ProcessTransactionRawAsync(SaleToPOIRequest requestData)
        {
            try
            {
                // Returns the terminal response serialized to JSON with Newtonsoft. Errors thrown
                // in the task surface at this await and are caught by the outer try.
                return await Task.Run(() =>
                {
                    client.Config = config;
                    var posPayment = new PosPaymentLocalApi(client);

                    var response = posPayment.TerminalApiLocal(requestData, encryptionCredentialDetails);

                    return JsonConvert.SerializeObject(response);
                });
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        /// <summary>
        /// Throws at once instead of returning a faulted task, so the error appears at the call
        /// itself and not on await.
        /// </summary>
        public override Task<Adyen.Model.PaymentResult> ProcessAuthorisationAsync(Adyen.Model.PaymentRequest request)
        {
            throw new EFTException(EFTException.EFTErrorCode.ZENLENIA_COMPONENT_FAILURE,
                "Token payments not supported in local connection, use cloud communication");
        }

        public override async Task<ModificationResult> ProcessModificationRequestAsync(object requestData)
        {
            return await Task.Run(() =>
                {
                    try
                    {
                        client.Config = config;
                        var posPayment = new PosPaymentLocalApi(client);

                        // Chooses the terminal call by the runtime type of the request. Any other
                        // type throws an ArgumentException, which is inside the try and so also
                        // passes through ProcessException.
                        if (requestData is CaptureRequest captureRequest)
                        {
                            return posPayment.TerminalApiLocalCapture(captureRequest, encryptionCredentialDetails);
                        }
                        else if (requestData is RefundRequest refundRequest)
                        {
                            return posPayment.TerminalApiLocalRefund(refundRequest, encryptionCredentialDetails);
                        }
                        else if (requestData is CancelRequest cancelRequest)
                        {
                            return posPayment.TerminalApiLocalCancel(cancelRequest, encryptionCredentialDetails);
                        }
                        else
                        {
                            throw new ArgumentException(
                            "Request type not supported.  Supported types are " + typeof(CaptureRequest)
                            + ", " + typeof(RefundRequest) + ", and " + typeof(CancelRequest), "requestData");
                        }
                    }
                    catch (Exception e)
                    {
                        throw ProcessException(e);
                    }
                }
            );
        }

        /// <summary>
        /// The three required values are read through the settings service passed in here; the
        /// environment and timeout settings are not checked.
        /// </summary>
        public override bool ValidateSettingsAsync(ISettingsService settingsService)
        {
            if (string.IsNullOrEmpty(settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_IP)) ||
                string.IsNullOrEmpty(settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_KEY))||
                string.IsNullOrEmpty(settingsService.GetValueString(SettingType.SETTING_PAYMENT_EAF_PWD)))
            {
                throw new EAException(EAException.EAErrorCode.BAD_CONFIGURATION, "IP, KeyIdentifier or password is missing" );
            }

            // This property reads through the stored settings service set by InitializeConnection,
            // not through the parameter.
            if (encryptionCredentialDetails == null)
            {
                Log(LoggingLevel.Warning, "wrong setting, reconnecting");
                return false;
            }
            return true;
        }
    }
}
