/*
 * Records edits to an experiment graph as undoable History entries. After setExperiment attaches
 * it, onGraphChanged receives each GraphChanged event and picks the entry class from the runtime
 * type of the event arguments. The entry it inserts holds what undo and redo need: the node, the
 * connections, or the node with its randomizer. Each entry replays by calling the inverse or the
 * same ExperimentSetup method. One CaptureSwitch is shared by this object and all its entries; an
 * entry enables it while replaying, so the events that replay raises are ignored instead of being
 * recorded as new history.
 */
using System;
using System.Collections.Generic;

using core.project;
using core.util;



namespace core.design
{



/*
  Captures changes made to experiment design (e.g. graph modification, randomizer assignment, etc.).
  Maintains change history allowing undo/redo. The history management is implemented in History class.
  Undo is executed simply by calling History.undo().
  
  The changes to undo and redo are as follows:
  
  1) nodes added/removed
    - can be done quite trivially - the Experiment class has methods to modify the graph
  
  2) connections modified
    - same method for adding and removing connections
    
  3) randomizers assigned/removed to node
*/
public class ExperimentDesignChangeCapture
{    
    /// <summary>
    /// Public so callers can reach the history directly; undo, redo and reset here only forward to
    /// it.
    /// </summary>
    public core.util.History history;

    /// <summary>
    /// Shared with every entry created below; while it is enabled, graph events are not recorded.
    /// </summary>
    CaptureSwitch captureSwitch;
    /// <summary>
    /// Experiment whose GraphChanged event is currently subscribed; null when detached.
    /// </summary>
    ExperimentSetup currentExperiment;

    
    public ExperimentDesignChangeCapture()
    {
        captureSwitch = new CaptureSwitch();
        // Starts with an empty history and the switch off; nothing is recorded until setExperiment
        // attaches an experiment.
        history = new core.util.History();
    }

    
    
    public void undo()
    {
        history.undo();
    }
    
    public void redo()
    {
        history.redo();
    }
    
    public void reset()
    {
        // History is cleared first, then setExperiment(null) unsubscribes, leaving nothing
        // recorded and nothing listening.
        history.reset();
        
        setExperiment( null );
    }
    
    public void setExperiment( ExperimentSetup experiment )
    {
        // remove any handlers that this class may have registered with
        // experiment that is currently attached
        if( currentExperiment != null )
        {
            // Unsubscribing before the field is replaced keeps events from a previous experiment
            // out of this history; passing the same experiment again removes and re-adds the
            // handler, so it is never subscribed twice.
            currentExperiment.GraphChanged -=  onGraphChanged;
        }
        
        currentExperiment = experiment;
            
        
        // register itself as a changed-listener with the new experiment
        if( currentExperiment != null )
            currentExperiment.GraphChanged +=  onGraphChanged;
    }

    private void onGraphChanged( object sender, ExperimentSetup.GraphUpdateArgs args )
    {
        // Argument types are tested in turn and the first match returns; argument types not listed
        // here produce no entry.
        ExperimentSetup.NodeAddedArgs nodeAdded = args as ExperimentSetup.NodeAddedArgs;
        
        if( nodeAdded != null )
        {
            // While an entry is replaying, the node change it causes must not be recorded, or each
            // undo would push a fresh entry.
            if( captureSwitch.IsCapturing )
                return;
            
            /* insert change record into history. Method depends on type of change record (e.g. NODE_ADDED. NODE_REMOVED...) */
            history.insert( new NodeChangeEntry(currentExperiment,captureSwitch,nodeAdded) );
            return;
        }

        ExperimentSetup.NodeDeletedArgs nodeDeleted = args as ExperimentSetup.NodeDeletedArgs;
        if( nodeDeleted != null )
        {
            if( captureSwitch.IsCapturing )
                return;
            
            history.insert( new NodeChangeEntry(currentExperiment,captureSwitch,nodeDeleted) );
            return;
        }
        
        ExperimentSetup.ConnectedArgs connected = args as ExperimentSetup.ConnectedArgs;
        if( connected != null )
        {
            // A connected event without a connection creates no entry.
            if( connected.connection == null )
                return;
            
            if( captureSwitch.IsCapturing )
                return;
            
            history.insert( new ConnectionChangeEntry(currentExperiment,captureSwitch,connected) );
            return;
        }
        
        ExperimentSetup.ConnectionsDeletedArgs connectionsDeleted = args as ExperimentSetup.ConnectionsDeletedArgs;
        if( connectionsDeleted != null )
        {
            // An empty deletion is skipped so that undo never lands on an entry that does nothing.
            if( connectionsDeleted.connections.Count <= 0 )
                return;
            
            if( captureSwitch.IsCapturing )
                return;
            
            history.insert( new ConnectionChangeEntry(currentExperiment,captureSwitch,connectionsDeleted) );
            return;
        }
        
        ExperimentSetup.RandomizerAssignedArgs randomizerAssigned = args as ExperimentSetup.RandomizerAssignedArgs;
        if( randomizerAssigned != null )
        {
            if( captureSwitch.IsCapturing )
                return;
            
            history.insert( new RandomizerChangeEntry(currentExperiment,captureSwitch,randomizerAssigned) );
            return;
        }
        
        ExperimentSetup.RandomizerRemovedArgs randomizerRemoved = args as ExperimentSetup.RandomizerRemovedArgs;
        if( randomizerRemoved != null )
        {
            if( captureSwitch.IsCapturing )
                return;
            
            history.insert( new RandomizerChangeEntry(currentExperiment,captureSwitch,randomizerRemoved) );
            return;
        }
    }
    
    
    /// <summary>
    /// Flag toggled by the entries around their replay; it reads true only between an entry's
    /// Enable and Disable.
    /// </summary>
    class CaptureSwitch
    {
        public bool IsCapturing
        {
            get
            {
                return capturing;
            }
        }
        
        bool capturing;
        
        public void Enable()
        {
            capturing = true;
        }

        public void Disable()
        {
            capturing = false;
        }
    }


    /// <summary>
    /// Undo applies the opposite of the recorded operation and redo repeats it: undoing an added
    /// node removes it, and undoing a deletion adds the same Node object back.
    /// </summary>
    class NodeChangeEntry : History.Entry
    {
        bool added;
        Node node;

        ExperimentSetup experiment;
        CaptureSwitch captureSwitch;
        
        
        public NodeChangeEntry( ExperimentSetup experiment, CaptureSwitch captureSwitch, ExperimentSetup.NodeAddedArgs args )
        {
            this.experiment = experiment;
            this.captureSwitch = captureSwitch;
            
            node = args.node;
            added = true;
        }
        
        public NodeChangeEntry( ExperimentSetup experiment, CaptureSwitch captureSwitch, ExperimentSetup.NodeDeletedArgs args )
        {
            this.experiment = experiment;
            this.captureSwitch = captureSwitch;
            
            node = args.node;
            added = false;
        }
        
        public override void undo()
        {
            captureSwitch.Enable();

            if( added )
                experiment.removeNode( node );
            else
                experiment.addNode( node );

            captureSwitch.Disable();
        }
        
        public override void redo()
        {
            captureSwitch.Enable();
            
            if( added )
                experiment.addNode( node );
            else
                experiment.removeNode( node );
            
            captureSwitch.Disable();
        }
    }


    class ConnectionChangeEntry : History.Entry
    {
        bool connected;
        /// <summary>
        /// Holds one connection for a connect event, or the deleted list taken from the event
        /// arguments.
        /// </summary>
        List< Connection > connections;

        CaptureSwitch captureSwitch;
        ExperimentSetup experiment;
        
        
        public ConnectionChangeEntry( ExperimentSetup experiment, CaptureSwitch captureSwitch, ExperimentSetup.ConnectedArgs args)
        {
            this.experiment = experiment;
            this.captureSwitch = captureSwitch;

            connections = new List< Connection >();
            // A single connect event becomes a one-element list so undo and redo handle both cases
            // with the same loops.
            connections.Add( args.connection );
            connected = true;
        }

        public ConnectionChangeEntry( ExperimentSetup experiment, CaptureSwitch captureSwitch, ExperimentSetup.ConnectionsDeletedArgs args )
        {
            this.experiment = experiment;
            this.captureSwitch = captureSwitch;
            connections = args.connections;
            connected = false;
        }
        
        public override void undo()
        {
            captureSwitch.Enable();
            
            if( connected ) {
                // Undo of a connect disconnects each stored connection; undo of a deletion
                // reconnects them all in list order.
                foreach( Connection connection in connections )
                    disconnect( connection );
            } else {
                foreach( Connection connection in connections )
                    connect( connection );
            }

            captureSwitch.Disable();
        }
        
        public override void redo()
        {
            captureSwitch.Enable();
            
            if( !connected ) {
                foreach( Connection connection in connections )
                    disconnect( connection );
            } else {
                foreach( Connection connection in connections )
                    connect( connection );
            }
            
            captureSwitch.Disable();
        }

        void connect( Connection connection )
        {
            // Nodes are looked up from the connection's fromNode and toNode values when the entry
            // replays, not when it is captured, so the experiment must still resolve those values
            // at that time.
            Node source = experiment.getNode( connection.fromNode );
            Node dest = experiment.getNode( connection.toNode );
            
            int signalToConnect = connection.fromSignal;
            
            experiment.connect( source, signalToConnect, dest );
        }

        void disconnect( Connection connection )
        {
            Node source = experiment.getNode( connection.fromNode );
            Node dest = experiment.getNode( connection.toNode );
            
            int signalToConnect = connection.fromSignal;
            
            experiment.disconnect( source, dest );
        }
    }


    /// <summary>
    /// Keeps the randomizer from the event, because removeNodeFromRandomizer takes only the node
    /// and undoing a removal must know which randomizer to reassign.
    /// </summary>
    class RandomizerChangeEntry : History.Entry
    {
        bool assigned;
        Node node;
        NodeRandomizer randomizer;
        CaptureSwitch captureSwitch;
        
        ExperimentSetup experiment;
        
        
        public RandomizerChangeEntry( ExperimentSetup experiment, CaptureSwitch captureSwitch, ExperimentSetup.RandomizerAssignedArgs args )
        {
            this.experiment = experiment;
            this.captureSwitch = captureSwitch;
            node = args.node;
            randomizer = args.randomizer;
            assigned = true;
        }

        public RandomizerChangeEntry( ExperimentSetup experiment, CaptureSwitch captureSwitch, ExperimentSetup.RandomizerRemovedArgs args )
        {
            this.experiment = experiment;
            this.captureSwitch = captureSwitch;
            node = args.node;
            randomizer = args.randomizer;
            assigned = false;
        }

        public override void undo()
        {
            captureSwitch.Enable();

            // Undoing an assignment removes the node from its randomizer; undoing a removal
            // assigns it back to the stored one.
            if( assigned )
                experiment.removeNodeFromRandomizer( node );
            else
                experiment.assignNodeToRandomizer( node, randomizer );
                            
            captureSwitch.Disable();
        }

        public override void redo()
        {
            captureSwitch.Enable();

            if( assigned )
                experiment.assignNodeToRandomizer( node, randomizer );
            else
                experiment.removeNodeFromRandomizer( node );
                            
            captureSwitch.Disable();
        }
    }
}

}
