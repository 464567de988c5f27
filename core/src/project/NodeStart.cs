/*
 * Marks the start of a design: running it pushes an onset event for itself, and setup appends an
 * always-true action that exits through 0, so control moves on at once. It needs no project setup
 * and refuses to be copied into an experiment.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using d = core.project;
using c = core.system;
using u = core.util;
using core.presentation;

namespace core.project
{
    [DataContract(Namespace = "braralio")]
    public class NodeStart : Node
    {
        public NodeStart() : base("Start") { }

        public override void initProject(Project p) { }

        public override void clear() { }

        public override void setupConditionalActions(IExperimentExecutor executor)
        {
            base.setupConditionalActions(executor);
            // Added after any serialized actions, so those come earlier in the list; ConditionTrue
            // makes this exit apply in every case.
            _liveConditionalActions.Add(new ConditionalAction(
                                    new ConditionTrue(),
                                    new ActionExit(0)));
        }

        public override void run(IExperimentExecutor executor, IPresentation presentation, IExperimentRecorder recorder)
        {
            executor.pushEvents(new EventOnset(this));
        }

        protected override Node cloneSubClass()
        {
            return new NodeStart();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override Node copySubClassFor(ExperimentSetup experiment)
        {
            // Start nodes are not expected here; the throw stops the method without returning a
            // node.
            u::Assert.fail("There should be no Start-type nodes remaining in a running experiment.");
            throw new InvalidOperationException();
        }
    }
}
