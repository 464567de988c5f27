/*
 * Runs one experiment graph on a worker thread. It loads, connects and starts the sensors, and
 * opens recording files unless this is a dry run. It then interprets the node graph by draining a
 * blocking queue of event batches. Each batch is logged as samples and consumed by event type,
 * which updates state, timers or termination; it is then filtered to the current node's events and
 * tested against that node's conditional actions, whose actions may switch nodes. Timer, input and
 * sensor threads feed the queue through pushEvents, and a finalize event closes it. Abort paths
 * throw ExecutionAbortException, which runExperiment catches to tear everything down; a normal end
 * builds, stores and returns a Recording.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using core.diagnostics;
using core.gui;
using core.presentation;
using core.project;
using core.sensors;
using core.settings;
using core.util;

namespace core.presentation
{
    public partial class ExperimentExecutor: IExperimentExecutor, IEventReceiver
	{
		// --- events ---
		public event EventHandler<IExperimentExecutor.Status> ExperimentStatusEvent;


		/// <summary>
		/// Marks a deliberate abort. Every thrower has already emitted StatusExperimentAborted, so
		/// runExperiment skips its generic failure status for this type and only cleans up.
		/// </summary>
		private class ExecutionAbortException : Exception {
			public ExecutionAbortException() : base() {}
		}


		// - fields -
		ExecutorConfigurator CONF;
		/// <summary>
		/// Each pushEvents call adds one list; executeGraph merges all lists queued at that moment
		/// into the first one before processing.
		/// </summary>
		BlockingCollection<List<ExperimentEvent>> evBuffer;

		Node currNode;	/// Reference to the current node.
		/// <summary>
		/// Set by ActionNextRandom; while set, ActionExit returns to this randomizer instead of
		/// following a connection.
		/// </summary>
		NodeRandomizer randomizerNode; // If the current experiment executor encounter's a randomizer node, it saves a reference to it.

		/// <summary>
		/// Every non-null sample created from a processed event, in processing order; it becomes
		/// the event list of the stored Recording.
		/// </summary>
		protected List<EventSample> _events;
		/// <summary>
		/// Written by consume(EventVariable) under each variable's key and exposed through
		/// getState, so conditions can read it.
		/// </summary>
		StateVariables vars;

		/// <summary>
		/// Pool of process IDs filled by setProcessList and drawn from one at a time by
		/// ActionNextRandom.
		/// </summary>
		RandomNodesContainer randoms;
		
		TimeoutTimer timers;


		/// <summary>
		/// Incremented on every runExperiment call; only the first call passes the assertion there.
		/// </summary>
		int presentationIdx;


		// ---


		public ExperimentExecutor (ExecutorConfigurator conf) {
			this.CONF = conf;
			this.evBuffer = new BlockingCollection<List<ExperimentEvent>>();


			// The executor subscribes to its own status event, so every emitted status is also
			// logged.
			this.ExperimentStatusEvent += this.onImageSetEventEvent;

			this._events = new List<EventSample>();
			this.vars = new StateVariables();
			this.randoms = new RandomNodesContainer();

			this.timers = new TimeoutTimer(this, conf.experiment);
		}

		public void addTimeout (Node timedNode, TimeSpan timeout) {
			this.timers.addTimeout(timedNode, timeout);
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public void setProcessList (NodeRandomizer node, IReadOnlyList<Guid> processIDs) {
			
			// get number of items to randomize from this experiment
			ListEntry settingNumRandom = GlobalSettings.getSetting(node.id).get<ListEntry>(NodeRandomizer.VARIABLE_ID_NUM_RANDOM);
			// The selection string is parsed as an integer, so a non-numeric selection makes
			// int.Parse throw.
			Assert.assert( settingNumRandom.selection != null, "Randomizer node variable settings not set" );
			// Example: a selection of "3" with 5 process IDs passes the next check; "6" with 5
			// IDs, or "0", fails it.
			int numRandom = int.Parse(settingNumRandom.selection);

			// check preconditions of the current implementation
			Assert.assert( 0 < numRandom && numRandom <= processIDs.Count, "The randomizer needs a process pool at least as big as the number of items to randomly choose from" );

			// reset returns the count variable. Pushing it as an EventVariable makes consume store
			// it in vars once the graph thread processes the batch.
			StateVariableNumeric newCount = this.randoms.reset(processIDs, numRandom);

			// push new randomization count
			this.pushEvents(new EventVariable( node, newCount, true));
		}

		public StateVariables getState() {
			return this.vars;
		}

		public void pushEvents(params ExperimentEvent[] events) {
			// Timer, input and sensor threads keep pushing after the run has closed its queue: drop those events.
			if ( this.evBuffer.IsAddingCompleted ) {
				return;
			}
			try {
				// The params array is copied into a fresh list because executeGraph appends to
				// this list and removes from it.
				this.evBuffer.Add(new List<ExperimentEvent>(events));
			}
			catch (InvalidOperationException) {
				return;
			}
			// The queued status is emitted only after a successful Add, so dropped events produce
			// no status.
			this.EmitExperimentStatus( new StatusExperimentEventQueued(events) );
		}


		// ---
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void onImageSetEventEvent (object sender, IExperimentExecutor.Status status) {
			// Every status is logged at info level, and every status except a queued-event notice
			// is logged again as an error.
			Logging.info(this, LogTag.Execution, string.Format(status.msg, status.msgArgs));

			if ( !(status is StatusExperimentEventQueued) ) {
				Logging.error(this, LogTag.Execution, string.Format(status.msg, status.msgArgs));
			}
		}

		public async Task<Recording> runAsync () {
			try {
				// The whole run executes on the thread pool. Any exception that escapes
				// runExperiment becomes an aborted status and a null result instead of faulting
				// the task.
				return await Task.Run<Recording>(this.runExperiment).ConfigureAwait(false);
			}
			catch (Exception ex) {
				Logging.error(this, LogTag.Exception, "Experiment run failed: " + ex.ToString());
				this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["Experiment run failed"]) );
				return null;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Recording runExperiment () {
			// A second call on the same instance reaches 2 here and fails the assertion.
			int runs = ++this.presentationIdx;
			Assert.assert(runs == 1, "An experiment executor can only be run once");

			ExperimentSetup experiment = this.CONF.experiment;
			List<Sensor> sensors = RecordingSetup.GetUsedSensors(experiment);

			// Each setup stage receives !dryRun and reports the name of a failing sensor. The
			// first failing stage emits an aborted status and returns null.
			RecordingSetup.OperationResult<bool> loaded = RecordingSetup.LoadSensors(sensors, !this.CONF.dryRun);
			if ( !loaded.Value ) {
				this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["Sensors could not be loaded: "], loaded.SensorName) );
				return null;
			}

			RecordingSetup.OperationResult<bool> connected = RecordingSetup.ConnectSensors(sensors, !this.CONF.dryRun);
			if ( !connected.Value ) {
				this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["Sensors could not be connected: "], connected.SensorName) );
				return null;
			}

			RecordingSetup.OperationResult<bool> started = RecordingSetup.StartSensors(sensors, !this.CONF.dryRun, this.CONF.presentationDisplay.IdentifierName);
			if ( !started.Value ) {
				this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["Sensors could not be started: "], started.SensorName) );
				return null;
			}

			List<StreamWriter> writers = null;
			// Only a real run creates the record directory and writers. In a dry run writers stays
			// null, which the cleanup code checks.
			if ( !this.CONF.dryRun ) {
				Directory.CreateDirectory(this.CONF.currentRecordDirPath);

				RecordingSetup.OperationResult<List<StreamWriter>> opened = RecordingSetup.StartRecording(sensors, this.CONF.currentRecordDirPath);
				if ( null == opened.Value ) {
					this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["Recording files could not be created: "], opened.SensorName) );
					return null;
				}
				writers = opened.Value;
			}

			if ( this.CONF.dryRun ) {
				this.EmitExperimentStatus( new StatusExperimentDryRunStarted(this.CONF.experiment) );
			} else {
				this.EmitExperimentStatus( new StatusExperimentRecordingStarted(this.CONF.experiment) );
			}

			this.CONF.presentation.initialize(this.CONF.experiment);
			// Node data is prefetched through the presentation dispatcher before the first node is
			// entered.
			new DataManager(this.CONF.presentation.dispatcher).prefetch(this.CONF.experiment.nodes, this.CONF.prefetchProgressCallback);

			Logging.info(this, LogTag.Execution, "Executing experiment graph");
			// Wall-clock start used for the recording's start time and duration.
			DateTime startTime = DateTime.Now;

			try {
				// Subscribing inside the try lets the finally unsubscribe on both the success and
				// the failure path.
				RecordingSetup.SubscribeStatus(sensors, this.onSensorStatusChanged);
				this.executeGraph();
			}
			catch (Exception e) {
				// The graph interpretation failed somewhere and the executor can do nothing but abort the run.
				if ( !(e is ExecutionAbortException) ) {
					Logging.error(this, LogTag.Exception, "Experiment run failed: " + e.ToString());
					this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["Experiment run failed"]) );
				}
				// Failure cleanup order: timers, sensors, writers, recorder, then recursive
				// deletion of the record directory. In a dry run the directory was never created,
				// so a failed delete is only logged.
				this.finalizeTimersNoExcept();
				RecordingSetup.StopSensors(sensors);
				if ( null != writers ) {
					RecordingSetup.CloseWriters(writers);
				}
				this.CONF.recorder.stopRecording(null);

				try {
					Directory.Delete(this.CONF.currentRecordDirPath, true);
				}
				catch (Exception ex) {
					Logging.error(this, LogTag.Execution, ex.ToString());
				}
				return null;
			}
			finally {
				RecordingSetup.UnsubscribeStatus(sensors, this.onSensorStatusChanged);
			}

			// Reached only after executeGraph returns normally, which happens once a finalize
			// event has closed the queue and the remaining batches are drained.
			this.finalizeTimersNoExcept();
			RecordingSetup.StopSensors(sensors);
			if ( null != writers ) {
				RecordingSetup.CloseWriters(writers);
			}

			this.CONF.recorder.stopRecording(null);
			this.CONF.presentation.end();
			this.EmitExperimentStatus( new StatusExperimentFinished() );

			// A dry run records nothing, so it ends here with null after the finished status.
			if ( this.CONF.dryRun ) {
				return null;
			}

			TimeSpan duration = DateTime.Now - startTime;

			DataEL dataEL = null;
			DataLSL dataLSL = null;
			// If several sensors return data of the same type, the last one in the list wins.
			foreach ( Sensor sensor in sensors ) {
				object data = sensor.GetData();
				if ( data is DataEL ) {
					dataEL = data as DataEL;
				}
				if ( data is DataLSL ) {
					dataLSL = data as DataLSL;
				}
			}

			experiment.project.freezeExperimentSetup();
			Recording recording = new Recording(this.CONF.participantID, this.CONF.recordTimeIdentifier, startTime, duration, experiment.version, this._events, dataEL, null, 0L, dataLSL);
			recording.preprocess(null);

			experiment.project.addRecording(recording, true);
			RecordingSerialization.saveRecording(recording, this.CONF.projectsRecordingsDirPath);
			this.EmitExperimentStatus( new StatusRecordingStored(this.CONF.currentRecordDirPath) );

			return recording;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void onSensorStatusChanged (object sender, Sensor.SensorStatusArgs args) {
			Assert.assert(sender is Sensor, "Sender is expected to be a sensor");
			// Sensor callbacks only enqueue an event; the health check and any abort happen on the
			// graph thread in consume(EventSensorStatusChanged).
			this.pushEvents(new EventSensorStatusChanged((Sensor)sender));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void EmitExperimentStatus(IExperimentExecutor.Status eventArg) {
			if (eventArg is StatusExperimentAborted) {
				Logging.error(this, LogTag.Execution, string.Format(eventArg.msg, eventArg.msgArgs));
			}

			// Copying the delegate to a local means a concurrent unsubscribe between the null
			// check and the call cannot leave a null handler.
			EventHandler<IExperimentExecutor.Status> full = this.ExperimentStatusEvent;
			if ( null != full ) {
				full(this, eventArg);
			}
		}



		// - methods -
		protected void finalizeTimersNoExcept() {
			// Exceptions from Dispose are swallowed so the remaining cleanup steps still run.
			try {
				this.timers.Dispose();
			}
			catch (Exception) {
				;
			}
		}


		/// <summary> Processes the queued experiment events and executes the conditional actions of the current node.</summary>
		/// <exception cref="Exception">Device failure or when stop signal is recieved. The exception must be processed.</exception>	
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void executeGraph () {
			ExperimentSetup graph = this.CONF.experiment;

			List<ExperimentEvent> eventsForProc = null;
			List<ExperimentEvent> pending = null;


			// Set up the conditional actions of all nodes.
			foreach ( Node node in graph.nodes) {
				// Every node's conditional actions are prepared before the first node is entered,
				// so any later switch finds its target ready.
				node.setupConditionalActions(this);
			}

			// Start execution of the experiment by entering the first node.
			this.updateCurrentNode(graph.nodes[0]);

			// Blocks until a batch arrives. After CompleteAdding the loop still drains the items
			// already queued, then ends.
			foreach ( List<ExperimentEvent> batch in this.evBuffer.GetConsumingEnumerable() ) {
				eventsForProc = batch;
				Assert.assert(null != eventsForProc, "Event list is expected to be non-null");

				// gather all events queued in the meantime
				while ( this.evBuffer.TryTake(out pending) ) {
					eventsForProc.AddRange(pending);
				}

				foreach (ExperimentEvent ev in eventsForProc) {
					this.logEventToSamples(ev);
					// The dynamic cast picks the most specific consume overload at runtime; event
					// types with no overload fall to the empty base overload.
					this.consume((dynamic)ev);
				}

				// remove all events emitted by other nodes
				eventsForProc.RemoveAll( (ExperimentEvent a) => ( (null != a.emittingNode) && (a.emittingNode != this.currNode) ) );

				// The id is captured so the loops below notice when an action switches nodes.
				// Example: after an exit action moves to the next node, the old node's remaining
				// actions and conditions are skipped.
				Guid currNodeId = this.currNode.id;

				foreach ( ConditionalAction c in this.currNode.conditionalActions ) {
					Assert.assert(c.condition != null, "Condition is expected to be non-null");

					// test whether the conditions are fulfilled. If not, continue;
					if ( false == c.condition.check(this, eventsForProc) ) {
						continue;
					}
					Logging.info(this, LogTag.Execution, string.Format("Applying Conditions for Node {0}", currNodeId));

					foreach ( ExperimentAction action in c.actions ) {
						if ( this.currNode.id != currNodeId ) {
							break;
						}

						Assert.assert(null != action, "Action is expected to be non-null");
						// The dynamic cast selects the matching run overload; an unhandled action
						// type hits the failing assertion.
						this.run((dynamic)action);
					}

					if ( this.currNode.id != currNodeId ) {
						break;
					}
				}
			}
		}


	private void updateCurrentNode (Node n) {
				if ( null != this.CONF.recorder) {
					// The previous node is passed to the recorder, which is null on the first
					// entry.
					this.CONF.recorder.stopRecording(this.currNode);
				}

				// The node's presentation version becomes current, and the previous node's timer
				// is stopped in updateCurrentNodeTrace.
				updateCurrentNodeTrace( n.getVersion(Node.For.Presentation) );

				// Notify that we are entering a new node
				this.pushEvents(new EventNewNode(this.currNode));

				// The recorder is withheld in a dry run.
				this.currNode.run(this, this.CONF.presentation, this.CONF.dryRun ? null : this.CONF.recorder);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void updateCurrentNodeTrace (Node n) {
			Assert.assert(!(n is VersionedNodeStimulus), "Versioned stimulus nodes cannot become the current node");

			if ( null != this.currNode ) {
				Logging.info(this, LogTag.Execution, string.Format("stopping timer for node {0} @v{1}", this.currNode.id, this.currNode.version));
				this.timers.stop(currNode);
			}
				this.currNode = n;
			}


		private void logEventToSamples (ExperimentEvent ev) {
				int i, ns;

			// Events whose sample is null are neither stored nor forwarded. In a real run, each
			// used sensor also logs the sample.
			EventSample ev_sample = ev.createEventSample(this.currNode);
			if (null != ev_sample) {
				// add to the event list
				this._events.Add(ev_sample);
				if ( !this.CONF.dryRun ) {
					for (i = 0, ns = this.CONF.experiment.getNumUsedSensors(); i < ns; i += 1) {
						this.CONF.experiment.getUsedSensor(i).LogEvent(ev_sample);
					}
				}
				}
			}


		[MethodImpl(MethodImplOptions.NoInlining)]
		private void run (ExperimentAction a) {
			Assert.assert(false, "Unknown action type");
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void run (ActionAbort a) {
				this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["Action ABORT"]) );
				// The exception unwinds executeGraph into runExperiment's catch, which tears down
				// the run.
				throw new ExperimentExecutor.ExecutionAbortException();
			}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void run (ActionExit a) {
				Connection conn = null;

				//  Connect to the first suitable node or, if exit is given, go to exit.
			if ( null != this.randomizerNode ) {
					// on EXIT action, a randomizer node will emit its counter
					this.updateCurrentNodeTrace( this.randomizerNode );
					// Returning to the randomizer re-enters it without calling run, and publishes
					// the current count so its conditions can pick the next process or leave.
					this.pushEvents( new EventVariable(this.currNode, this.randoms.getCountVariable(), true));

					// reset randomizer node reference
					this.randomizerNode = null;
					return;
				}

			foreach ( Connection c in this.CONF.experiment.connections ) {
					// Get the first connection with the suitable symbol. Note: it can emit on itself,
					// but the current experiment node is hanging on the event signal, therefore there
					// will be no recursion.
					Assert.assert(null != c, "Connection is expected to be non-null");

					// selection by signal (if previous node coincides with the desired)
					if ( ( c.fromSignal == a.slot ) && ( c.fromNode == this.currNode.id ) ) {
						// The first connection from the current node on this action's slot is
						// taken; later matches are ignored.
						conn = c;
						break;
					}
				}

			if (conn == null) {
					// A missing connection is not an ExecutionAbortException, so runExperiment
					// logs it and emits the generic failure status.
					throw new ELException(Tx.t["Connection could not be found!"]);
				}

				this.updateCurrentNode (CONF.experiment.getNode(conn.toNode));
			}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void run (ActionNextRandom a)
		{
				Guid chosenProcessID;

				Assert.assert(this.currNode is NodeRandomizer, "only randomizer nodes can be randomized node switches");

				// Remembered so the next exit action from the chosen process comes back here.
				randomizerNode = (NodeRandomizer)this.currNode;

				// Draws the next process ID from the pool filled by setProcessList.
				chosenProcessID = this.randoms.popNext();

				this.updateCurrentNode( this.CONF.experiment.getNode(chosenProcessID) );
			}



			/// <summary>
			/// Fallback for event types that need no handling beyond sample logging.
			/// </summary>
			private void consume(ExperimentEvent current) {
			}

		
		

		private void consume (EventVariable ev) {
				StateVariable ss = ev.value;

				// A later variable with the same key replaces the earlier one.
				this.vars[ss.key] = ss;
			}	
		private void consume (EventOnset ev)
		{
			// An onset from any other node is ignored, so only the current node's timeout starts.
			if ( this.currNode == ev.emittingNode) {
				this.timers.start(this.currNode);
			}
		}
			
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void consume (EventFinalize ev) {
				// Set the termination flag.
			this.evBuffer.CompleteAdding();
			this.timers.stop(this.currNode);


			// Once the queue is closed, later pushEvents calls are dropped, but batches already
			// queued are still processed. An abort finalize throws to end the run as failed.
			if (ev.manner == EventFinalize.Manner.Abort) {
					// Note that the exception is caught in runExperiment.
					this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["Execute graph: Stop signal"]) );
					throw new ExperimentExecutor.ExecutionAbortException();
				} 
		}

		/// Notify the discussion process about latest state of a sensor.
		/// @brief Detects and notifies about failure of physical phenomenon recording.
		/// The experimentation process will be interrupted when a sensor fails or becomes disconnected.
		/// <param name="evnt">Sensor status changed event</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void consume (EventSensorStatusChanged evnt) {
				Sensor sensor = evnt.sensor;

				// A dry run ignores sensor state. Otherwise the checks run in order: connection,
				// then loaded, then started, and the first one that fails names the abort reason.
				if ( !this.CONF.dryRun && ( ( !sensor.isConnected ) || ( !sensor.isLoaded ) || ( !sensor.isStarted ) ) ) {
					if ( !sensor.isConnected ) {
						this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["sensor lost connection: "], sensor.GetName()) );
					} else if ( !sensor.isLoaded ) {
						this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["sensor is not loaded: "], sensor.GetName()) );
					} else if ( !sensor.isStarted ) {
						this.EmitExperimentStatus( new StatusExperimentAborted(Tx.t["sensor is not started: "], sensor.GetName()) );
					}
					throw new ExecutionAbortException();
				}
			}

		private bool isItemDestinedForCurrentNode (ExperimentEvent item) {
				if ( null != item.emittingNode) {
					return ( item.emittingNode != this.currNode );
				}

				return false;
			}

	}

}
