/*
 * Stand-in for the maker's agent framework, which no registry serves: the trace helper, the agent
 * enums and data contracts, the IAgentBase service contract, and the base classes that hold an
 * agent's state rules and deliver its callbacks. Only the members that the agent calls.
 */
namespace Fendavel.MSystemHlp
{
    public delegate void GenericEventHandler<T>(object sender, T e);

    public static class MTraceBase
    {
        public static void Trace(string s)
        {
            System.Diagnostics.Trace.WriteLine(s);
        }
    }
}

namespace Fendavel.MInfraIS2
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    public enum AgentReturn { OK, WrongState, Failed }

    public enum AgentState { AgentState_NIO, AgentState_Init, AgentState_Run, AgentState_Pause }

    public enum AgentPrio { AgentPrio_Low, AgentPrio_Normal, AgentPrio_High }

    public enum AgentType { BaseAgentCapability_ComputerExtended = 0x10 }

    [Flags]
    public enum CapabilitiesFlags { None = 0, ComputerExtended = (int)AgentType.BaseAgentCapability_ComputerExtended }

    [DataContract]
    public class StateChange
    {
        [DataMember]
        public AgentState actState;

        public override string ToString()
        {
            return actState.ToString();
        }
    }

    [DataContract]
    public class PrioChange
    {
        [DataMember]
        public AgentPrio actPrio;
    }

    [DataContract]
    [KnownType(typeof(Info.CMIOB_ComputerExtended))]
    public class Footprint
    {
        [DataMember]
        public int Label;
        [DataMember]
        public List<object> Table;
    }

    public interface IAgentBaseCallback
    {
        [OperationContract(IsOneWay = true)]
        void StateChanged(StateChange change);

        [OperationContract(IsOneWay = true)]
        void PrioChanged(PrioChange change);
    }

    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IAgentBaseCallback))]
    public interface IAgentBase
    {
        [OperationContract]
        StateChange GetAlive(bool WithCallback);

        [OperationContract]
        void EnableTracing();

        [OperationContract]
        CapabilitiesFlags GetCapabilities();
    }

    public interface IAgentBaseMainProtected<TCB>
    {
        string GetShortSessionID();
        StateChange GetState();
        void SetState(AgentState eState);
        void SetPrio(AgentPrio ePrio);
        TCB CallbackHandler { get; }
    }

    public interface ICallbackHandler<TCB>
    {
        void AddCallback(TCB oCallback);
    }

    public abstract class AgentBase<TIF, TCB> : IAgentBaseMainProtected<TCB>, IDisposable where TCB : class, IAgentBaseCallback
    {
        static bool bTracingEnabled;
        readonly AgentType m_eAgentType;
        readonly ICallbackHandler<TCB> m_oCallbackHandler;
        readonly HashSet<string> m_hsSessions = new HashSet<string>();
        AgentState m_eState = AgentState.AgentState_NIO;
        bool m_bDisposed;

        protected AgentBase(AgentType eAgentType, bool bEnableTracing)
        {
            m_eAgentType = eAgentType;
            m_oCallbackHandler = CreateCallbackInstance();
            if (bEnableTracing)
            {
                EnableTracing();
            }
        }

        protected abstract ICallbackHandler<TCB> CreateCallbackInstance();

        protected abstract void OnDispose();

        public TCB CallbackHandler
        {
            get { return (TCB)m_oCallbackHandler; }
        }

        protected AgentReturn CheckInit()
        {
            return Check(m_eState == AgentState.AgentState_NIO);
        }

        protected AgentReturn CheckStartXXX()
        {
            return Check(m_eState == AgentState.AgentState_Init);
        }

        protected AgentReturn CheckPause()
        {
            return Check(m_eState == AgentState.AgentState_Run);
        }

        protected AgentReturn CheckResume()
        {
            return Check(m_eState == AgentState.AgentState_Pause);
        }

        protected AgentReturn CheckAbort()
        {
            return Check(m_eState == AgentState.AgentState_Run || m_eState == AgentState.AgentState_Pause);
        }

        protected AgentReturn CheckCleanup()
        {
            return Check(m_eState != AgentState.AgentState_NIO);
        }

        static AgentReturn Check(bool bAllowed)
        {
            return bAllowed ? AgentReturn.OK : AgentReturn.WrongState;
        }

        protected void AddCallback()
        {
            if (m_hsSessions.Add(OperationContext.Current.SessionId))
            {
                m_oCallbackHandler.AddCallback(OperationContext.Current.GetCallbackChannel<TCB>());
            }
        }

        public string GetShortSessionID()
        {
            string sID = OperationContext.Current == null ? null : OperationContext.Current.SessionId;
            return sID == null ? "--------" : sID.Substring(Math.Max(0, sID.Length - 8));
        }

        public StateChange GetState()
        {
            return new StateChange { actState = m_eState };
        }

        public void SetState(AgentState eState)
        {
            m_eState = eState;
            CallbackHandler.StateChanged(GetState());
        }

        public void SetPrio(AgentPrio ePrio)
        {
            CallbackHandler.PrioChanged(new PrioChange { actPrio = ePrio });
        }

        public virtual StateChange GetAlive(bool WithCallback)
        {
            return GetState();
        }

        public void EnableTracing()
        {
            if (!bTracingEnabled)
            {
                bTracingEnabled = true;
                Trace.Listeners.Add(new ConsoleTraceListener());
            }
        }

        public CapabilitiesFlags GetCapabilities()
        {
            return (CapabilitiesFlags)m_eAgentType;
        }

        public void Dispose()
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                OnDispose();
            }
        }
    }

    public abstract class AgentBaseCallbackHandler<TCB> : ICallbackHandler<TCB> where TCB : class, IAgentBaseCallback
    {
        readonly List<TCB> m_lCallbacks = new List<TCB>();

        protected AgentBaseCallbackHandler(IAgentBaseMainProtected<TCB> callingAgent)
        {
        }

        protected List<TCB> MyCallbacks
        {
            get { return m_lCallbacks; }
        }

        public void AddCallback(TCB oCallback)
        {
            m_lCallbacks.Add(oCallback);
        }

        public void StateChanged(StateChange change)
        {
            m_lCallbacks.ForEach(oCallback => Deliver(() => oCallback.StateChanged(change)));
        }

        public void PrioChanged(PrioChange change)
        {
            m_lCallbacks.ForEach(oCallback => Deliver(() => oCallback.PrioChanged(change)));
        }

        public abstract void SignalDebugOut(string str);

        void Deliver(Action actCall)
        {
            try
            {
                actCall();
            }
            catch (Exception oEx) when (oEx is CommunicationException || oEx is ObjectDisposedException || oEx is TimeoutException)
            {
                SignalDebugOut(oEx.ToString());
            }
        }
    }
}
