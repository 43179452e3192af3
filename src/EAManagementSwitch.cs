/*
 * Base for the plug-in's entry object: it keeps the DAL and settings service that the host reaches
 * through it. At construction it registers the environment, merchant account and time-out settings
 * with defaults, and this base constructor runs before any derived constructor body. Derived
 * classes supply the EFT object.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch.COM;

namespace MelveDex.Plugin.AdyenCom.Switch
{
    public abstract class EAManagementSwitch : IEAManagement
    {
        public IDAL Dal { get; }

        public ISettingsService SettingsService { get; }

        /// <summary>
        /// Keeps the DAL and settings for the host, and registers the environment, merchant account
        /// and time-out settings that the DAL reads.
        /// </summary>
        protected EAManagementSwitch(IDAL dal, ISettingsService settingsService)
        {
            Dal = dal;
            SettingsService = settingsService;
            // Environment and merchant account accept any value here; the tests show that an empty
            // environment is refused when connecting, not when it is set.
            settingsService.AddSetting(new Setting(SettingType.SETTING_PAYMENT_EAF_ENVIRONMENT, "Environment (LIVE or TEST)",
                "TEST", DataType.String, (value) => true, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.SETTING_PAYMENT_EAF_ID, "Merchant account",
                "", DataType.String, (value) => true, false, false, false));
            // Only values whose text parses as an int pass, e.g. "90" but not "1.5"; the default
            // is 60.
            settingsService.AddSetting(new Setting(SettingType.SETTING_PAYMENT_EAF_TIME_OUT, "Time out in seconds",
                60, DataType.Int, (value) => int.TryParse(value.ToString(), out _), false, false, false));
        }

        protected void Log(LoggingLevel level, string message)
        {
            Console.WriteLine(level + ": " + message);
        }

        public abstract IEFT GetEFT();
    }
}
