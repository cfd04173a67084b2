/*
 * Answers the JSON health endpoint at the _health URI template by building a fresh result on each
 * call, combining connection counts per connector id from the data layer, operation data from the
 * connector manager, and this process's thread count.
 */
namespace RentaZo.CP.WinServiceHost {
    using RentaZo.CP.Common;
    using RentaZo.CP.Common.MgtInterface;
    using RentaZo.CP.Server;
    using RentaZo.CP.Server.Data;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    [ServiceContract]
    public interface IHealthCheckService
    {
        [OperationContract()]
        [WebGet(UriTemplate = "_health", ResponseFormat = WebMessageFormat.Json)]
        HealthCheckResult Check();
    }

    public class HealthCheckService : IHealthCheckService
    {
        public HealthCheckResult Check()
        {
            HealthCheckResult ret = new HealthCheckResult();
            var conns = DAL.ListConnections();
            // With no connections, ConnectionsCounts stays null rather than becoming an empty
            // dictionary.
            if (conns.Length > 0)
            {
                Dictionary<string, int> connectorCounts = new Dictionary<string, int>();
                var distinctIds = conns.Select(a => a.ConnectorId).Distinct().ToList();
                // Each distinct id is counted by rescanning all connections, so ids A, A, B give
                // {A: 2, B: 1}, and Add never meets a duplicate key.
                distinctIds.ForEach(cid => connectorCounts.Add(cid, conns.Where(c => c.ConnectorId == cid).Count()));
                ret.ConnectionsCounts = connectorCounts;
            }
            ret.OperationsActivated = ConnectorManager.Instance.FetchConnectorOperationData();
            using Process process = Process.GetCurrentProcess();
            // The thread count is a snapshot taken at call time, and the Process object is
            // disposed when the method returns.
            ret.ThreadCount = process.Threads.Count;
            return ret;
        }
    }

    public class HealthCheckResult
    {
        public int ThreadCount { get; set; }
        public Dictionary<string, int> ConnectionsCounts { get; set; }
        public Dictionary<string, long> OperationsActivated { get; set; }
    }
}
