/*
 * The start: the part of the agent host that loads this agent. Hosts one AgentCompExtendedIF on
 * net.tcp at the address given as the first argument, and on Enter or the end of its input closes
 * the host and disposes the agent.
 */
using System;
using System.ServiceModel;

namespace AgentHost
{
    using MInfraIS2Agents;

    static class Program
    {
        static void Main(string[] args)
        {
            string sAddress = args.Length > 0 ? args[0] : "net.tcp://localhost:8731/AgentCompExtended";
            AgentCompExtendedIF oAgent = new AgentCompExtendedIF();
            ServiceHost oHost = new ServiceHost(oAgent);
            oHost.AddServiceEndpoint(typeof(IAgentCompExtended), new NetTcpBinding(SecurityMode.None), sAddress);
            oHost.Open();
            Console.WriteLine("Listening on " + sAddress);
            Console.ReadLine();
            oHost.Close();
            oAgent.Dispose();
        }
    }
}
