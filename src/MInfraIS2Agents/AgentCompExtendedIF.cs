/*
 * Serves the agent's WCF contract from one service instance for all clients and forwards every
 * operation to a single AgentBridge. Lifecycle calls first run the base class's matching check and
 * return its result unchanged when it is not OK; otherwise most record the caller's callback
 * channel with AddCallback, then hand the call to the bridge. Bridge failures are traced and
 * rethrown to the client, except in GetAlive, which reports a NIO state instead. OnDispose traces
 * an unexpected state, then closes and drops the bridge.
 */
#define DEBUGOUT
using System;
using System.Diagnostics;
using System.Text;
using System.ServiceModel;
using System.Management;


namespace MInfraIS2Agents
{
    using Fendavel.MSystemHlp;
    using MInfraIS2Agents;
    using Fendavel.MInfraIS2;
    using Fendavel.MInfraIS2.Info;
    using AppCore;
   
    /// <summary>
    /// With InstanceContextMode.Single the one instance, and so its one bridge, serves every
    /// session; under WCF's default concurrency mode, calls into it run one at a time.
    /// </summary>
    [ServiceBehavior(Namespace = "MInfraIS2AgentsBH", InstanceContextMode = InstanceContextMode.Single)]
    public sealed class AgentCompExtendedIF : AgentBase<IAgentCompExtended, IAgentCompExtendedCallback>, IAgentCompExtended
    {    
        /// <summary>
        /// Set to null by OnDispose; GetAlive is the one operation that checks for null and falls
        /// back to the base answer.
        /// </summary>
        AgentBridge m_oLocalDrivesChange;


        public AgentCompExtendedIF() : base(AgentType.BaseAgentCapability_ComputerExtended, false)
        {


            // The bridge receives this agent so it can read the short session ID for its own
            // traces.
            m_oLocalDrivesChange = new AgentBridge(this);

                               
        }   
        
        override protected ICallbackHandler<IAgentCompExtendedCallback> CreateCallbackInstance()
        {
            return new AgentCompExtendedCallbackHandler(this);
        }

        override protected void OnDispose()
        {                

            // Any state other than NIO at this point is written to the trace before closing.
            AgentState state = GetState().actState;
            if (state != AgentState.AgentState_NIO)
            {
                DbgOut(StringTable.GetString(3659) + state.ToString());
            }

            if (m_oLocalDrivesChange != null)
            {
                // The closing result is not acted on; the bridge is released right after either
                // way.
                m_oLocalDrivesChange.LocalMapDrivesIsClosing();
            }

            m_oLocalDrivesChange = null;
        }

        #region IAgentCompExtended implementations - Begin
        ///////////////////////////////////////////////////////////////
        // IAgentCompExtended implementations

        /// <summary>
        /// Set Prio state of agent to another state...
        /// </summary>
        /// <param name="prio"></param>
        public void ChangePrio(AgentPrio prio)
        {
            // Registering first puts this client among those reached by callbacks the change
            // raises; ChangePrio runs no state check before it.
            AddCallback();  // remember calling client

            try
            {
                // process prio change
                m_oLocalDrivesChange.ProcessLocalMapDrivesPrioChange(prio);
            }
            catch (Exception oEx)
            {
                DbgOut(oEx, StringTable.GetString(3700));
                // A bare throw keeps the original stack trace as the exception leaves the service
                // operation.
                throw;
            }
        }

        /// <summary>
        /// OCI Get Footprint
        /// </summary>
        /// <param name="label"></param>
        public Footprint GetFootprintTable(int label)
        {            
            AddCallback();  // remember calling client
            
            try
            {            
                return m_oLocalDrivesChange.LocalMapDrivesGetFootprintTable(label);                
            }
            catch (Exception oEx)
            {
                DbgOut(oEx, StringTable.GetString(3721)); 
                throw;
            }
        }


        /// <summary>        
        /// Frist Call to start worker, confuguring
        /// </summary>
        public AgentReturn Init()
        {
            AgentReturn ar = CheckInit();
            // When CheckInit refuses, its code goes back to the client and the caller is not
            // registered.
            if (ar == AgentReturn.OK)
            {
                AddCallback();  // remember calling client
                try
                {                            
                    // Opening starts after the caller is registered, so callbacks raised
                    // while opening can reach it.
                    return m_oLocalDrivesChange.LocalMapDrivesIsOpening();
                }

                catch (Exception ex)
                {
                    DbgOut(ex, StringTable.GetString(3756));
                    throw;
                }
                
            }
            else
            {
                // return error   

                return ar;
            }
        }

        /// <summary>
        /// Free all ressources, close all
        /// </summary>
        public AgentReturn Cleanup()
        {
            AgentReturn ar = CheckCleanup();
            if (ar == AgentReturn.OK)
            {
                // Check done fine, we have a clean state, now doing our Work...
                // no AddCallback() here, since we close all
                try
                {
                    
                    return m_oLocalDrivesChange.LocalMapDrivesIsClosing();                        

                }
                catch (Exception ex)
                {
                    DbgOut(ex, StringTable.GetString(3765));
                    throw;
                }                            
            }
            else
                return ar;
        }

        public AgentReturn Pause()
        {
            AgentReturn ar = CheckPause();
            if (ar == AgentReturn.OK)
            {
                // Check done fine, we have a clean state, now doing our Work...
                try
                {
                    // Unlike Resume and Abort, Pause does not register the caller before handing
                    // off.
                    return m_oLocalDrivesChange.LocalMapDrivesIsPausing();
                }
                catch (Exception ex)
                {
                    DbgOut(ex, StringTable.GetString(3780));
                    throw;
                }         
            }
            else
                return ar; // Check results      
        }

        public AgentReturn Resume()
        {
            // A refused resume returns the check's code without registering the caller.
            AgentReturn ar = CheckResume();

            if (ar == AgentReturn.OK)
            {
                AddCallback();  // remember calling client
                // Check done fine, we have a clean state, now doing our Work...
                try
                {
                    return m_oLocalDrivesChange.LocalMapDrivesIsResuming();
                }
                catch (Exception ex)
                {
                    DbgOut(ex, StringTable.GetString(3791));
                    throw;
                }                            

            }
            else
                return ar; // Check results            
        }

        public AgentReturn Abort()
        {
            AgentReturn ar = CheckAbort();

            if (ar == AgentReturn.OK)
            {
                // Check done fine, we have a clean state, now doing our Work...
                AddCallback();  // remember calling client
                try
                {
                    return m_oLocalDrivesChange.LocalMapDrivesIsAborting();
                }
                catch (Exception ex)
                {
                    DbgOut(ex, StringTable.GetString(3804));
                    throw;
                }                
            }
            else
                return ar; // Check results
        }

        public override StateChange GetAlive(bool WithCallback)
        {
            // Starts null so the final trace can tell when neither the bridge nor the base
            // produced a state.
            StateChange oStateChange = null;
            DbgOut(StringTable.GetString(3815) + WithCallback.ToString());

            try 
            {
                // AddCallback sits inside the try, so a failure there also ends in the NIO
                // answer rather than a fault.
                AddCallback();
                if(m_oLocalDrivesChange != null)
                    oStateChange = m_oLocalDrivesChange.LocalMapDrivesGetAliveAgent(WithCallback);                            
                else
                    oStateChange = base.GetAlive(WithCallback);
            }
            catch(Exception ex)
            {
                // Any exception is swallowed here: the client gets a fresh StateChange set
                // to NIO instead of an error.
                DbgOut(ex, StringTable.GetString(3840));
                oStateChange = new StateChange();                        
                oStateChange.actState = AgentState.AgentState_NIO;    // Default Ziel
            }
            // Traces the outcome, with a separate message when the state is null.
            DbgOut(StringTable.GetString(3857) + (oStateChange == null ? StringTable.GetString(3882) : oStateChange.ToString()));            

            return oStateChange;
        }


        public AgentReturn StartWatching(int TimerIntervall)
        {
            // The interval is forwarded to the bridge as given once CheckStartXXX returns OK.
            AgentReturn ar = CheckStartXXX();
            if (ar == AgentReturn.OK)
            {
                try
                {
                    AddCallback();
                    return m_oLocalDrivesChange.LocalMapDrivesStartWatching(TimerIntervall);
                }
                catch (Exception ex)
                {
                    DbgOut(ex, StringTable.GetString(3895));
                    throw;
                }
                
            }
            else
            {
                return ar;
            }
        }


        //---------------------------------------------------
        public void ForceShareListRefresh()
        {
            // No state check runs before a forced refresh; the bridge is asked whatever the
            // agent's state.
            try
            {
                AddCallback();
                m_oLocalDrivesChange.LocalNetSharesForceListRefresh();
            }
            catch (Exception ex)
            {
                DbgOut(ex, StringTable.GetString(3922));
                throw;
            }
        }
        



        //---------------------------------------------------
        public void ForceDrivesListRefresh()
        {
            try
            {
                AddCallback();
                m_oLocalDrivesChange.LocalMappedDrivesForceListRefresh();
            }
            catch (Exception ex)
            {
                DbgOut(ex, StringTable.GetString(3965));
                throw;
            }
        }             


        #endregion


        #region debugging utility functions
        ///////////////////////////////////////////////////////////////
        // Helper Functions

        void DbgOut(Exception ex, string msg)
        {
            // Puts the message first and the full exception text, stack trace included, on the
            // next line.
            string errMessage = StringTable.GetString(3625) + msg + StringTable.GetString(3652) + Environment.NewLine + ex.ToString();
            this.DbgOut(errMessage);
        }


        /// <summary>
        /// Calls to this overload are removed at compile time in any file that does not define
        /// DEBUGOUT, together with the evaluation of their arguments.
        /// </summary>
        [Conditional("DEBUGOUT")]
        void DbgOut(string s)
        {             
             // Prefixes each line with the short session ID so traces from different clients can
             // be told apart.
             MTraceBase.Trace(string.Format(StringTable.GetString(4010), GetShortSessionID(), s));
        }
        #endregion

        #region IAgentBase implemantations - USE NOT AS OLD IAgentBaseNewInterface - Begin
        ///////////////////////////////////////////////////////////////
        // IAgentBase implementations

        void IAgentBase.EnableTracing()
        {
            // Explicit implementations route calls made through IAgentBase to the base class
            // versions.
            base.EnableTracing();
        }

        CapabilitiesFlags IAgentBase.GetCapabilities()
        {
            return base.GetCapabilities();
        }

        #endregion
       
    }
}
