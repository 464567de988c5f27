/*
 * Wraps a Lab Streaming Layer stream as a Sensor that moves through three stages: Load sets a
 * flag, Connect resolves a stream, opens an inlet and reads channel count, sampling rate and
 * descriptive fields from its XML info, and Start creates an in-memory buffer and runs a
 * background worker that pulls samples until cancelled. Each pulled sample is raised through
 * LSLSampleArrived, then, under one shared lock, written to the attached StreamWriter and appended
 * to the buffer. LogEvent sends event nodes to the same two places. StartRecording and
 * StopRecording attach and close the writer, and GetData hands the buffer over once and clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using core.diagnostics;
using core.project;
using core.util;
using core.vecmath;

namespace core.sensors 
{
	public class SensorLSL : Sensor 
	{
		// @threading(Manual) we use BackgroundWorker for offloading sample fetch loops,
		// so here we are managing thread ownership of members manually.
		private readonly BackgroundWorker fetchThread;
		/// <summary>
		/// Timeout passed to each pull_sample call, so an idle stream returns to the cancellation
		/// check about every 0.1 s.
		/// </summary>
		private readonly double fetchRateCutoffSeconds;
		/// <summary>
		/// Lifecycle stages in order: loaded, connected, started. Later operations return false
		/// unless the earlier flags are set.
		/// </summary>
		private bool lslloaded, lslConnected, lslDataRecorded;
		private int channels;
		private string serialnumber, productType, datatype;
		private int samplingrate;
		private string datasource;
		/// <summary>
		/// Running sample counter, reset to 0 when a file is attached. Its value modulo 256 becomes
		/// each sample's epoch.
		/// </summary>
		private int sampleCount;
		private DateTime? dueDateUS;
		private StreamInfo[] results;
		private StreamInlet inlet;
		/// <summary>
		/// LSL timestamp of the first sample pulled. Zero means it has not been captured yet.
		/// </summary>
		private TimeSpan clockOffset;
		/// <summary>
		/// Wall-clock time taken when clockOffset was captured. Together they map LSL time onto
		/// wall-clock time.
		/// </summary>
		private TimeSpan headsetTimeOffset;
		/// <summary>
		/// Guards writer and recordingData, which the worker thread and calling threads both touch.
		/// </summary>
		private readonly object theWriterLock;
		private StreamWriter writer;

		/// <summary>Records data for the current recording.
		/// @threading(Service)</summary>
		private DataLSL recordingData;

		public static readonly System.Guid guid;

		public static readonly string productName;

		public event EventHandler<LSLSample> LSLSampleArrived;

		public event EventHandler<bool> Loaded;

		public event EventHandler<int> Connected;

		public override bool isEnabledByDefault => false;

		public override bool isDeactivatable => true;

		/// <summary>
		/// Each read of this property writes an info log entry.
		/// </summary>
		public override bool isLoaded
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				Logging.info(this, LogTag.Sensor, "LSL Sensor loaded", "Loaded", "LSL-Thread", 122);
				return this.lslloaded;
			}
		}

		public override bool isConnected
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				Logging.info(this, LogTag.Sensor, "LSL Sensor connected", "Loaded", "LSL-Thread", 130);
				return this.lslConnected;
			}
		}

		public override bool isStarted
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				Logging.info(this, LogTag.Sensor, "LSL Sensor started", "Loaded", "LSL-Thread", 138);
				return this.lslDataRecorded;
			}
		}

		/// <summary>
		/// fetchSamples is attached to the worker once here. Start launches it, and Disconnect or
		/// stopImpl request its cancellation.
		/// </summary>
		public SensorLSL()
		{
			theWriterLock = new object();
			fetchRateCutoffSeconds = 0.1;
			fetchThread = new BackgroundWorker { WorkerSupportsCancellation = true };
			fetchThread.DoWork += fetchSamples;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void fetchSamples(object sender, DoWorkEventArgs args)
		{
			try
			{
				// Sized from the channel count Connect read, so Connect must run before Start. The
				// array is reused for every pull.
				double[] buffer = new double[channels];
				do
				{
					int available = inlet.samples_available();
					double timestamp = inlet.pull_sample(buffer, fetchRateCutoffSeconds);
					// A zero timestamp means the pull timed out with no sample. continue jumps to
					// the while condition, so cancellation is still checked.
					if (timestamp == 0d)
					{
						continue;
					}
					// The first real sample fixes both offsets, so later times are relative to it.
					if (clockOffset == TimeSpan.Zero)
					{
						clockOffset = TimeSpan.FromSeconds(timestamp);
						DateTime dateTime = (DateTime)TimePointUS.nowUnixUTC;
						this.headsetTimeOffset = TimeSpan.FromTicks(dateTime.Ticks);
					}
					// Example: first timestamp 1000.5 s, current 1002.0 s, so time = wall clock at
					// the first sample + 1.5 s. ToList copies the reused buffer into a new list
					// for each sample.
					LSLSample sample = new LSLSample
					{
						time = TimeSpan.FromSeconds(timestamp) - clockOffset + headsetTimeOffset,
						lslTime = timestamp,
						epoch = sampleCount++ % 256,
						samples = buffer.ToList()
					};
					// Raised on the worker thread and outside the lock, so handlers run before the
					// sample is written or stored.
					LSLSampleArrived?.Invoke(this, sample);
					// Holding the lock keeps StopRecording from closing the writer, and GetData
					// from taking the buffer, between the null checks and the writes.
					lock (theWriterLock)
					{
						if (writer != null)
						{
							LSLDataSerializer.writeRawData(writer, sample);
						}
						if (recordingData != null)
						{
							recordingData.samples.Add(sample);
						}
					}
				}
				while (!fetchThread.CancellationPending);
			}
			catch (Exception e)
			{
				Logging.error(this, LogTag.Sensor, "LSL error: " + e.ToString(), "FetchSamples", "LSL-Thread", 184);
			}
		}

		protected void notifyLoaded(bool loaded)
		{
			Loaded?.Invoke(this, loaded);
		}

		protected void notifyConnected(int dataStreams)
		{
			Connected?.Invoke(this, dataStreams);
		}

		public override string GetName()
		{
			return productName;
		}

		public override System.Guid GetGuid()
		{
			return guid;
		}

		public override string GetProductType()
		{
			return productType;
		}

		public override string GetSerialNumber()
		{
			return serialnumber;
		}

		public override string GetLicenseInformation()
		{
			return string.Empty;
		}

		public override DateTime? GetLicenseDueDate()
		{
			return dueDateUS;
		}

		public override List<Settings> GetSettings()
		{
			return new List<Settings>();
		}

		/// <summary>
		/// Hands ownership of the buffer to the caller and clears the field. Later samples are not
		/// kept in memory until Start calls initializeData again.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override object GetData()
		{
			object data;
			lock (theWriterLock)
			{
				Assert.assert(recordingData != null, "Module", "GetData", "LSL-Thread", 247);
				data = recordingData;
				recordingData = null;
			}
			return data;
		}

		public override string[] GetNodeNames()
		{
			return new string[0];
		}

		public override Node CreateNodeByIndex(int i)
		{
			return null;
		}

		/// <summary>
		/// Replaces any existing buffer under the lock, so the worker never sees a half-set field.
		/// </summary>
		protected void initializeData(int channels, int samplingRate)
		{
			lock (theWriterLock)
			{
				recordingData = new DataLSL(channels, samplingRate);
			}
		}

		/// <summary>
		/// Writes a header built from the metadata Connect gathered. sampleCount is reset so epochs
		/// in the file start at 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected bool initializeFile(StreamWriter file)
		{
			bool result;
			try
			{
				lock (theWriterLock)
				{
					// Only one writer may be attached at a time. StopRecording must clear it
					// first.
					Assert.assert(writer == null, "Module", "initializeFile", "LSL-Thread", 288);
					Assert.assert(file != null, "Module", "initializeFile", "LSL-Thread", 289);
					writer = file;
					LSLDataSerializer.writeRawDataHeader(writer, new DataLSL(channels, samplingrate)
					{
						id = productType,
						datatype = datatype,
						source = datasource
					});
					sampleCount = 0;
				}
				result = true;
			}
			catch (Exception e)
			{
				// Clears the partly set-up writer after a failure, so a later StartRecording can
				// pass the assertion above.
				finalizeFile();
				Logging.error(this, LogTag.Sensor, "LSL error: " + e.ToString(), "initializeFile", "LSL-Thread", 300);
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected bool finalizeFile()
		{
			try
			{
				lock (theWriterLock)
				{
					if (writer != null)
					{
						writer.Close();
					}
					writer = null;
				}
			}
			catch (Exception e)
			{
				Logging.error(this, LogTag.Sensor, "LSL error: " + e.ToString(), "finalizeFile", "LSL-Thread", 315);
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Load()
		{
			bool result;
			Logging.info(this, LogTag.Sensor, "Loading LSL Sensor", "Loaded", "LSL-Thread", 325);
			if (this.lslloaded)
			{
				return true;
			}
			try
			{
				this.lslloaded = true;
				this.notifyLoaded(true);
				result = true;
			}
			catch (Exception e)
			{
				this.lslloaded = false;
				this.lslConnected = false;
				this.lslDataRecorded = false;
				this.notifyLoaded(false);
				Logging.error(this, LogTag.Sensor, "LSL error: " + e.ToString(), "Loaded", "LSL-Thread", 342);
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Unload()
		{
			bool result;
			Logging.info(this, LogTag.Sensor, "Unloading LSL Sensor", "Loaded", "LSL-Thread", 350);
			if (!this.lslloaded)
			{
				return true;
			}
			try
			{
				this.lslloaded = false;
				this.notifyLoaded(false);
				result = true;
			}
			catch (Exception e)
			{
				this.lslloaded = false;
				this.lslConnected = false;
				this.lslDataRecorded = false;
				this.notifyLoaded(false);
				Logging.error(this, LogTag.Sensor, "LSL error: " + e.ToString(), "Loaded", "LSL-Thread", 367);
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Connect()
		{
			bool flag;
			Logging.info(this, LogTag.Sensor, "Connect to LSL Stream", "ConnectRecord", "Thread", 377);
			if (!this.lslloaded)
			{
				return false;
			}
			if (this.lslConnected)
			{
				return true;
			}
			try
			{
				// Waits up to 1 s for streams on the network. Only the first result is used.
				results = LSL.resolve_streams(1.0);
				if (results == null || results.Length == 0)
				{
					return false;
				}
				// The inlet is created once and reused by later Connect calls.
				if (inlet == null)
				{
					inlet = new StreamInlet(results[0], 360, 0, true, processing_options_t.proc_none);
				}
				// The stream info XML is read with DTD processing prohibited and no resolver, then
				// loaded into a DataSet.
				using (StringReader stringReader = new StringReader(inlet.info(3.2e7).as_xml()))
				using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					DataSet dataSet = new DataSet();
					dataSet.ReadXml(xmlReader);
					// Columns are taken by position from the first row: 0 name, 1 type, 2 channel
					// count, 3 nominal rate, 5 source id.
					productType = dataSet.Tables[0].Rows[0].ItemArray[0].ToString();
					datatype = dataSet.Tables[0].Rows[0].ItemArray[1].ToString();
					datasource = dataSet.Tables[0].Rows[0].ItemArray[5].ToString();
					if (int.TryParse(dataSet.Tables[0].Rows[0].ItemArray[2].ToString(), out int parsedChannels))
					{
						channels = parsedChannels;
					}
					// Parsed with the invariant culture and rounded, so "250.000000000000" gives
					// 250. A failed parse keeps the previous value.
					if (double.TryParse(dataSet.Tables[0].Rows[0].ItemArray[3].ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double parsedSamplingRate))
					{
						samplingrate = (int)Math.Round(parsedSamplingRate);
					}
					lslConnected = true;
					// Listeners receive the channel count. The error paths report 0.
					notifyConnected(channels);
					flag = true;
				}
			}
			catch (Exception e)
			{
				lslConnected = false;
				lslDataRecorded = false;
				notifyConnected(0);
				emitSensorErrorEvent(Tx.t["sensor-id-1"], new object[] { e.ToString() });
				flag = false;
			}
			return flag;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Disconnect()
		{
			bool result;
			Logging.info(this, LogTag.Sensor, "Connect to LSL Stream", "ConnectRecord", "Thread", 442);
			if (!lslConnected)
			{
				return true;
			}
			try
			{
				// CancelAsync only requests a stop. The loop exits at its next check, up to one
				// pull timeout later.
				this.fetchThread.CancelAsync();
				lslConnected = false;
				notifyConnected(0);
				result = true;
			}
			catch (Exception e)
			{
				lslConnected = false;
				notifyConnected(0);
				lslDataRecorded = false;
				emitSensorErrorEvent(Tx.t["sensor-id-1"], new object[] { e.ToString() });
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Start()
		{
			bool result;
			Logging.info(this, LogTag.Sensor, "Connect to LSL Stream", "ConnectRecord", "Thread", 474);
			if (!this.lslloaded)
			{
				return false;
			}
			if (!this.lslConnected)
			{
				return false;
			}
			try
			{
				// The buffer is created before the worker starts, so its first samples have
				// somewhere to go.
				this.initializeData(channels, samplingrate);
				// Throws if the worker is still running from an earlier Start. The catch turns
				// that into an error event and false.
				this.fetchThread.RunWorkerAsync();
				this.lslDataRecorded = true;
				this.emitSensorStatusEvent(Tx.t["sensor-id-2"], new object[0]);
				result = true;
			}
			catch (Exception e)
			{
				lslDataRecorded = false;
				emitSensorErrorEvent(Tx.t["sensor-id-1"], new object[] { e.ToString() });
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool stopImpl()
		{
			bool result;
			Logging.info(this, LogTag.Sensor, "Disconnect LSL Stream", "DisconnectRecord", "Thread", 508);
			if (!this.lslloaded)
			{
				return false;
			}
			if (!this.lslConnected)
			{
				return false;
			}
			try
			{
				this.fetchThread.CancelAsync();
				this.lslDataRecorded = false;
				this.emitSensorStatusEvent(Tx.t["sensor-id-3"], new object[0]);
				result = true;
			}
			catch (Exception e)
			{
				this.lslDataRecorded = false;
				this.emitSensorErrorEvent(Tx.t["sensor-id-1"], new object[] { e.ToString() });
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool StartRecording(StreamWriter file, string absolutePath)
		{
			Logging.info(this, LogTag.Sensor, "Start LSL Stream recording", "RecordStart", "Recording-Thread", 540);
			Assert.assert(file != null, "Module", "StartRecording", "Recording-Thread", 541);
			if (!this.lslloaded)
			{
				return false;
			}
			if (!this.lslConnected)
			{
				return false;
			}
			if (!this.lslDataRecorded)
			{
				return false;
			}
			return initializeFile(file);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool StopRecording()
		{
			Logging.info(this, LogTag.Sensor, "Stop Data Recording... not supported", "RecordStop", "Recording-Thread", 561);
			if (!this.lslloaded)
			{
				return false;
			}
			if (!this.lslConnected)
			{
				return false;
			}
			if (!this.lslDataRecorded)
			{
				return false;
			}
			return finalizeFile();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool LogEvent(EventSample node)
		{
			try
			{
				lock (theWriterLock)
				{
					if (recordingData != null)
					{
						recordingData.nodes.Add(node);
					}
					if (writer != null)
					{
						LSLDataSerializer.writeRawData(writer, node);
					}
				}
			}
			catch (Exception e)
			{
				Logging.error(this, LogTag.Sensor, "LSL error: " + e.ToString(), "LogEvent", "LSL-Thread", 590);
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static SensorLSL()
		{
			guid = new System.Guid("{438904bf-4cd7-4307-9c24-eec6d2f3c27c}");
			productName = "LabStreaming Layer";
		}
	}
}
