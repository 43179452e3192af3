/*
 * Sets up the local Adyen plugin: it builds a DAL and a settings service named by an id, registers
 * the plugin's settings, and hands out EFT objects bound to itself.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.COM;

namespace MelveDex.Plugin.AdyenCom.Local
{
    public class EAManagement : EAManagementSwitch, IEAManagement
    {
        /// <summary>
        /// Setting definitions are registered on the given service after the base constructor has
        /// run.
        /// </summary>
        internal EAManagement(IDAL dal, ISettingsService settingsService)
            : base(dal, settingsService)
        {
            Settings.CreateSettings(settingsService);
        }

        /// <summary>
        /// The settings service name is the prefix plus the id, so id "7" gives
        /// "MelveDex.Plugin.AdyenLocal-7".
        /// </summary>
        public EAManagement(string id)
            : this(new DAL(), new SettingsService("MelveDex.Plugin.AdyenLocal-" + id))
        {
        }

        public override IEFT GetEFT()
        {
            Log(LoggingLevel.Info, "GetEFT()");
            return new EFT(this);
        }
    }
}
