/*
 * Holds the work state behind the agent: a DBCMIOBWorker created with the bridge, the same worker
 * again through its IManagMIOBDatabase interface, the calling agent, and that agent's short
 * session ID for traces.
 */
namespace AppCore
{
    using System;
    using System.Management;
    using System.ServiceModel;

    using Fendavel.MSystemHlp;
    using Fendavel.MInfraIS2;
    using MInfraIS2Agents;
    using Fendavel.MInfraIS2.Info;


    internal sealed class AgentBridge
    {
        readonly DBCMIOBWorker m_oMIOBReg = new DBCMIOBWorker();
       
        //-------------------------------------------
        String m_sDbgID;                
        readonly IAgentBaseMainProtected<IAgentCompExtendedCallback> m_oCallingAgent;
        IManagMIOBDatabase m_oMIOBDatabase;


        int m_iMaxTryCount;
        /// <summary>
        /// Static, so one value is shared by every AgentBridge in the application domain.
        /// </summary>
        static DBCMIOBWorker.RefCMIOBChanged<CMIOB_ComputerExtended> MyCMIOBChanged;

        //-------------------------------------------
        internal AgentBridge(IAgentBaseMainProtected<IAgentCompExtendedCallback> oCallingAgent)
        {
            m_oCallingAgent = oCallingAgent;
            m_sDbgID = oCallingAgent.GetShortSessionID();
            m_oMIOBDatabase = m_oMIOBReg;

        }

        internal AgentReturn LocalMapDrivesIsOpening()
        {
            m_oCallingAgent.SetState(AgentState.AgentState_Init);
            return AgentReturn.OK;
        }

        /// <summary>
        /// Starting a watcher subscribes this bridge to its event; a TimerIntervall outside the
        /// timer table throws before either watcher starts.
        /// </summary>
        internal AgentReturn LocalMapDrivesStartWatching(int TimerIntervall)
        {
            MappedDriveWatcher.Start(this, TimerIntervall);
            ShareWatcher.Start(this, TimerIntervall);
            m_oCallingAgent.SetState(AgentState.AgentState_Run);
            return AgentReturn.OK;
        }

        internal AgentReturn LocalMapDrivesIsPausing()
        {
            return SwitchWatchers(false, AgentState.AgentState_Pause);
        }

        internal AgentReturn LocalMapDrivesIsResuming()
        {
            return SwitchWatchers(true, AgentState.AgentState_Run);
        }

        internal AgentReturn LocalMapDrivesIsAborting()
        {
            return StopWatchers(AgentState.AgentState_Init);
        }

        internal AgentReturn LocalMapDrivesIsClosing()
        {
            return StopWatchers(AgentState.AgentState_NIO);
        }

        internal void ProcessLocalMapDrivesPrioChange(AgentPrio prio)
        {
            m_oCallingAgent.SetPrio(prio);
        }

        internal Footprint LocalMapDrivesGetFootprintTable(int label)
        {
            return m_oMIOBDatabase.GetFootprintTable(label);
        }

        internal StateChange LocalMapDrivesGetAliveAgent(bool WithCallback)
        {
            if (WithCallback)
            {
                m_oCallingAgent.CallbackHandler.IsAlive();
            }
            return m_oCallingAgent.GetState();
        }

        internal void LocalMappedDrivesForceListRefresh()
        {
            MappedDriveWatcher.Refresh();
        }

        internal void LocalNetSharesForceListRefresh()
        {
            ShareWatcher.Refresh();
        }

        internal void OnMappedDrivesChanged(object sender, MappedDriveWatcher.MappedDrivesChangedEventArgs e)
        {
            m_oMIOBReg.ChangeCMIOB((ref CMIOB_ComputerExtended oCMIOB) => oCMIOB.MappedDrives = e.drives);
            m_oCallingAgent.CallbackHandler.Finished();
        }

        internal void OnSharesChanged(object sender, ShareWatcher.SharesChangedEventArgs e)
        {
            m_oMIOBReg.ChangeCMIOB((ref CMIOB_ComputerExtended oCMIOB) => oCMIOB.Shares = e.shares);
            m_oCallingAgent.CallbackHandler.Finished();
        }

        AgentReturn SwitchWatchers(bool bActive, AgentState eState)
        {
            MappedDriveWatcher.SetActive(bActive);
            ShareWatcher.SetActive(bActive);
            m_oCallingAgent.SetState(eState);
            return AgentReturn.OK;
        }

        AgentReturn StopWatchers(AgentState eState)
        {
            MappedDriveWatcher.Stop();
            ShareWatcher.Stop();
            m_oCallingAgent.SetState(eState);
            return AgentReturn.OK;
        }


    }
}
