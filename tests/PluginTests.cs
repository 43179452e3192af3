/*
 * Plug-in tests that need no terminal: they cover the settings rules, the connection and the
 * refusal of token payments. xUnit creates a new class instance for each test, so each test gets a
 * fresh EAManagement and no setting leaks into another test.
 */
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Local;
using Xunit;

public class PluginTests
{
    private readonly EAManagement eaManagement = new EAManagement("test");

    [Fact]
    public void SettingsAreRegisteredAndValidated()
    {
        var settings = eaManagement.SettingsService;
        // Key and passphrase must refuse an empty string with exactly these messages, so their
        // validators have to keep this wording.
        Assert.Equal("Key must be set.",
            Assert.Throws<EAException>(() => settings.SetValue(SettingType.SETTING_PAYMENT_EAF_KEY, "")).Message);
        Assert.Equal("Password must be set.",
            Assert.Throws<EAException>(() => settings.SetValue(SettingType.SETTING_PAYMENT_EAF_PWD, "")).Message);
        Assert.Throws<EAException>(() => settings.SetValue(SettingType.SETTING_PAYMENT_EAF_IP, "300.1.1"));
        Assert.Throws<EAException>(() => settings.SetValue(SettingType.SETTING_IMPLEMENTATION_DATE, "not a date"));
        // The description is expected to be fixed: any new value, not just a malformed one, must
        // be refused.
        Assert.Throws<EAException>(() => settings.SetValue(SettingType.SETTING_PLUGIN_DESCRIPTION, "changed"));
    }

    [Fact]
    public void ConnectNeedsAnEnvironment()
    {
        // The first call connects with the registered defaults. The environment is the only value
        // changed before the second call, so the expected exception is tied to the empty
        // environment.
        eaManagement.Dal.InitializeConnection(eaManagement.SettingsService);
        eaManagement.SettingsService.SetValue(SettingType.SETTING_PAYMENT_EAF_ENVIRONMENT, "");
        var e = Assert.Throws<EAException>(() => eaManagement.Dal.InitializeConnection(eaManagement.SettingsService));
        Assert.Equal(EAException.EAErrorCode.BAD_CONFIGURATION, e.ErrorCode);
    }

    [Fact]
    public void ValidateSettingsNeedsIpKeyAndPassphrase()
    {
        eaManagement.Dal.InitializeConnection(eaManagement.SettingsService);
        Assert.True(eaManagement.Dal.ValidateSettingsAsync(eaManagement.SettingsService));
        // A settings service with nothing registered has no IP, key or passphrase. Validation is
        // expected to throw for it rather than return false.
        Assert.Throws<EAException>(() => eaManagement.Dal.ValidateSettingsAsync(new SettingsService("empty")));
    }

    [Fact]
    public async Task TokenPaymentsAreRefused()
    {
        Assert.False(eaManagement.GetEFT().IsTokenEFT);
        await Assert.ThrowsAsync<EFTException>(() => eaManagement.Dal.ProcessAuthorisationAsync(new Adyen.Model.PaymentRequest()));
    }
}
