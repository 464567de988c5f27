/*
 * Writes and reads an LSL recording as a semicolon-separated text file with one header line, "S"
 * lines for numeric samples and five-line "E" blocks for events. The writers emit fields in the
 * exact order that loadRecordings and the v1 line parsers expect, so a change on one side needs a
 * matching change on the other. The static _tag picks the tag written to the header and is also
 * read by the sample parser, while loadRecordings keeps its own copy taken from the header.
 * Numbers are formatted and parsed with the invariant culture, so files read the same under any
 * locale.
 */
using core.sensors;
using core.util;
using core.vecmath;
using eyelogic;
using Point2d = eyelogic.Point2d;
using Point3d = eyelogic.Point3d;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace core.project {
	public class LSLDataSerializer {

		public enum LSLTag {
			OpenBCI,
			Internal
		}
		/// <summary>
		/// Shared mutable setting read by writeRawDataHeader, writeRawData and
		/// loadLSLSampleLinev3v1; set it before writing or loading a file.
		/// </summary>
		public static LSLTag _tag = LSLTag.Internal;

		/// <summary>
		/// Written after "CGLSL" in the header and read back to pick the parsers; only version 1
		/// has one.
		/// </summary>
		const int VERSION = 1;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void writeRawDataHeader(StreamWriter file, DataLSL dataLSL) {
			Assert.assert(file != null, "file != null", "LSLDataSerializer::writeRawDataHeader", "core/project/LSLDataSerializer.cs", 33);

			var tag = _tag;

			// With VERSION 1, tag Internal and 2 channels the line is
			// "CGLSL1;Internal;0;1;0;1;0;1;0;1;", and the reader uses only the first two fields.
			string header = "CGLSL";
			header += formatInt(VERSION);
			
			header += ";";
			
			if (tag == LSLTag.Internal) {
				header += LSLTag.Internal;
			
			} else if (tag == LSLTag.OpenBCI) {
				header += LSLTag.OpenBCI;
			
			} else {
				Assert.assert(false, "Tag not yet implemented for this type of serialization.", "LSLDataSerializer::writeRawDataHeader", "core/project/LSLDataSerializer.cs", 38);
			}
			header += ";";
			
			// Channel indices are written once, then three more rounds; loadRecordings takes the
			// channel count from recording.lslData.channels, not from this list.
			for (int i = 0; i < dataLSL.channels; i++) {
				header += formatInt(i);
				header += ";";
			}

			for (int i = 0; i < 3; i++) {
                for (int j = 0; j < dataLSL.channels; j++) {
					header += formatInt(j);
					header += ";";
				}
			}
			
			file.WriteLine(header);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void writeRawData(StreamWriter file, LSLSample sample) {
			Assert.assert(file != null, "file != null", "LSLDataSerializer::writeRawData", "core/project/LSLDataSerializer.cs", 117);

			var tag = _tag;

			var header = "S;";
			// Time is stored in whole microseconds: 1.5 ms becomes 1500, and Convert.ToInt64
			// rounds any fraction of a microsecond to the nearest value.
			header += Convert.ToInt64(sample.time.TotalMilliseconds * 1000d);
			header += ";";
			
			// F8 keeps eight decimals of the LSL clock; the reader parses it back with the
			// invariant culture.
			header += sample.lslTime.ToString("F8", CultureInfo.InvariantCulture);
			header += ";";
		
			header += formatInt(sample.epoch);
			header += ";";
			
			// Every value is followed by ";", so the split line ends in an empty field that the
			// reader's TryParse skips. A double.MinValue sample is written as an empty field and
			// reads back as 0 in the channel section.
			for (int i = 0; i < sample.samples.Count; i++) {
				header += formatDouble(sample.samples[i]);
				header += ";";
			}
		
			file.WriteLine(header);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void writeRawData(StreamWriter file, EventSample node) {
			Assert.assert(file != null, "file != null", "LSLDataSerializer::writeRawData", "core/project/LSLDataSerializer.cs", 125);
			// An event spans five lines, and loadRecordings reads the four after "E;" itself, so
			// their count and order must match.
			file.WriteLine("E;");
			file.WriteLine($"{(long)node.timestamp};");
			file.WriteLine($"{node.nodeID};{node.nodeVersion};");
			// The reader splits at the first '|' and drops the final character, so the value may
			// contain '|' or ';' but the key must not contain '|'.
			file.WriteLine($"{node.key}|{node.value};");
			var typeIdentifier = node.typeIdentifier;
			var internalString = node.isInternal ? "internal": "external"; 
			file.WriteLine($"{typeIdentifier};{internalString};");
			Assert.assert(node.typeIdentifier.Length != 0, "EventSample::NODE_TYPES[node.typeIdentifier] != 0", "LSLDataSerializer::writeRawData", "core/project/LSLDataSerializer.cs", 126);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static EventSample loadEventSampleLinev3(string[] lineSplits, int version, ExperimentSetup experiment) {
			// Dispatches on the header version; version is still 0 when no header line came before
			// the event.
			switch (version) {
				case 1: return loadEventSampleLinev3v1(lineSplits, experiment);
			}
			Assert.assert(false, "v not implemented", "-", "core/project/LSLDataSerializer.cs", 139);
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static EventSample loadEventSampleLinev3v1(string[] ls, ExperimentSetup eS) {
			EventSample ret;
			try {
				// Expects the six fields built in loadRecordings: timestamp, type with an optional
				// "_internal" suffix, node id as a Guid, node version, key and value. Any parse or
				// index failure is rethrown as a FormatException without the original exception.
				var d = new TimePointUS(long.Parse(ls[0]));
				var n = ls[1];
				var cid = new Guid(ls[2]);
				var v = int.Parse(ls[3]);
				var key = ls[4];
				var value = ls[5];
				var isInternal = false;
				// loadRecordings attached the suffix from the "internal" flag; stripping it
				// restores the type, so "X_internal" becomes "X" with isInternal true.
				if (n.EndsWith("_internal"))
				{
					isInternal = true;
					n = n[..^"_internal".Length];
				}
				ret = EventSample.Load(d, n, cid, v, key, value, isInternal);
			} catch {
				throw new FormatException("Event could not be read.");
			}
			return ret;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static core.sensors.LSLSample loadLSLSampleLinev3(string[] lineSplits, int version, int channels) {
			switch(version) {
				case 1: return loadLSLSampleLinev3v1(lineSplits, channels);
			}
			Assert.assert(false, "version not yet implemented", "-", "core/project/LSLDataSerializer.cs", 179);
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static core.sensors.LSLSample loadLSLSampleLinev3v1(string[] lineSplits, int channels) {
			int i = 0;
			double c;
			int j = 0;
			try { 
			var tag = _tag;
			
			var s = new core.sensors.LSLSample();
			// Fields follow writeRawData: [0] "S", [1] microseconds, [2] LSL time, [3] epoch,
			// [4..] channel values.
			var d = new TimePointUS(long.Parse(lineSplits[1]));
			// Subtracting TimePointUS.ZERO turns the stored microsecond count back into the
			// TimeSpan that was written.
			s.time = (TimeSpan)(d - TimePointUS.ZERO);

			s.lslTime = double.Parse(lineSplits[2], CultureInfo.InvariantCulture);
			s.epoch = Convert.ToInt32(lineSplits[3]);

			if (tag == LSLDataSerializer.LSLTag.Internal) {
				// A line with fewer than 4 + channels fields throws here and surfaces as a
				// FormatException; an unparsable field, including an empty one, becomes 0.
				for (i = 0; i < channels; i++) {
					if (double.TryParse(lineSplits[4 + i], NumberStyles.Float, CultureInfo.InvariantCulture, out c)) {
						s.samples.Add(c);
					} else {
						s.samples.Add(0d);
					}
				}
			} else if (tag == LSLTag.OpenBCI) {
				for (i = 0; i < channels; i++) {
					if (double.TryParse(lineSplits[4 + i], NumberStyles.Float, CultureInfo.InvariantCulture, out c)) {
						s.samples.Add(c);
					} else {
						s.samples.Add(0d);
					}
				}
			} else {
				Assert.assert(false, "Unknown Tag", "LSLDataSerializer::loadLSLSamples", "core/project/LSLDataSerializer.cs", 258);
				return new core.sensors.LSLSample();
			}

			// Up to three values after the channels are appended only when present and parsable,
			// so samples holds between channels and channels + 3 entries.
			for (j = 0; j < 3; j++) {
				if (4 + channels + j < lineSplits.Length && double.TryParse(lineSplits[4 + channels + j], NumberStyles.Float, CultureInfo.InvariantCulture, out c)) {
					s.samples.Add(c);
				}
			}
			return s;
			} catch {
				throw new FormatException("Samples could not be read.");
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool loadRecordings(Recording recording, ExperimentSetup experiment, DirectoryInfo recordingDir) {
			string[] lineSplits = null;
			core.sensors.LSLSample lslsample = null;
			EventSample eventSample = null;
			string textLine;
			int version = 0;
			int channels = 0;
			StreamReader recordingReader;
			var lslTag = _tag;
			// The file name is fixed, and FileMode.Open throws when the file is missing, before
			// the try block, so no reader is left open in that case.
			var textToRawFile = Path.Combine(recordingDir.ToString(), "recording.rawdata");

			channels = recording.lslData.channels;
			recordingReader = new StreamReader(new FileStream(textToRawFile, FileMode.Open));
			try
			{
				while (true)
				{
					// A null lineSplits means the next line must be read; each branch resets it
					// after consuming its record.
					if (lineSplits == null) {
						var line = recordingReader.ReadLine();
						// Reaching end of file without an "EOF" line also counts as success; the
						// method only returns true and reports failures as exceptions.
						if (line == null) {
							return true;
						}
						lineSplits = line.Split(';');
					}
					
					textLine = lineSplits[0];
					if (textLine == "E") {
						string[] time = recordingReader.ReadLine().Split(';');
						string[] node = recordingReader.ReadLine().Split(';');
						string keyValue = recordingReader.ReadLine();
						string[] type = recordingReader.ReadLine().Split(';');
						int bar = keyValue.IndexOf('|');
						// Rebuilds the six-field layout loadEventSampleLinev3v1 expects, folding
						// the internal flag into the type as "_internal"; keyValue[(bar + 1)..^1]
						// drops the trailing ';', so "k|v;" gives key "k" and value "v".
						lineSplits = new[] { time[0], type[1] == "internal" ? type[0] + "_internal" : type[0], node[0], node[1], keyValue[..bar], keyValue[(bar + 1)..^1] };
						eventSample = loadEventSampleLinev3(lineSplits, version, experiment);
						recording.lslData.nodes.Add(eventSample);
						lineSplits = null;
					} else if (textLine == "S") {
						if (lslTag == LSLTag.Internal || lslTag == LSLTag.OpenBCI) {
							lslsample = loadLSLSampleLinev3(lineSplits, version, channels);
						} else {
							Assert.assert(false, "Unknown Tag", "LSLDataSerializer::loadRecordings", "core/project/LSLDataSerializer.cs", 280);
						}

						recording.lslData.samples.Add(lslsample);
						lineSplits = null;
					} else if (textLine.StartsWith("CGLSL")) {
						// "CGLSL1" yields version 1; the tag name in field 1 must match an LSLTag
						// member exactly or Enum.Parse throws.
						version = int.Parse(textLine.Substring(5));
						lslTag = Enum.Parse<LSLTag>(lineSplits[1]);
						
						lineSplits = null;
					} else if (textLine == "EOF") {
						return true;
					} else {
						throw new InvalidDataException("Unknown prefix when reading from recording");
					}
				}
			}
			finally 
			{
				if (recordingReader != null) {
					recordingReader.Dispose();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string formatInt(int a)
		{
			// int.MinValue serves as the "no value" marker and is written as an empty field.
			if (a != int.MinValue)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}", a);
			}
			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string formatDouble(double a)
		{
			if (a != double.MinValue)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}", a);
			}
			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string formatPoint2d(Point2d a)
		{
			if (a.x != double.MinValue && a.y != double.MinValue)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0},{1}", a.x, a.y);
			}
			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string formatPoint3d(Point3d a)
		{
			if (a.x != double.MinValue && a.y != double.MinValue && a.z != double.MinValue)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", a.x, a.y, a.z);
			}
			return "";
		}
		/// <summary>
		/// Reverses formatDouble: an empty field becomes the double.MinValue marker.
		/// </summary>
		private static double parseDouble(string[] a, int b)
		{
			if (a[b] != string.Empty)
			{
				return double.Parse(a[b], CultureInfo.InvariantCulture);
			}
			return double.MinValue;
		}

		/// <summary>
		/// Reads x and y from two adjacent array entries, whereas formatPoint2d joins them with a
		/// comma inside one field.
		/// </summary>
		private static Point2d parsePoint2d(string[] a, int b)
		{
			if (a[b] != string.Empty && a[b + 1] != string.Empty)
			{
				return new Point2d(double.Parse(a[b], CultureInfo.InvariantCulture), double.Parse(a[b + 1], CultureInfo.InvariantCulture));
			}
			return new Point2d(double.MinValue, double.MinValue);
		}

		private static Point3d parsePoint3d(string[] a, int b)
		{
			if (a[b] != string.Empty && a[b + 1] != string.Empty && a[b + 2] != string.Empty)
			{
				return new Point3d(double.Parse(a[b], CultureInfo.InvariantCulture), double.Parse(a[b + 1], CultureInfo.InvariantCulture), double.Parse(a[b + 2], CultureInfo.InvariantCulture));
			}
			return new Point3d(double.MinValue, double.MinValue, double.MinValue);
		}
	}
}
