// Replacement of the members of Adyen's .NET library that the plug-in calls (not served here), own code:
// nexo messages are encrypted, posted over HTTPS to the terminal and its answer decrypted.
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Adyen.Model.Modification;
using Adyen.Model.Nexo;
using Adyen.Model.Nexo.Message;
using Adyen.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Adyen
{
    public class Config
    {
        public string Endpoint { get; set; }
        public string MerchantAccount { get; set; }
        public int HttpRequestTimeout { get; set; }
    }

    public class Client
    {
        public delegate void CallbackLogHandler(string message);

        public event CallbackLogHandler LogCallback;

        public Config Config { get; set; } = new Config();

        /// <summary>
        /// This stub ignores all three arguments, unlike Adyen's library, whose constructor keeps
        /// the API key and environment in Config; here Config holds only what the caller sets.
        /// </summary>
        public Client(string xApiKey, Model.Enum.Environment environment, string liveEndpointUrlPrefix = null) { }

        internal void Log(string message) => LogCallback?.Invoke(message);
    }
}

namespace Adyen.Model.Enum
{
    public enum Environment { Test, Live }
}

namespace Adyen.Security
{
    public class EncryptionCredentialDetails
    {
        public int AdyenCryptoVersion { get; set; }
        public string KeyIdentifier { get; set; }
        public string Password { get; set; }
        public int KeyVersion { get; set; }
    }

    /// <summary>
    /// A nexo message on its way to the terminal or back: AES-GCM under a key derived from the passphrase,
    /// salted with the key identifier and version.
    /// </summary>
    public class SecuredMessage
    {
        public string KeyIdentifier { get; set; }
        public byte[] Nonce { get; set; }
        public byte[] Tag { get; set; }
        public byte[] Blob { get; set; }

        public static string Encrypt(string json, EncryptionCredentialDetails details)
        {
            var plain = Encoding.UTF8.GetBytes(json);
            var message = new SecuredMessage
            {
                KeyIdentifier = details.KeyIdentifier,
                Nonce = RandomNumberGenerator.GetBytes(12),
                Tag = new byte[16],
                Blob = new byte[plain.Length]
            };
            using var aes = new AesGcm(Key(details), 16);
            aes.Encrypt(message.Nonce, plain, message.Blob, message.Tag);
            return JsonConvert.SerializeObject(message);
        }

        /// <summary>
        /// Throws a CryptographicException for another key identifier or a message that fails to decrypt.
        /// </summary>
        public static string Decrypt(string body, EncryptionCredentialDetails details)
        {
            var message = JsonConvert.DeserializeObject<SecuredMessage>(body);
            if (message.KeyIdentifier != details.KeyIdentifier)
            {
                throw new CryptographicException("Unknown key " + message.KeyIdentifier);
            }

            var plain = new byte[message.Blob.Length];
            using var aes = new AesGcm(Key(details), 16);
            aes.Decrypt(message.Nonce, message.Blob, message.Tag, plain);
            return Encoding.UTF8.GetString(plain);
        }

        private static byte[] Key(EncryptionCredentialDetails details)
        {
            var salt = Encoding.UTF8.GetBytes(details.KeyIdentifier + "/" + details.KeyVersion);
            return Rfc2898DeriveBytes.Pbkdf2(details.Password, salt, 10000, HashAlgorithmName.SHA256, 32);
        }
    }
}

namespace Adyen.Model
{
    /// <summary>
    /// This stub's class is empty, unlike Adyen's library, where a payment request carries fields
    /// such as the amount, merchant account and reference.
    /// </summary>
    public class PaymentRequest { }

    public class PaymentResult { }

    public class Amount
    {
        public string Currency { get; set; }
        public long Value { get; set; }
    }
}

namespace Adyen.Model.Nexo
{
    public class MessageHeader
    {
        public string ServiceID { get; set; }
        public string SaleID { get; set; }
        public string POIID { get; set; }
    }

    /// <summary>
    /// This stub puts currency and amount directly on the request, whereas Adyen's nexo model nests
    /// them under the payment transaction's requested amounts.
    /// </summary>
    public class PaymentRequest
    {
        public string SaleTransactionID { get; set; }
        public string Currency { get; set; }
        public decimal RequestedAmount { get; set; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResultType { Success, Failure }

    public class PaymentResponse
    {
        public ResultType Result { get; set; }
        public string POITransactionID { get; set; }
        public string Currency { get; set; }
        public decimal AuthorizedAmount { get; set; }
    }

    public class SaleToPOIResponse
    {
        public MessageHeader MessageHeader { get; set; }
        public PaymentResponse PaymentResponse { get; set; }
    }
}

namespace Adyen.Model.Nexo.Message
{
    public class SaleToPOIRequest
    {
        public MessageHeader MessageHeader { get; set; }
        public PaymentRequest PaymentRequest { get; set; }
    }
}

namespace Adyen.Model.Modification
{
    public abstract class ModificationRequest
    {
        public string MerchantAccount { get; set; }
        public string OriginalReference { get; set; }
    }

    public class CaptureRequest : ModificationRequest
    {
        public Amount ModificationAmount { get; set; }
    }

    public class RefundRequest : ModificationRequest
    {
        public Amount ModificationAmount { get; set; }
    }

    public class CancelRequest : ModificationRequest { }

    public class ModificationResult
    {
        public string PspReference { get; set; }
        public string Response { get; set; }
    }
}

namespace Adyen.Service
{
    public class PosPaymentLocalApi
    {
        private readonly Client client;

        public PosPaymentLocalApi(Client client) => this.client = client;

        public SaleToPOIResponse TerminalApiLocal(SaleToPOIRequest request, EncryptionCredentialDetails details) =>
            Send<SaleToPOIResponse>(request, details, "");

        public ModificationResult TerminalApiLocalCapture(CaptureRequest request, EncryptionCredentialDetails details) =>
            Send<ModificationResult>(request, details, "capture");

        public ModificationResult TerminalApiLocalRefund(RefundRequest request, EncryptionCredentialDetails details) =>
            Send<ModificationResult>(request, details, "refund");

        public ModificationResult TerminalApiLocalCancel(CancelRequest request, EncryptionCredentialDetails details) =>
            Send<ModificationResult>(request, details, "cancel");

        /// <summary>
        /// Posts the encrypted request to the terminal (its certificate is self-signed); a non-success status throws.
        /// </summary>
        private T Send<T>(object request, EncryptionCredentialDetails details, string path)
        {
            var json = JsonConvert.SerializeObject(request);
            client.Log("Request: " + json);
            using var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
            };
            using var http = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(client.Config.HttpRequestTimeout) };
            var content = new StringContent(SecuredMessage.Encrypt(json, details), Encoding.UTF8, "application/json");
            using var response = http.PostAsync(client.Config.Endpoint + path, content).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            var answer = SecuredMessage.Decrypt(response.Content.ReadAsStringAsync().GetAwaiter().GetResult(), details);
            client.Log("Response: " + answer);
            return JsonConvert.DeserializeObject<T>(answer);
        }
    }
}
