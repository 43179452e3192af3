// Stand-in for the payment terminal (a device): HTTPS on 127.0.0.1:8443 with a self-signed certificate.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Adyen.Model.Modification;
using Adyen.Model.Nexo;
using Adyen.Model.Nexo.Message;
using Adyen.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Terminal
{
    private readonly EncryptionCredentialDetails details;
    private readonly ConcurrentDictionary<string, bool> approved = new ConcurrentDictionary<string, bool>();

    public Terminal(string keyIdentifier, string passphrase)
    {
        details = new EncryptionCredentialDetails { KeyIdentifier = keyIdentifier, Password = passphrase, KeyVersion = 1 };
    }

    public static void Main(string[] args)
    {
        new Terminal(args[0], args[1]).Start().WaitForShutdown();
    }

    /// <summary>
    /// /nexo/ takes payments; /nexo/capture, refund and cancel take an approved payment's id.
    /// </summary>
    public WebApplication Start()
    {
        var certificate = new CertificateRequest("CN=127.0.0.1", ECDsa.Create(), HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(1));
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(kestrel =>
            kestrel.Listen(IPAddress.Loopback, 8443, listen => listen.UseHttps(certificate)));
        var app = builder.Build();
        app.MapPost("/nexo/{operation?}", (string operation, HttpRequest request) => Answer(operation, request));
        app.Start();
        return app;
    }

    private async Task<IResult> Answer(string operation, HttpRequest request)
    {
        string json;
        try
        {
            json = SecuredMessage.Decrypt(await new StreamReader(request.Body).ReadToEndAsync(), details);
        }
        catch (CryptographicException)
        {
            return Results.Unauthorized();
        }

        object answer;
        if (operation == null)
        {
            var payment = JsonConvert.DeserializeObject<SaleToPOIRequest>(json);
            var asked = payment.PaymentRequest;
            var response = new PaymentResponse { Result = ResultType.Failure, Currency = asked.Currency };
            // This stub approves any positive amount at once without a card, unlike a real
            // terminal, where the outcome depends on the shopper's card.
            if (asked.RequestedAmount > 0)
            {
                response.Result = ResultType.Success;
                response.AuthorizedAmount = asked.RequestedAmount;
                response.POITransactionID = Guid.NewGuid().ToString("N");
                approved[response.POITransactionID] = true;
            }

            answer = new SaleToPOIResponse { MessageHeader = payment.MessageHeader, PaymentResponse = response };
        }
        else if (approved.ContainsKey(JObject.Parse(json).Value<string>("OriginalReference") ?? ""))
        {
            answer = new ModificationResult { PspReference = Guid.NewGuid().ToString("N"), Response = "[" + operation + "-received]" };
        }
        else
        {
            return Results.NotFound();
        }

        return Results.Text(SecuredMessage.Encrypt(JsonConvert.SerializeObject(answer), details), "application/json");
    }
}
