/*
 * Each job of the agent through a ServiceHost built as the host example builds it. The watchers and
 * the MIOB database are static, so every test lives in this one class, one collection.
 */
namespace MInfraIS2Agents.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceModel;

    using Fendavel.MInfraIS2;
    using Fendavel.MInfraIS2.Info;
    using Xunit;

    /// <summary>
    /// The MIOB label keeps rising across tests, so tests compare labels they read themselves and
    /// never fixed numbers.
    /// </summary>
    public class AgentTests
    {
        const string sDrives = "#1112";
        const string sShares = "#2392";

        static CMIOB_ComputerExtended Record(Footprint oFootprint)
        {
            // Fails unless the table holds exactly one object, then casts it. The stub store keeps
            // one record per type.
            return (CMIOB_ComputerExtended)Assert.Single(oFootprint.Table);
        }

        /// <summary>
        /// Inits and starts watching with two drives and two shares, and waits for both passes.
        /// </summary>
        static IAgentCompExtended StartWatching(AgentSession oSession, CallbackRecorder oCallback)
        {
            // The files are written before connecting so that the first watching pass reads them.
            // In C# source, "\\\\srv\\x" is the text \\srv\x.
            AgentSession.WriteWmi(sDrives, "Name=X:\tProviderName=\\\\srv\\x", "Name=Y:\tProviderName=\\\\srv\\y");
            AgentSession.WriteWmi(sShares, "Name=pub\tPath=C:\\pub", "Name=data\tPath=D:\\data");
            IAgentCompExtended oClient = oSession.Connect(oCallback);
            Assert.Equal(AgentReturn.OK, oClient.Init());
            Assert.Equal(AgentReturn.OK, oClient.StartWatching(1));
            // Finished names no list, so only the count of two tells the drive pass and the share
            // pass apart.
            Assert.True(oCallback.WaitFor("Finished"));
            Assert.True(oCallback.WaitFor("Finished"));
            return oClient;
        }

        [Fact]
        public void Init_OpensBridgeAndSendsStateChanged()
        {
            using (var oSession = new AgentSession())
            {
                var oCallback = new CallbackRecorder();
                Assert.Equal(AgentReturn.OK, oSession.Connect(oCallback).Init());
                Assert.True(oCallback.WaitFor("StateChanged AgentState_Init"));
            }
        }

        [Fact]
        public void CallsOutOfState_ReturnWrongState()
        {
            using (var oSession = new AgentSession())
            {
                IAgentCompExtended oClient = oSession.Connect(new CallbackRecorder());
                // Before Init, both state-checked calls are expected to return WrongState. The
                // refresh has no return value and must not fault.
                Assert.Equal(AgentReturn.WrongState, oClient.Cleanup());
                Assert.Equal(AgentReturn.WrongState, oClient.StartWatching(1));
                oClient.ForceDrivesListRefresh();
                Assert.Equal(AgentReturn.OK, oClient.Init());
                // In the Init state, a second Init, Pause, Resume and Abort are all refused. The
                // final GetAlive shows that refused calls left the state unchanged.
                Assert.Equal(AgentReturn.WrongState, oClient.Init());
                Assert.Equal(AgentReturn.WrongState, oClient.Pause());
                Assert.Equal(AgentReturn.WrongState, oClient.Resume());
                Assert.Equal(AgentReturn.WrongState, oClient.Abort());
                Assert.Equal(AgentState.AgentState_Init, oClient.GetAlive(false).actState);
            }
        }

        [Fact]
        public void ChangePrio_SendsPrioChanged()
        {
            using (var oSession = new AgentSession())
            {
                var oCallback = new CallbackRecorder();
                oSession.Connect(oCallback).ChangePrio(AgentPrio.AgentPrio_High);
                Assert.True(oCallback.WaitFor("PrioChanged AgentPrio_High"));
            }
        }

        [Fact]
        public void GetAlive_SendsIsAliveOnlyWhenAsked()
        {
            using (var oSession = new AgentSession())
            {
                var oCallback = new CallbackRecorder();
                IAgentCompExtended oClient = oSession.Connect(oCallback);
                Assert.Equal(AgentState.AgentState_NIO, oClient.GetAlive(false).actState);
                // The 500 ms negative wait checks that GetAlive(false) sends no IsAlive callback.
                Assert.False(oCallback.WaitFor("IsAlive", 500));
                oClient.Init();
                Assert.Equal(AgentState.AgentState_Init, oClient.GetAlive(true).actState);
                Assert.True(oCallback.WaitFor("IsAlive"));
            }
        }

        [Fact]
        public void EnableTracing_WritesAgentTraceToConsole()
        {
            // The output is redirected before the session exists, so a console trace listener
            // added by EnableTracing writes into oOutput. The finally block restores the real
            // console for later tests.
            TextWriter oConsole = Console.Out;
            var oOutput = new StringWriter();
            Console.SetOut(oOutput);
            try
            {
                using (var oSession = new AgentSession())
                {
                    IAgentCompExtended oClient = oSession.Connect(new CallbackRecorder());
                    oClient.EnableTracing();
                    oClient.GetAlive(false);
                }
            }
            finally
            {
                Console.SetOut(oConsole);
            }
            // The test looks only for this marker in the captured output.
            Assert.Contains("#4010", oOutput.ToString());
        }

        [Fact]
        public void GetCapabilities_ReportsAgentType()
        {
            using (var oSession = new AgentSession())
            {
                // The base class casts its AgentType to CapabilitiesFlags, and ComputerExtended is
                // defined from the same AgentType value, so the two compare equal.
                Assert.Equal(CapabilitiesFlags.ComputerExtended, oSession.Connect(new CallbackRecorder()).GetCapabilities());
            }
        }

        [Fact]
        public void AbortAndCleanup_TakeStateBackAndStopWatchers()
        {
            using (var oSession = new AgentSession())
            {
                var oCallback = new CallbackRecorder();
                IAgentCompExtended oClient = StartWatching(oSession, oCallback);
                // Abort from the Run state is expected to go back to Init, which lets
                // StartWatching succeed again. Cleanup then goes back to NIO.
                Assert.Equal(AgentReturn.OK, oClient.Abort());
                Assert.True(oCallback.WaitFor("StateChanged AgentState_Init"));
                Assert.Equal(AgentReturn.OK, oClient.StartWatching(1));
                Assert.True(oCallback.WaitFor("Finished"));
                Assert.Equal(AgentReturn.OK, oClient.Cleanup());
                Assert.True(oCallback.WaitFor("StateChanged AgentState_NIO"));
                // Label 0 is used only to read the current label. After Cleanup, forced refreshes
                // must neither send Finished nor change the store, so the label stays the same.
                int iLabel = oClient.GetFootprintTable(0).Label;
                oClient.ForceDrivesListRefresh();
                oClient.ForceShareListRefresh();
                Assert.False(oCallback.WaitFor("Finished", 500));
                Assert.Equal(iLabel, oClient.GetFootprintTable(0).Label);
            }
        }

        [Fact]
        public void Dispose_TracesStateOtherThanNIOAndClosesBridge()
        {
            // The listener is added to the global trace listeners for the whole test and is
            // removed in finally so that later tests do not write into it.
            var oTrace = new StringWriter();
            var oListener = new TextWriterTraceListener(oTrace);
            Trace.Listeners.Add(oListener);
            AgentSession oSession;
            try
            {
                // Assigning the outer variable in the using statement keeps the last session
                // reachable after disposal, so the agent's state can be read at the end.
                using (oSession = new AgentSession())
                {
                    oSession.Connect(new CallbackRecorder()).GetCapabilities();
                }
                // A session that never left NIO is expected to trace no marker when disposed.
                Assert.DoesNotContain("#4010", oTrace.ToString());
                using (oSession = new AgentSession())
                {
                    oSession.Connect(new CallbackRecorder()).Init();
                }
            }
            finally
            {
                Trace.Listeners.Remove(oListener);
            }
            Assert.Contains("#4010", oTrace.ToString());
            // After disposal, the agent is expected to be back in NIO.
            Assert.Equal(AgentState.AgentState_NIO, oSession.Agent.GetState().actState);
        }

        [Fact]
        public void StartWatching_RecordsBothListsInFootprint()
        {
            using (var oSession = new AgentSession())
            {
                IAgentCompExtended oClient = StartWatching(oSession, new CallbackRecorder());
                // The stub returns its records whenever the label asked for is below the current
                // one, and 0 is below any label after a change. For example, with a current label
                // of 5, asking for 0 returns the records and asking for 5 returns an empty table.
                Footprint oFootprint = oClient.GetFootprintTable(0);
                CMIOB_ComputerExtended oRecord = Record(oFootprint);
                Assert.Equal(new[] { "X:", "Y:" }, oRecord.MappedDrives.ConvertAll(oDrive => oDrive.Name));
                Assert.Equal("\\\\srv\\y", oRecord.MappedDrives[1].ProviderName);
                Assert.Equal(new[] { "C:\\pub", "D:\\data" }, oRecord.Shares.ConvertAll(oShare => oShare.Path));
                // Asking with the current label, with no change in between, gives the same label
                // and an empty table.
                Footprint oCurrent = oClient.GetFootprintTable(oFootprint.Label);
                Assert.Equal(oFootprint.Label, oCurrent.Label);
                Assert.Empty(oCurrent.Table);
            }
        }

        [Fact]
        public void ForceRefresh_ReadsThatListAgain()
        {
            using (var oSession = new AgentSession())
            {
                var oCallback = new CallbackRecorder();
                IAgentCompExtended oClient = StartWatching(oSession, oCallback);
                // The label is taken before the forced refresh, so asking with it afterwards
                // returns the updated records.
                int iLabel = oClient.GetFootprintTable(0).Label;
                AgentSession.WriteWmi(sDrives, "Name=X:", "Name=Y:", "Name=Z:");
                oClient.ForceDrivesListRefresh();
                Assert.True(oCallback.WaitFor("Finished"));
                Footprint oFootprint = oClient.GetFootprintTable(iLabel);
                Assert.Equal(3, Record(oFootprint).MappedDrives.Count);
                // A drives refresh rereads only the drive list. The two shares from the first pass
                // stay in the record.
                Assert.Equal(2, Record(oFootprint).Shares.Count);
                // These lines have no Path, so only the count of shares is checked.
                AgentSession.WriteWmi(sShares, "Name=a", "Name=b", "Name=c");
                oClient.ForceShareListRefresh();
                Assert.True(oCallback.WaitFor("Finished"));
                Assert.Equal(3, Record(oClient.GetFootprintTable(oFootprint.Label)).Shares.Count);
            }
        }

        [Fact]
        public void Pause_RecordsNothingUntilResume()
        {
            using (var oSession = new AgentSession())
            {
                var oCallback = new CallbackRecorder();
                IAgentCompExtended oClient = StartWatching(oSession, oCallback);
                Assert.Equal(AgentReturn.OK, oClient.Pause());
                // During Pause, a forced refresh is expected to write nothing. The table for the
                // label read before the refresh therefore stays empty.
                int iLabel = oClient.GetFootprintTable(0).Label;
                AgentSession.WriteWmi(sDrives, "Name=Z:");
                oClient.ForceDrivesListRefresh();
                Assert.False(oCallback.WaitFor("Finished", 500));
                Assert.Empty(oClient.GetFootprintTable(iLabel).Table);
                Assert.Equal(AgentReturn.OK, oClient.Resume());
                // Two Finished callbacks are expected after Resume, and only then does the drive
                // list show the new file with its single drive Z:.
                Assert.True(oCallback.WaitFor("Finished"));
                Assert.True(oCallback.WaitFor("Finished"));
                Assert.Equal("Z:", Assert.Single(Record(oClient.GetFootprintTable(iLabel)).MappedDrives).Name);
            }
        }

        [Fact]
        public void StartWatching_IntervalOutsideTimerTable_FaultsAndKeepsState()
        {
            using (var oSession = new AgentSession())
            {
                var oCallback = new CallbackRecorder();
                IAgentCompExtended oClient = oSession.Connect(oCallback);
                oClient.Init();
                // Interval 9 is expected to fault the call. The checks that follow go through a
                // second client and show the agent is still in Init and can still start watching.
                Assert.ThrowsAny<FaultException>(() => oClient.StartWatching(9));
                IAgentCompExtended oOther = oSession.Connect(new CallbackRecorder());
                Assert.Equal(AgentState.AgentState_Init, oOther.GetAlive(false).actState);
                Assert.Equal(AgentReturn.OK, oOther.StartWatching(1));
            }
        }

        [Fact]
        public void Finished_ReachesClientsAfterOneIsAborted()
        {
            using (var oSession = new AgentSession())
            {
                var oCallback = new CallbackRecorder();
                IAgentCompExtended oFirst = StartWatching(oSession, new CallbackRecorder());
                IAgentCompExtended oSecond = oSession.Connect(oCallback);
                // This is the second client's first call, which opens its session before the first
                // client goes away.
                oSecond.GetAlive(false);
                ((ICommunicationObject)oFirst).Abort();
                oSecond.ForceDrivesListRefresh();
                Assert.True(oCallback.WaitFor("Finished"));
            }
        }
    }
}
