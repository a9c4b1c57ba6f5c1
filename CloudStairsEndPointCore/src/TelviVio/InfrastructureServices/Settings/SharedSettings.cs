/*
 * Builds slash-separated paths under a fixed two-segment prefix for an endpoint. It also names the
 * payload type that TaskRunMessageService accepts as a run request.
 */
using System;
using System.Linq;
using CloudStairsEndPointCore.Domain.Messeging;
using CloudStairsEndPointCore.Domain;

namespace TelviVio.InfrastructureServices.Settings
{
    class SharedSettings
    {
        /// <summary>
        /// Example: endpoint "e1" gives "galtanor/private/e1/runtask".
        /// </summary>
        public string GetInvokeRunTaskPath(string endpointId) 
        {
            return string.Join(@"/",
                "galtanor",
                "private",
                endpointId,
                "runtask");
           
        }
        
        public string GetInvokeOutputPath(string endpointId, string invokerId, string invokerJobId)
        {
            // UTC time is read on each call, so calls made in different seconds give different
            // paths. Endpoint e1, invoker i1 and job j1 give
            // galtanor/private/e1/invokes/i1/j1-utc, then fourteen digits for year, month, day,
            // hour, minute and second, then /output.
            var time = DateTime.UtcNow;

            return string.Join(@"/",
                "galtanor",
                "private",
                endpointId,
                "invokes",
                invokerId,
                invokerJobId + "-utc" + time.ToString("yyyyMMddHHmmss"),
                "output");
        }

        public string RunTaskTemplatePayloadType
        {
            get { return "RunTaskTemplate"; }
        }
    }
}
