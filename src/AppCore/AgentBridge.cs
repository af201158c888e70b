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
        IManagMIOBDatabase m_oMIOBReg2;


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
            m_oMIOBReg2 = m_oMIOBReg;

        }


    }
}
