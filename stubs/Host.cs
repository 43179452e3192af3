// Stand-in for the point-of-sale host's SDK types that the plug-in compiles against: plain, in memory.
using System;
using System.Collections.Generic;
using System.Net;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Domain
{
    public enum SettingType
    {
        SETTING_PLUGIN_DESCRIPTION, SETTING_IMPLEMENTATION_DATE, SETTING_PAYMENT_EAF_IP, SETTING_PAYMENT_EAF_KEY,
        SETTING_PAYMENT_EAF_PWD, SETTING_PAYMENT_EAF_ENVIRONMENT, SETTING_PAYMENT_EAF_ID, SETTING_PAYMENT_EAF_TIME_OUT
    }

    public enum DataType { String, Int, Date }
}

namespace MelveDex.Core
{
    public enum LoggingLevel { Info, Warning, Error }

    public class Setting
    {
        public SettingType Type { get; }
        public string Name { get; }
        public object DefaultValue { get; }
        public Func<object, bool> Validator { get; }

        public Setting(SettingType type, string name, object defaultValue, DataType dataType, Func<object, bool> validator,
            bool readOnly, bool secret, bool system)
        {
            Type = type;
            Name = name;
            DefaultValue = defaultValue;
            Validator = validator;
        }
    }

    public interface ISettingsService
    {
        void AddSetting(Setting setting);
        string GetValueString(SettingType type);
        int GetValueInt(SettingType type);
        void SetValue(SettingType type, object value);
    }

    public class SettingsService : ISettingsService
    {
        private readonly Dictionary<SettingType, Setting> settings = new Dictionary<SettingType, Setting>();
        private readonly Dictionary<SettingType, object> values = new Dictionary<SettingType, object>();

        public SettingsService(string name) { }

        public void AddSetting(Setting setting)
        {
            settings[setting.Type] = setting;
            values[setting.Type] = setting.DefaultValue;
        }

        public string GetValueString(SettingType type)
        {
            return values.TryGetValue(type, out var value) ? value?.ToString() : null;
        }

        public int GetValueInt(SettingType type)
        {
            return Convert.ToInt32(values[type]);
        }

        /// <summary>
        /// Called by the host's settings screen: a value that fails the setting's validator is refused.
        /// </summary>
        public void SetValue(SettingType type, object value)
        {
            var setting = settings[type];
            if (!setting.Validator(value))
            {
                throw new EAException(EAException.EAErrorCode.BAD_CONFIGURATION, "Invalid value for " + setting.Name);
            }

            values[type] = value;
        }

        public static bool ValidateDate(object value)
        {
            return value is DateTime || DateTime.TryParse(value.ToString(), out _);
        }

        public static bool ValidateIP(object value)
        {
            return IPAddress.TryParse(value.ToString(), out _);
        }
    }
}

namespace MelveDex.Domain.EFT
{
    public interface IEFT
    {
        bool IsTokenEFT { get; }
    }

    public class EFTException : Exception
    {
        public enum EFTErrorCode { ZENLENIA_COMPONENT_FAILURE }

        public EFTErrorCode ErrorCode { get; }

        public EFTException(EFTErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public interface IEAManagement
    {
        EFT.IEFT GetEFT();
    }

    public class EAException : Exception
    {
        public enum EAErrorCode { BAD_CONFIGURATION }

        public EAErrorCode ErrorCode { get; }

        public EAException(EAErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
