/*
 * Test helpers: hosts one agent as the host example does, on a port of its own, connects duplex
 * clients whose callbacks are recorded, and writes the WMI stand-in's files.
 */
namespace MInfraIS2Agents.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;
    using System.Threading;

    using Fendavel.MInfraIS2;

    /// <summary>
    /// Callbacks are dispatched on WCF threads, not posted to a captured synchronization context,
    /// so a test thread blocked in WaitFor cannot hold them up. They may arrive concurrently.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class CallbackRecorder : IAgentCompExtendedCallback
    {
        /// <summary>
        /// Each callback is queued as one string in arrival order. WaitFor removes entries as it
        /// reads them.
        /// </summary>
        readonly BlockingCollection<string> m_oReceived = new BlockingCollection<string>();

        public void StateChanged(StateChange change)
        {
            m_oReceived.Add("StateChanged " + change.actState);
        }

        public void PrioChanged(PrioChange change)
        {
            m_oReceived.Add("PrioChanged " + change.actPrio);
        }

        public void IsAlive()
        {
            m_oReceived.Add("IsAlive");
        }

        public void Finished()
        {
            m_oReceived.Add("Finished");
        }

        /// <summary>
        /// Takes callbacks in order until the one expected arrives, or none comes in time.
        /// </summary>
        public bool WaitFor(string sExpected, int iMilliseconds = 5000)
        {
            string sReceived;
            // Entries that don't match are taken and dropped, and each take restarts the timeout.
            // For example, if StateChanged and then Finished are queued, WaitFor("Finished") drops
            // the first and returns true. A second WaitFor("Finished") then needs a new Finished
            // callback.
            while (m_oReceived.TryTake(out sReceived, iMilliseconds))
            {
                if (sReceived == sExpected)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public sealed class AgentSession : IDisposable
    {
        /// <summary>
        /// Interlocked.Increment gives every session its own port, starting at 8741, so a new host
        /// never reuses the port of one that is still closing.
        /// </summary>
        static int iPort = 8740;
        /// <summary>
        /// A random folder name is chosen once per test process and shared by all sessions.
        /// </summary>
        static readonly string sWmiFolder = Path.Combine(Path.GetTempPath(), "wmi-" + Guid.NewGuid());

        public readonly AgentCompExtendedIF Agent = new AgentCompExtendedIF();
        readonly ServiceHost m_oHost;
        readonly string m_sAddress = "net.tcp://localhost:" + Interlocked.Increment(ref iPort) + "/AgentCompExtended";
        readonly List<ICommunicationObject> m_lClients = new List<ICommunicationObject>();

        static AgentSession()
        {
            Directory.CreateDirectory(sWmiFolder);
            Environment.SetEnvironmentVariable("WMI_STANDIN_DIR", sWmiFolder);
        }

        public AgentSession()
        {
            m_oHost = new ServiceHost(Agent);
            m_oHost.AddServiceEndpoint(typeof(IAgentCompExtended), new NetTcpBinding(SecurityMode.None), m_sAddress);
            m_oHost.Open();
        }

        public static void WriteWmi(string sQuery, params string[] aLines)
        {
            File.WriteAllLines(Path.Combine(sWmiFolder, sQuery + ".txt"), aLines);
        }

        public IAgentCompExtended Connect(CallbackRecorder oCallback)
        {
            // A separate factory and channel per call means every client gets its own session and
            // its own callback instance context. The channel opens on its first call.
            var oFactory = new DuplexChannelFactory<IAgentCompExtended>(new InstanceContext(oCallback), new NetTcpBinding(SecurityMode.None), m_sAddress);
            IAgentCompExtended oClient = oFactory.CreateChannel();
            m_lClients.Add((ICommunicationObject)oClient);
            return oClient;
        }

        /// <summary>
        /// Under Mono a duplex client's Close() hangs, so clients are aborted.
        /// </summary>
        public void Dispose()
        {
            // Aborting clients first ends their sessions, so closing the host does not wait on
            // them. The agent is disposed only after the host stops taking calls.
            m_lClients.ForEach(oClient => oClient.Abort());
            m_oHost.Close();
            Agent.Dispose();
        }
    }
}
