/*
 * Holds the static state for two parallel watchers, one for mapped drives and one for network
 * shares. Each keeps an active flag, a worker thread slot, an AgentBridge, the last agent return,
 * wait events, a timer table, and a WMI scope and query whose texts come from the string table.
 * Each publishes its latest list through a static event whose arguments wrap that list.
 */
namespace AppCore
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    
    using System.Management;
    using System.ServiceModel;
    
    using Fendavel.MSystemHlp;
    using Fendavel.MInfraIS2;
    using MInfraIS2Agents;
    using Fendavel.MInfraIS2.Info;
    



    // Class AgentCompExtended Drives Impl - Begin


    internal static class MappedDriveWatcher
    {         
        //-------------------------------------------
        static bool      bWatchActive;                
        /// <summary>
        /// Stays null until a watch thread is assigned; being static, it is one slot per
        /// application domain.
        /// </summary>
        static Thread threadRegLocalDrivesMapping = null;
        static AgentBridge bridgeLocalDrivesMapping = null;
        static int iLatestWatchAgentReturn = 0;
        static AutoResetEvent[] aEvents = null;
        static AutoResetEvent eventWatcher = null;
        static AutoResetEvent eventEnd = null;
        /// <summary>
        /// The value 5 is the last valid index of the six-entry iObjectTimer table below.
        /// </summary>
        static int iObjectInterval = 5;
        static int[] iObjectTimer = { 0, 10 * 1000, 15 * 1000, 20 * 1000, 33 * 1000, 45 * 1000 };
       
        /// <summary>
        /// Both WMI objects are built when the class is first touched, so a failure while creating
        /// them surfaces as a TypeInitializationException on that first use.
        /// </summary>
        static ManagementScope oManScopeMIOBRoot = new ManagementScope(StringTable.GetString(1089));
        static ObjectQuery oQueryLocalDrivesMapping = new ObjectQuery(StringTable.GetString(1112));       

        internal sealed class MappedDrivesChangedEventArgs : EventArgs 
        {
            /// <summary>
            /// Keeps the caller's list reference itself, so handlers and the raiser share one list
            /// object.
            /// </summary>
            internal List<Fendavel.MInfraIS2.Info.Local_Mapped_Drive> drives;
            internal MappedDrivesChangedEventArgs(List<Fendavel.MInfraIS2.Info.Local_Mapped_Drive> olocalDrivesMapped)
            { drives = olocalDrivesMapped; }
        }


        /// <summary>
        /// Being static, the event keeps its subscribers reachable until they unsubscribe.
        /// </summary>
        internal static event GenericEventHandler<MappedDrivesChangedEventArgs> MappedDrivesChanged;

        /// <summary>
        /// Subscribes the bridge and starts the thread, which reads at once; an interval outside
        /// iObjectTimer throws before anything changes.
        /// </summary>
        internal static void Start(AgentBridge oBridge, int iInterval)
        {
            if (iInterval < 0 || iInterval >= iObjectTimer.Length)
            {
                throw new ArgumentOutOfRangeException("iInterval");
            }
            iObjectInterval = iInterval;
            bridgeLocalDrivesMapping = oBridge;
            bWatchActive = true;
            MappedDrivesChanged += oBridge.OnMappedDrivesChanged;
            eventWatcher = new AutoResetEvent(false);
            eventEnd = new AutoResetEvent(false);
            aEvents = new AutoResetEvent[] { eventEnd, eventWatcher };
            threadRegLocalDrivesMapping = new Thread(WatchLocalDrivesMapping);
            threadRegLocalDrivesMapping.IsBackground = true;
            threadRegLocalDrivesMapping.Start();
        }

        internal static void SetActive(bool bActive)
        {
            bWatchActive = bActive;
            Refresh();
        }

        internal static void Refresh()
        {
            if (eventWatcher != null)
            {
                eventWatcher.Set();
            }
        }

        internal static void Stop()
        {
            if (threadRegLocalDrivesMapping != null)
            {
                eventEnd.Set();
                threadRegLocalDrivesMapping.Join();
                threadRegLocalDrivesMapping = null;
                MappedDrivesChanged -= bridgeLocalDrivesMapping.OnMappedDrivesChanged;
                bridgeLocalDrivesMapping = null;
            }
        }

        static void WatchLocalDrivesMapping()
        {
            do
            {
                if (bWatchActive)
                {
                    try
                    {
                        var lDrives = new List<Local_Mapped_Drive>();
                        foreach (ManagementObject oDrive in new ManagementObjectSearcher(oManScopeMIOBRoot, oQueryLocalDrivesMapping).Get())
                        {
                            lDrives.Add(new Local_Mapped_Drive { Name = (string)oDrive["Name"], ProviderName = (string)oDrive["ProviderName"] });
                        }
                        MappedDrivesChanged(bridgeLocalDrivesMapping, new MappedDrivesChangedEventArgs(lDrives));
                        iLatestWatchAgentReturn = (int)AgentReturn.OK;
                    }
                    catch (Exception oEx)
                    {
                        iLatestWatchAgentReturn = (int)AgentReturn.Failed;
                        MTraceBase.Trace(oEx.ToString());
                    }
                }
            }
            while (WaitHandle.WaitAny(aEvents, iObjectTimer[iObjectInterval]) != 0);
        }


    }
    // Class AgentCompExtended Drives Impl - End

    // Class AgentCompExtended Shares Impl - Begin
    

    internal static class ShareWatcher
    {
        //-------------------------------------------
        static bool bWatchActive;                
        static Thread threadRegLocalNetSharesMapping = null;
        static AgentBridge bridgeLocalNetSharesMapping = null;
        static int iLatestWatchAgentReturn = 0;
        static AutoResetEvent[] aEvents = null;
        static AutoResetEvent eventWatcher = null;
        static AutoResetEvent eventEnd = null;
        static int iObjectInterval = 5;
        static int[] iObjectTimer = { 0, 10 * 1000, 15 * 1000, 20 * 1000, 33 * 1000, 45 * 1000 };
       
        static ObjectQuery oQueryLocalNetSharesMapping = new ObjectQuery(StringTable.GetString(2392));
        static ManagementScope oManScopeMIOBRoot = new ManagementScope(StringTable.GetString(2103));
        



        internal sealed class SharesChangedEventArgs : EventArgs 
        {
            internal List<Fendavel.MInfraIS2.Info.Local_Share> shares;

            internal SharesChangedEventArgs(List<Fendavel.MInfraIS2.Info.Local_Share> olocalNetSharesMapped)
            {
                shares = olocalNetSharesMapped;
            }
        }


        /// <summary>
        /// Carries share lists the same way MappedDrivesChanged carries drive lists.
        /// </summary>
        internal static event GenericEventHandler<SharesChangedEventArgs> SharesChanged;

        internal static void Start(AgentBridge oBridge, int iInterval)
        {
            if (iInterval < 0 || iInterval >= iObjectTimer.Length)
            {
                throw new ArgumentOutOfRangeException("iInterval");
            }
            iObjectInterval = iInterval;
            bridgeLocalNetSharesMapping = oBridge;
            bWatchActive = true;
            SharesChanged += oBridge.OnSharesChanged;
            eventWatcher = new AutoResetEvent(false);
            eventEnd = new AutoResetEvent(false);
            aEvents = new AutoResetEvent[] { eventEnd, eventWatcher };
            threadRegLocalNetSharesMapping = new Thread(WatchLocalNetSharesMapping);
            threadRegLocalNetSharesMapping.IsBackground = true;
            threadRegLocalNetSharesMapping.Start();
        }

        internal static void SetActive(bool bActive)
        {
            bWatchActive = bActive;
            Refresh();
        }

        internal static void Refresh()
        {
            if (eventWatcher != null)
            {
                eventWatcher.Set();
            }
        }

        internal static void Stop()
        {
            if (threadRegLocalNetSharesMapping != null)
            {
                eventEnd.Set();
                threadRegLocalNetSharesMapping.Join();
                threadRegLocalNetSharesMapping = null;
                SharesChanged -= bridgeLocalNetSharesMapping.OnSharesChanged;
                bridgeLocalNetSharesMapping = null;
            }
        }

        static void WatchLocalNetSharesMapping()
        {
            do
            {
                if (bWatchActive)
                {
                    try
                    {
                        var lShares = new List<Local_Share>();
                        foreach (ManagementObject oShare in new ManagementObjectSearcher(oManScopeMIOBRoot, oQueryLocalNetSharesMapping).Get())
                        {
                            lShares.Add(new Local_Share { Name = (string)oShare["Name"], Path = (string)oShare["Path"] });
                        }
                        SharesChanged(bridgeLocalNetSharesMapping, new SharesChangedEventArgs(lShares));
                        iLatestWatchAgentReturn = (int)AgentReturn.OK;
                    }
                    catch (Exception oEx)
                    {
                        iLatestWatchAgentReturn = (int)AgentReturn.Failed;
                        MTraceBase.Trace(oEx.ToString());
                    }
                }
            }
            while (WaitHandle.WaitAny(aEvents, iObjectTimer[iObjectInterval]) != 0);
        }
    }


    // Class AgentCompExtended Shares Impl - End
    
    
}
