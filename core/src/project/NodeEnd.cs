/*
 * Marks the end of a design: running it asks the executor to finalize gracefully, it needs no
 * project setup and keeps only its serialized conditional actions, and it refuses to be copied
 * into an experiment.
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
    public class NodeEnd : Node
    {
        public NodeEnd() : base("End") { }

        public override void initProject(Project p) { }

        public override void clear() { }

        public override void setupConditionalActions(IExperimentExecutor executor)
        {
            base.setupConditionalActions(executor);
        }

        public override void run(IExperimentExecutor eventHandler, IPresentation presentation, IExperimentRecorder recorder)
        {
            // No exit action is added for this node, so this finalize event is the only thing it
            // contributes to the run.
            eventHandler.pushEvents(new EventFinalize(EventFinalize.Manner.Gracefully));
        }

        protected override Node cloneSubClass()
        {
            return new NodeEnd();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override Node copySubClassFor(ExperimentSetup experiment)
        {
            // End nodes are not expected here; the throw stops the method without returning a
            // node.
            u::Assert.fail("There should be no End-type nodes remaining in a running experiment.");
            throw new InvalidOperationException();
        }
    }
}
