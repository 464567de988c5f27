/*
 * Base for events raised during an experiment, stamping each at construction with the current Unix
 * UTC time point and the node that emitted it.
 */
namespace core.presentation
{
using core.project;
using core.vecmath;

////////////////////////////////////////////////////////////////////////////////

public abstract class ExperimentEvent
{
    public TimePointUS timestamp {get; private set;}
    
    public Node emittingNode {get; private set;}
    
    protected ExperimentEvent(Node node)
    {
        timestamp = TimePointUS.nowUnixUTC;
        emittingNode = node;
    }

    public abstract EventSample createEventSample(Node evaluatingNode);    
}
}
