/*
 * Defines an event that carries an on/off flag and an integer, and a condition that tests the
 * latest such event in an event list. The event turns itself into a sample. The sample's value
 * text is the number when the flag is set and empty otherwise. The condition reads the flag and
 * number from the last matching event and compares the number with its stored label.
 */
using System;
using System.Collections.Generic;
using core.util;
using System.Runtime.CompilerServices;
using core.sensors;
using core.project;
using core.presentation;

class ExperimentValueEvent : core.presentation.ExperimentEvent
{
    public bool Flag { get; private set; }
    public int Number { get; private set; }

    public ExperimentValueEvent(Node emittingNode, bool flag, int number) : base(emittingNode)
    {
        this.Flag = flag;
        this.Number = number;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override EventSample createEventSample(Node node)
    {
        string name = "ExperimentValueEvent";
        // Flag true with Number 7 gives "7". Flag false gives an empty value whatever the number
        // is.
        string value = Flag ? String.Format("{0}", Number) : String.Empty;
        return new EventSampleEvent(timestamp, emittingNode.id, emittingNode.version, name, value);
    }

}

class EventValueCondition : Condition
{
    private int whichLabel;

    private EventValueCondition(int lab)
    {
        whichLabel = lab;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool check(core.presentation.IExperimentExecutor executor, List<core.presentation.ExperimentEvent> events)
    {
        bool on = false;
        int label = -1;

        Assert.assert(events != null);
        // Later events overwrite earlier ones, so only the last ExperimentValueEvent in the list
        // decides. With none in the list, on stays false and the check fails.
        foreach (core.presentation.ExperimentEvent e in events)
        {
            if (e is ExperimentValueEvent)
            {
                on = ((ExperimentValueEvent)e).Flag;
                label = ((ExperimentValueEvent)e).Number;
            }
        }

        if (!on)
        {
            return false;
        }

        // A stored label of -1 accepts any number once the flag is on.
        if (whichLabel == -1)
        {
            return true;
        }

        return label == whichLabel;
    }

    public override Condition clone()
    {
        return new EventValueCondition(whichLabel);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {

        return "CondSelectedNode()";
    }
}
