/*
 * Groups other nodes by their ids and, when run, hands that id list to the executor as its process
 * list. initProject must come before add, remove or an experiment copy, because those use the
 * settings looked up by this node's id, whose list entry holds one option per node count ("1",
 * "2", ...). At setup two actions are added: one leads to ActionNextRandom on a GT test and one to
 * ActionExit(0) on an EQ test, both against RandomNodesContainer.makeCountVariable(0). An
 * experiment copy copies every contained node into the experiment and keeps the chosen count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using c = core.project;
using cp = core.presentation;
using u = core.util;
using s = core.settings;

namespace core.project
{
    [DataContract(Namespace="braralio")]
    public class NodeRandomizer : Node
    {
        public static readonly string VARIABLE_ID_NUM_RANDOM = "NumRandomPerExperiment";
        [DataMember(Name="ContainedNodesIDs")]
        List<Guid> _nodes;

        Project _project;
        private s::NodeSettings _settings;

        public IReadOnlyList<Guid> containedNodes { get { return _nodes.AsReadOnly(); } }

        public NodeRandomizer()
        {
            _nodes = new List<Guid>();
        }

        public override void initProject(Project project)
        {
            _project = project;
            _project.registerSetting(this);

            _settings = s::GlobalSettings.getSetting(id);
            // The entry is created only when absent, so reloading a project keeps its options and
            // selection.
            if (_settings.Get<s::ListEntry>(VARIABLE_ID_NUM_RANDOM) == null)
            {
                _settings.getOrCreate<s::ListEntry>(VARIABLE_ID_NUM_RANDOM).SetOptions(new List<string>());
            }
        }
        public override void clear()
        {
            _settings = null;
            _project?.removeSetting(this);
            _project = null;
        }
        public void add(Node node)
        {
            _nodes.Add(node.id);
            node.associatedRandomizerID = id;
            // The option added is the new count: adding a third node adds "3".
            _settings.Get<s::ListEntry>(VARIABLE_ID_NUM_RANDOM).AddOption((_nodes.Count).ToString(), true);
        }
        public void remove(Node node)
        {
            // The count is read before removal, so the highest option goes whichever node is
            // removed: with 3 nodes "3" is dropped, leaving "1" and "2".
            _settings.Get<s::ListEntry>(VARIABLE_ID_NUM_RANDOM).remove((_nodes.Count).ToString(), true);
            _nodes.Remove(node.id);
            node.associatedRandomizerID = null;
        }
        public override void setupConditionalActions(cp::IExperimentExecutor executor)
        {
            base.setupConditionalActions(executor);
            // These follow the serialized actions, with the GT test added before the EQ test.
            _liveConditionalActions.Add(new ConditionalAction(
                                        new ConditionValue(ConditionValue.Operation.GT, cp::RandomNodesContainer.makeCountVariable(0)),
                                        new ActionNextRandom()));
            _liveConditionalActions.Add(new ConditionalAction(
                                        new ConditionValue(ConditionValue.Operation.EQ, cp::RandomNodesContainer.makeCountVariable(0)),
                                        new ActionExit(0)));
        }
        public override void run(cp::IExperimentExecutor executor, cp::IPresentation presentation, cp::IExperimentRecorder recorder)
        {
            executor.setProcessList(this, containedNodes);
        }
        protected override Node cloneSubClass()
        {
            NodeRandomizer r = new NodeRandomizer();
            // Only ids are copied; the copy has no settings until initProject is called on it.
            foreach (Guid id in _nodes)
            {
                r._nodes.Add(id);
            }
            return r;
        }
        protected override Node copySubClassFor(ExperimentSetup experiment)
        {
            NodeRandomizer r = new NodeRandomizer();
            // Must come first, since add below writes to the settings list entry.
            r.initProject(experiment.project);
            foreach (Guid srcID in _nodes)
            {
                // Each contained node gets a new id in the experiment, and add rebuilds one option
                // per node in the copy.
                var srcNode = experiment.getNode(srcID).copyAnEquivalentFor(experiment);
                experiment.addNode(srcNode);
                r.add(srcNode);
            }
            copySelection(this, r);
            return r;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void copySelection(NodeRandomizer source, NodeRandomizer target)
        {
            s::ListEntry sourceEntry = source._settings.Get<s::ListEntry>(VARIABLE_ID_NUM_RANDOM);
            s::ListEntry targetEntry = target._settings.Get<s::ListEntry>(VARIABLE_ID_NUM_RANDOM);
            // The source entry is expected to hold one option per contained node.
            u::Assert.assert(sourceEntry.options.Count == source._nodes.Count, "Save these cases, since they might not be impossible.");
            for (int i = 0; i < source._nodes.Count; i++)
            {
                // The target was filled by one add per source node, so its option count should
                // match the source's.
                u::Assert.assert(targetEntry.options.Count == source._nodes.Count);
            }
            // Copied last, once the target's options exist.
            targetEntry.selection = sourceEntry.selection;
        }
    }
}
