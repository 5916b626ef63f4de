using Alvovio.ServiceDesk.Im.Core.DataTypes;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>Remediation requests: rows of ServiceDeskRemediationRequest, known by their external reference id.</summary>
    public class RemediationDataService : ExchangeDataService
    {
        public void CreateOrUpdateRemediationRequest(RemediationRequest request)
        {
            PutObject(request, "ExternalReferenceId", request.ExternalReferenceId);
        }
    }
}
