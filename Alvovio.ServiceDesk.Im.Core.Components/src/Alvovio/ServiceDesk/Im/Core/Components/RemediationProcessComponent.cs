using LogicBase.Core;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>A step working on remediation requests through a RemediationDataService on the exchange ExchangeName.</summary>
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", "Storage", "Input", "Output")]
    [ComponentCategory("Alvovio.ServiceDesk.Remediation")]
    public abstract class RemediationProcessComponent : ExchangeProcessComponent<RemediationDataService>
    {
    }
}
