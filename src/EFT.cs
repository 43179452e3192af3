/*
 * Terminal payment object for the local connection; all behaviour comes from EFTSwitch except
 * IsTokenEFT, which is always false.
 */
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch;

namespace MelveDex.Plugin.AdyenCom.Local
{
    public class EFT : EFTSwitch
    {
        public override bool IsTokenEFT
        {
            get
            {
                return false;
            }
        }
        public EFT(IEAManagement eaManagement) : base(eaManagement)
        {
        }
    }
}
