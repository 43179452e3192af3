using System.Threading.Tasks;
using Adyen.Model.Modification;
using Adyen.Model.Nexo;
using Adyen.Model.Nexo.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Local;
using Xunit;

// The terminal stand-in has one fixed port, so these tests stay in one class.
public class TerminalTests
{
    private readonly EAManagement eaManagement = new EAManagement("terminal");

    static TerminalTests()
    {
        // The app is never stopped, so it keeps running until the test process ends.
        new Terminal("KeyIdentifier", "KeyPassphrase").Start();
    }

    public TerminalTests()
    {
        eaManagement.Dal.InitializeConnection(eaManagement.SettingsService);
    }

    private static SaleToPOIRequest Payment(decimal amount)
    {
        return new SaleToPOIRequest { PaymentRequest = new PaymentRequest { Currency = "EUR", RequestedAmount = amount } };
    }

    [Fact]
    public async Task PaymentIsApprovedAndCaptured()
    {
        var payment = (await eaManagement.Dal.ProcessTransactionAsync(Payment(12.5m))).PaymentResponse;
        Assert.Equal(ResultType.Success, payment.Result);
        Assert.Equal(12.5m, payment.AuthorizedAmount);

        var capture = new CaptureRequest { OriginalReference = payment.POITransactionID };
        Assert.Equal("[capture-received]", (await eaManagement.Dal.ProcessModificationRequestAsync(capture)).Response);
    }

    [Fact]
    public async Task RawPaymentIsJson()
    {
        var json = await eaManagement.Dal.ProcessTransactionRawAsync(Payment(3));
        // Result appears as the name Success, not a number, because ResultType carries a string
        // enum converter.
        Assert.Contains("\"Result\":\"Success\"", json);
        Assert.Contains("\"AuthorizedAmount\":3", json);
    }

    [Fact]
    public async Task FailuresComeOutAsEFTExceptions()
    {
        await Assert.ThrowsAsync<EFTException>(() => eaManagement.Dal.ProcessModificationRequestAsync(Payment(1)));
        eaManagement.SettingsService.SetValue(SettingType.SETTING_PAYMENT_EAF_PWD, "wrong");
        await Assert.ThrowsAsync<EFTException>(() => eaManagement.Dal.ProcessTransactionAsync(Payment(1)));
        await Assert.ThrowsAsync<EFTException>(() => eaManagement.Dal.ProcessTransactionRawAsync(Payment(1)));
    }
}
