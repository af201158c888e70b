/*
 * Delivers the agent's callbacks to every client the base class has registered. IsAlive and
 * Finished call each client in turn, trace and skip those whose channel fails with a
 * communication, disposed or timeout error, and log when the client count is anything but one.
 * State and priority changes go straight to the base class, and SignalDebugOut feeds the trace.
 */
#define DEBUGOUT
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.ServiceModel;

namespace MInfraIS2Agents
{
    using Fendavel.MSystemHlp;
    using MInfraIS2Agents;
    using Fendavel.MInfraIS2.Info;
    using Fendavel.MInfraIS2;
    using AppCore;

    public sealed class AgentCompExtendedCallbackHandler : AgentBaseCallbackHandler<IAgentCompExtendedCallback>, IAgentCompExtendedCallback
    {
        //--------------------------------------
        // Entry
        public AgentCompExtendedCallbackHandler(IAgentBaseMainProtected<IAgentCompExtendedCallback> callingAgent)
            : base(callingAgent)
        {
            // Base Constructor nothing todo
        }

        public override void SignalDebugOut(string str)
        {
            DbgOut(str);
        }

        #region Callback functions
        public void IsAlive()
        {
            // Works on the base class's list directly; only the three exception types caught in
            // PerformIsAliveAction are skipped, so any other error leaves ForEach and the
            // remaining clients are not called.
            List<IAgentCompExtendedCallback> callbacks = base.MyCallbacks;
            callbacks.ForEach(PerformIsAliveAction);
            

            // A count of zero also lands here, so the trace shows when nobody received the signal.
            if (callbacks.Count != 1)
            {
                DbgOut(StringTable.GetString(4029) + callbacks.Count.ToString());
            }
        }

        public void Finished()
        {
            List<IAgentCompExtendedCallback> callbacks = base.MyCallbacks;
            callbacks.ForEach(PerformFinishedAction);
            

            if (callbacks.Count != 1)
            {
                DbgOut(StringTable.GetString(4060) + callbacks.Count.ToString());
            }
        }


        [Conditional("DEBUGOUT")]
        private void DbgOut(string s)
        {
            // These lines carry a string-table prefix, not a session ID as in the agent's own
            // trace.
            MTraceBase.Trace(StringTable.GetString(4093) + s);
        }
        #endregion


        #region TraceHelper functions Isalive, finished for callbacks
        /// <summary>
        /// Explicit implementations send state and priority changes to the base handler's versions.
        /// </summary>
        void IAgentBaseCallback.StateChanged(StateChange change)
        {
            base.StateChanged(change);
        }

        void IAgentBaseCallback.PrioChanged(PrioChange change)
        {
            base.PrioChanged(change);
        }

        void PerformIsAliveAction(IAgentCompExtendedCallback callback)
        {
            try
            {
                callback.IsAlive();
            }
            catch (CommunicationException exception)
            {
                // A client whose channel failed is only traced, so delivery to the others
                // continues.
                DbgOut(StringTable.GetString(4104) + exception.ToString());
            }
            catch (ObjectDisposedException exception)
            {
                DbgOut(StringTable.GetString(4104) + exception.ToString());
            }
            catch (TimeoutException exception)
            {
                DbgOut(StringTable.GetString(4104) + exception.ToString());
            }
        }

        void PerformFinishedAction(IAgentCompExtendedCallback callback)
        {
            try
            {
                callback.Finished();
            }
            catch (CommunicationException exception)
            {
                DbgOut(StringTable.GetString(4143) + exception.ToString());
            }
            catch (ObjectDisposedException exception)
            {
                DbgOut(StringTable.GetString(4143) + exception.ToString());
            }
            catch (TimeoutException exception)
            {
                DbgOut(StringTable.GetString(4143) + exception.ToString());
            }
        }
        #endregion
    }
}
