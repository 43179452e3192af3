/*
 * Base EFT object: it keeps the management object passed in for subclasses, which decide whether
 * token payments are supported.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Switch
{
    public abstract class EFTSwitch : IEFT
    {
        protected readonly IEAManagement eaManagement;

        public abstract bool IsTokenEFT { get; }

        protected EFTSwitch(IEAManagement eaManagement)
        {
            this.eaManagement = eaManagement;
        }
    }
}
