using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.Plugins.Applications;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Tests.Part050;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using Xunit;

namespace SelroLia.DOCs.Tests.Part054
{
    // 054's job in the event service's system session, on the setup's Procedures and Processes
    // references: a business procedure made through 054's API (begin, work and end states joined by
    // branches) creates its process through its CreateProcess event, whose system handler checks
    // the start rules, generates the process and starts it: the dispatcher registers the start as
    // the session user's server task.
    public class ProcessStartTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        readonly ServerConnection _connection;

        public ProcessStartTests(SessionRulesTests.SystemSession session)
        {
            _connection = session.Connection;
            new AssemblyLoader(ApplicationsManager.GetSystemApplicationsModels()
                .Single(a => a.AssemblyPath == "SelroLia.DOCs.Model.Processes.dll").AssemblyPath).LoadAssembly();
        }

        [Fact]
        public void ABusinessProcedureCreatesItsProcessThroughItsEventAndStartsIt()
        {
            // The system session holds every licence id, the processes licence among them.
            Assert.True(_connection.HasLicense(LicenseFunction.RunProcesses));
            var procedures = new ProceduresReference(_connection);
            var procedure = (BusinessProcedureReferenceObject)procedures.CreateReferenceObject(procedures.Classes.BusinessProcedure);
            procedure.Name.Value = "Review";
            var states = new[] { StateTypes.Keys.Begin, StateTypes.Keys.Work, StateTypes.Keys.End }.Select(procedure.CreateState).ToArray();
            states[0].AddBranch(states[1]).EndChanges();
            states[1].AddBranch(states[2]).EndChanges();
            foreach (var state in states)
                state.EndChanges();
            procedure.EndChanges();

            var saved = (BusinessProcedureReferenceObject)new ProceduresReference(_connection).Find(procedure.Id);
            Assert.True(saved.CreateProcess(new CreateWorkflowContext(saved) { ProcessName = "Review of the drawing" }));

            // Saved in the processes reference, of the procedure's process class, with its name and
            // procedure, not run yet; its start waits as a server task for the event service.
            var process = ((IEnumerable<ReferenceObject>)new ProcessesReference(_connection).Objects).Cast<ProcessReferenceObject>()
                .Single(p => p.StorageProcedure.Guid == procedure.Guid);
            Assert.Equal(ProcessesClasses.Process, process.Class.Guid);
            Assert.Equal("Review of the drawing", process.Name.Value);
            Assert.Equal(ProcessReferenceObject.StatusTypes.Running, process.StatusType);
            Assert.IsType<RunProcessTaskAction>(Assert.Single(new ProcessServerTaskManager(_connection).GetTasks(process.Guid)).Action);
        }

        // The filter of the actions processes wait for on objects (ActiveActionsReference.GetFilterInstance)
        // goes from an active action through its process link, seen from the active action's side,
        // to the process's status and on through its procedure to the states' class.
        [Fact]
        public void TheWaitingActionsFilterGoesFromAnActiveActionThroughItsProcessToTheProcedureStates()
        {
            var filter = ActiveActionsReference.GetFilterInstance(_connection);
            Assert.Equal(2, filter.Terms.Count);
        }

        // The way on from a step, as the start task's state handlers take it: a procedure whose
        // single branch leads from its begin to its end state is saved with the branch's place in
        // its ordered list and read back; the begin state offers the branch to an active action
        // (StateObject.GetAvailableBranches), and the end state, read anew, finds on the server the
        // branch that leads into it (IsInBranch, a search through the states' branches list).
        [Fact]
        public void TheBeginStateOffersItsBranchAndTheEndStateFindsItOnTheServer()
        {
            var procedures = new ProceduresReference(_connection);
            var procedure = (BusinessProcedureReferenceObject)procedures.CreateReferenceObject(procedures.Classes.BusinessProcedure);
            procedure.Name.Value = "Review";
            StateObject begin = procedure.CreateState(StateTypes.Keys.Begin), end = procedure.CreateState(StateTypes.Keys.End);
            var branch = begin.AddBranch(end);
            branch.Condition.Value = true;
            branch.EndChanges();
            begin.EndChanges();
            end.EndChanges();
            procedure.EndChanges();

            var saved = (BusinessProcedureReferenceObject)new ProceduresReference(_connection).Find(procedure.Id);
            var activeActions = new ActiveActionsReference(_connection);
            var offered = saved.ProcedureStates.Single(state => state.Class.Guid == StateTypes.Keys.Begin)
                .GetAvailableBranches(activeActions.CreateReferenceObject(activeActions.Classes.ActiveAction));
            Assert.Equal(branch.Guid, Assert.Single(offered).Guid);

            var savedEnd = ((BusinessProcedureReferenceObject)new ProceduresReference(_connection).Find(procedure.Id)).ProcedureStates
                .Single(state => state.Class.Guid == StateTypes.Keys.End);
            Assert.True(savedEnd.IsInBranch(branch.Guid));
        }

        // The completion's delete of a step's active action (ActiveActionManager.TryDelete deletes it
        // so): the server's delete reads the record's key, state and recycle-bin flag and removes it.
        [Fact]
        public void AnActiveActionIsDeletedOnTheServerAsTheCompletionDeletesIt()
        {
            var activeActions = new ActiveActionsReference(_connection);
            var activeAction = (ActiveActionReferenceObject)activeActions.CreateReferenceObject(activeActions.Classes.ActiveAction);
            activeAction.EndChanges();
            Assert.NotNull(new ActiveActionsReference(_connection).Find(activeAction.Id));

            activeAction.Delete();
            Assert.Null(new ActiveActionsReference(_connection).Find(activeAction.Id));
        }

        // The linear start's rule (RulesManager.RunLinearRules, which the event context adds to a
        // start) on a procedure read back from the server: its states list comes back with it, and
        // a procedure without a work state is refused, one with a work state is not.
        [Fact]
        public void TheLinearStartRuleRefusesAProcedureWithoutAWorkState()
        {
            foreach (var withWork in new[] { false, true })
            {
                var procedures = new ProceduresReference(_connection);
                var procedure = (BusinessProcedureReferenceObject)procedures.CreateReferenceObject(procedures.Classes.BusinessProcedure);
                procedure.Name.Value = "Review";
                var states = withWork ? new[] { StateTypes.Keys.Begin, StateTypes.Keys.Work, StateTypes.Keys.End } : new[] { StateTypes.Keys.Begin, StateTypes.Keys.End };
                foreach (Guid state in states)
                    procedure.CreateState(state).EndChanges();
                procedure.EndChanges();

                var saved = (BusinessProcedureReferenceObject)new ProceduresReference(_connection).Find(procedure.Id);
                Assert.Equal(states, saved.ProcedureStates.Select(state => state.Class.Guid).OrderBy(guid => Array.IndexOf(states, guid)));

                var broken = RulesManager.CheckRules(RulesManager.RunLinearRules, new CreateWorkflowContext(saved));
                if (withWork)
                    Assert.Empty(broken);
                else
                    Assert.IsType<ProcedureAnyWorksRule>(Assert.Single(broken).Key);
            }
        }

        // The start event's data (as CreateWorkflowContext.RaiseEnterStartEvent makes it) reads
        // the process name from its context when asked, as the start macros' GetProcessName do.
        [Fact]
        public void TheStartEventDataReadsTheProcessNameFromItsContext()
        {
            var procedures = new ProceduresReference(_connection);
            var procedure = (BusinessProcedureReferenceObject)procedures.CreateReferenceObject(procedures.Classes.BusinessProcedure);
            procedure.Name.Value = "Review";
            foreach (Guid state in new[] { StateTypes.Keys.Begin, StateTypes.Keys.Work, StateTypes.Keys.End })
                procedure.CreateState(state).EndChanges();
            procedure.EndChanges();

            var saved = (BusinessProcedureReferenceObject)new ProceduresReference(_connection).Find(procedure.Id);
            using (var data = new StartingBusinessProcessContextData(new CreateWorkflowContext(saved) { ProcessName = "Review of the drawing" }))
                Assert.Equal("Review of the drawing", data.ProcessName);
        }
    }
}
