/*
 * Registers the settings the local plugin offers, each with a label, a default, a data type and a
 * validator, and returns the same service that was passed in.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Local
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The description setting's validator returns false for every value.
            settingsService.AddSetting(new Setting(SettingType.SETTING_PLUGIN_DESCRIPTION, "Plugin Description",
                "Adyen Local connects with an IP address and port, you can find those information on the terminal.", DataType.String, (value) => false, true, false, true));
            settingsService.AddSetting(new Setting(SettingType.SETTING_IMPLEMENTATION_DATE, "Release date",
                new DateTime(2018, 11, 19), DataType.Date, SettingsService.ValidateDate, true, false, true));
            // The IP setting is checked by the shared SettingsService.ValidateIP; the key and
            // passphrase below use this class's own validators.
            settingsService.AddSetting(new Setting(SettingType.SETTING_PAYMENT_EAF_IP, "IP for local connection",
                "127.0.0.1", DataType.String, SettingsService.ValidateIP, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.SETTING_PAYMENT_EAF_KEY, "Key for local connection", "KeyIdentifier",
                DataType.String, ValidateKey, false, true, false));
            settingsService.AddSetting(new Setting(SettingType.SETTING_PAYMENT_EAF_PWD, "Key Passphrase for local connection",
                "KeyPassphrase", DataType.String, ValidatePassword, false, true, false));

            return settingsService;
        }

        /// <summary>
        /// An empty value fails by throwing BAD_CONFIGURATION, never by returning false, so the
        /// caller sees the message "Key must be set.".
        /// </summary>
        private static bool ValidateKey(object value)
        {
            // Only an empty string fails; whitespace such as " " has length 1 and passes.
            if (value.ToString().Length == 0)
            {
                throw new EAException(EAException.EAErrorCode.BAD_CONFIGURATION, "Key must be set.");
            }

            return true;
        }

        private static bool ValidatePassword(object value)
        {
            // Same rule as ValidateKey: only an empty string fails, and it throws with the message
            // "Password must be set.".
            if (value.ToString().Length == 0)
            {
                throw new EAException(EAException.EAErrorCode.BAD_CONFIGURATION, "Password must be set.");
            }

            return true;
        }

        private static bool ValidateUsername(object value)
        {
            if (value.ToString().Length == 0)
            {
                throw new EAException(EAException.EAErrorCode.BAD_CONFIGURATION, "User name must be set.");
            }

            return true;
        }
    }
}
