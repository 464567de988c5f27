using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using core.eventdetection;
using core.project;
using core.system;
using core.vecmath;

namespace core.recording
{
    /// <summary>
    /// Base of the table exporters: one row per event sample and per fixation of each exported recording.
    /// </summary>
    public abstract class TableExporter : IDisposable
    {
        public abstract class Column
        {
            public string name;

            protected Column(string name) {
                this.name = name;
            }

            public abstract string format(object? value);

            public abstract EnumValue<CellValues> getDataType();
        }

        public class Row : List<object>
        {
        }

        protected List<Column> _columns;
        protected bool _disposed;

        protected TableExporter(CultureInfo culture = null)
        {
            _columns = new List<Column> {
                new StringColumn("Recording"),
                new TimestampColumn("Timestamp [us]", culture),
                new StringColumn("Type"),
                new StringColumn("Node"),
                new NumberColumn("Node version", 0, culture),
                new StringColumn("Key"),
                new StringColumn("Value"),
                new MilliSecondsColumn("Duration [ms]", culture),
                new NumberColumn("X", 3, culture),
                new NumberColumn("Y", 3, culture)
            };
        }

        protected abstract void write(Row row);

        protected abstract void Dispose(bool disposing);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary> Row following the header, as in the raw data file: the program version that wrote the table. </summary>
        protected void exportMetaInfo()
        {
            write(new Row { null, null, "header", null, null, "version", ProductInfo.versionStr, null, null, null });
        }

        public void export(Recording recording)
        {
            var rows = new List<(TimePointUS time, Row row)>();
            foreach (EventSample sample in recording.events)
                rows.Add((sample.timestamp, new Row { recording.Name, sample.timestamp, sample.typeIdentifier + (sample.isInternal ? "_internal" : string.Empty),
                    sample.nodeID.ToString(), sample.nodeVersion, sample.key, sample.value, null, null, null }));
            if (recording.preprocessedData != null)
                foreach (Fixation fixation in recording.preprocessedData.getFixations())
                    rows.Add((fixation.tStartUS, new Row { recording.Name, fixation.tStartUS, "FX", null, null, null, null,
                        fixation.durationUS, fixation.pos.x, fixation.pos.y }));
            foreach (var entry in rows.OrderBy(entry => entry.time))
                write(entry.row);
        }
    }
}
