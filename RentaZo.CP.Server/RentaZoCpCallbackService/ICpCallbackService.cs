using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace RentaZo.CP.Server.RentaZoCpCallbackService
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="http://bridarix.com/memoqcpcallbackservices/v1", ConfigurationName="RentaZoCpCallbackService.ICpCallbackService")]
    public interface ICpCallbackService
    {
        
        [OperationContract(Action="http://bridarix.com/memoqcpcallbackservices/v1/ICpCallbackService/ContentChanged", ReplyAction="http://bridarix.com/memoqcpcallbackservices/v1/ICpCallbackService/ContentChangedResponse")]
        bool ContentChanged(System.Guid connectionGuid, System.Guid projectGuid);
    }
}
