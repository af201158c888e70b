/*
 * The agent's WCF contract: the operations AgentCompExtendedIF serves on top of IAgentBase, and the
 * callbacks AgentCompExtendedCallbackHandler delivers to every registered client.
 */
using System.ServiceModel;

namespace MInfraIS2Agents
{
    using Fendavel.MInfraIS2;

    /// <summary>
    /// Every client connection must be a session, and clients must be duplex and supply an
    /// IAgentCompExtendedCallback implementation. The callbacks inherited from IAgentBaseCallback
    /// travel on the same channel.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IAgentCompExtendedCallback))]
    public interface IAgentCompExtended : IAgentBase
    {
        [OperationContract]
        void ChangePrio(AgentPrio prio);

        [OperationContract]
        Footprint GetFootprintTable(int label);

        [OperationContract]
        AgentReturn Init();

        [OperationContract]
        AgentReturn Cleanup();

        [OperationContract]
        AgentReturn Pause();

        [OperationContract]
        AgentReturn Resume();

        [OperationContract]
        AgentReturn Abort();

        /// <summary>
        /// The tests expect an interval of 1 to return OK from the Init state, and an interval of 9
        /// to come back as a fault.
        /// </summary>
        [OperationContract]
        AgentReturn StartWatching(int TimerIntervall);

        [OperationContract]
        void ForceShareListRefresh();

        [OperationContract]
        void ForceDrivesListRefresh();
    }

    /// <summary>
    /// Both callbacks are one-way, so the agent does not wait for a reply from the client.
    /// StateChanged and PrioChanged come in from IAgentBaseCallback.
    /// </summary>
    public interface IAgentCompExtendedCallback : IAgentBaseCallback
    {
        [OperationContract(IsOneWay = true)]
        void IsAlive();

        [OperationContract(IsOneWay = true)]
        void Finished();
    }
}
