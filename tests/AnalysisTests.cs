using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using core.analysis;
using core.eventdetection;
using core.project;
using core.recording;
using core.sensors;
using core.vecmath;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using Xunit;

namespace tests
{
    public class AnalysisTests
    {
        // 1000 x 600 px on 500 x 300 mm, 100 Hz; the eyes sit about half a metre in front of the screen.
        private static Recording makeGazeRecording()
        {
            var data = new DataEL(100, StimulusFactory.create(new Vector2d(500, 300), 1000, 600, 0, 0, 20));
            long t = 1_000_000;
            void add(double x, double y, bool valid = true)
            {
                double v = valid ? 0 : double.MinValue;
                data.samples.Add(new eyelogic.GazeSample {
                    timestampMicroSec = t,
                    porLeft = new eyelogic.Point2d(valid ? x : v, valid ? y : v),
                    porRight = new eyelogic.Point2d(valid ? x : v, valid ? y : v),
                    eyePositionLeft = new eyelogic.Point3d(valid ? -30 : v, valid ? 600 : v, valid ? 170 : v),
                    eyePositionRight = new eyelogic.Point3d(valid ? 30 : v, valid ? 600 : v, valid ? 170 : v)
                });
                t += 10_000;
            }
            for (int i = 0; i < 30; i++) add(300, 300 + i % 2);          // fixation A
            for (int i = 1; i <= 3; i++) add(300 + 100 * i, 300);        // saccade
            for (int i = 0; i < 30; i++) add(700, 300 + i % 2, i < 10 || i > 12); // fixation B with a 30 ms loss
            for (int i = 0; i < 50; i++) add(0, 0, false);               // blink of 500 ms
            for (int i = 0; i < 30; i++) add(700, 300 + i % 2);          // fixation C
            return new Recording("gaze", Path.GetTempPath(), DateTime.Now, TimeSpan.FromSeconds(2), 1, new List<EventSample>(), data, null);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void preprocessFindsFixationsBetweenSaccadesAndBlinks(bool restrictBasePoint)
        {
            Recording recording = makeGazeRecording();
            Assert.True(recording.preprocess(new ETEventDetection.EventParameters { RESTRICT_BASE_POINT_MOVEMENT = restrictBasePoint }));

            List<Fixation> fixations = recording.preprocessedData.getFixations();
            Assert.Equal(3, fixations.Count);
            // pixel (300|700, 300) in the stimulus space of a 1000 x 600 screen
            Assert.Equal(new[] { -0.667, 0.667, 0.667 }, fixations.Select(f => Math.Round(f.pos.x, 3)));
            Assert.All(fixations, f => Assert.InRange(f.pos.y, -0.01, 0.01));
            // B runs over the short loss of tracking, the blink separates B and C
            Assert.InRange(fixations[1].durationUS.Value, 250_000, 300_000);
            Assert.True(fixations[1].tEndUS.Value <= 1_000_000 + 63 * 10_000);
            Assert.True(fixations[2].tStartUS.Value >= 1_000_000 + 113 * 10_000);
            Assert.Equal(1_000_000 + 142 * 10_000, recording.preprocessedData.endUS.Value);
        }

        [Fact]
        public async Task heatMapShowsThePointsOfTheTimeInterval()
        {
            var heatMap = new HeatMapAsyncAccess(80, 60, 5);
            var dataSet = new HeatMapAsyncAccess.DataSet { isActive = true };
            dataSet.data.Add(new HeatMapAsyncAccess.DataPoint { position = new Point2i(20, 30), timePoint = TimeSpan.FromSeconds(1), duration = new DurationUS(200_000) });
            dataSet.data.Add(new HeatMapAsyncAccess.DataPoint { position = new Point2i(60, 30), timePoint = TimeSpan.FromSeconds(5), duration = new DurationUS(200_000) });
            int[] field = null;
            int alpha(int x, int y) => (field[y * 80 + x] >> 24) & 0xFF;
            int red(int x, int y) => (field[y * 80 + x] >> 16) & 0xFF;
            int blue(int x, int y) => field[y * 80 + x] & 0xFF;

            heatMap.requestUpdateInterval(TimeSpan.Zero, TimeSpan.FromSeconds(2));
            await heatMap.computeDatasetsAsync(new[] { dataSet }, 0.8, colors => field = colors);
            Assert.Equal(80 * 60, field.Length);
            Assert.Equal((255, 0, 204), (red(20, 30), blue(20, 30), alpha(20, 30)));   // the hottest spot: red, full opacity
            Assert.InRange(alpha(25, 30), 1, 203);                                      // blurred around it
            Assert.Equal(alpha(15, 30), alpha(25, 30));
            Assert.Equal(0, alpha(60, 30));                                             // outside the interval

            heatMap.requestUpdateInterval(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(6));
            await heatMap.computeDatasetsAsync(new[] { dataSet }, 0.8, colors => field = colors);
            Assert.Equal(0, alpha(20, 30));
            Assert.Equal((255, 204), (red(60, 30), alpha(60, 30)));
        }

        [Fact]
        public void agingSetKeepsItemsOfTheSameTimestampInTimeOrder()
        {
            var set = new core.util.AgingSet<int>(new DurationUS(150_000));
            TimePointUS now = TimePointUS.nowUnixUTC;
            set.add(2, now);
            set.add(3, now);
            set.add(1, now - new DurationUS(1_000));
            set.add(0, now - new DurationUS(1_000_000));
            Assert.Equal(new[] { 1, 2, 3 }, set.get());
        }

        private static Recording makeEventRecording(string name = "participant 1")
        {
            var node = Guid.NewGuid();
            var events = new List<EventSample> {
                new EventSampleNode(new TimePointUS(1_000_000), node, 2, "Stimulus"),
                new EventSampleState(new TimePointUS(1_500_000), node, 2, "score", "7", true),
                new EventSampleEvent(new TimePointUS(2_000_000), node, 2, "key", "Space")
            };
            var fixations = new List<Fixation> {
                new Fixation { pos = new Point2d(0.25, -0.5), tStartUS = new TimePointUS(1_200_000), tEndUS = new TimePointUS(1_320_500) }
            };
            return new Recording(name, Path.GetTempPath(), DateTime.Now, TimeSpan.FromSeconds(2), 1, events, null, new ETPreprocessedData(fixations));
        }

        private static void withDecimalComma(Action action)
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try { action(); }
            finally { CultureInfo.CurrentCulture = previous; }
        }

        [Fact]
        public void xlsxExportWritesInvariantNumbersAndAValidSheetName()
        {
            string path = Path.Combine(Path.GetTempPath(), $"{DateTime.Now:yyyy-MM-dd} 'A project with a long name' export record 'participant 1'.xlsx");
            withDecimalComma(() => {
                Assert.True(TableExporterFactory.isValidFilePath(path));
                using (TableExporter exporter = TableExporterFactory.create(path, true))
                    exporter.export(makeEventRecording());
            });

            using (var document = SpreadsheetDocument.Open(path, false))
            {
                Assert.Empty(new OpenXmlValidator().Validate(document));
                Sheet sheet = document.WorkbookPart.Workbook.Descendants<Sheet>().Single();
                Assert.InRange(sheet.Name.Value.Length, 1, 31);
                var rows = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>()
                    .Select(row => row.Elements<Cell>().ToList()).ToList();
                Assert.Equal(new[] { "Recording", "Timestamp [us]", "Type", "Node", "Node version", "Key", "Value", "Duration [ms]", "X", "Y" },
                    rows[0].Select(cell => cell.CellValue.Text));
                // header, meta info, then events and fixations in time order
                Assert.Equal(new[] { "ND", "FX", "ST_internal", "EV" }, rows.Skip(2).Select(row => row[2].CellValue.Text));
                List<Cell> fixation = rows[3];
                Assert.Equal(CellValues.Number, fixation[7].DataType.Value);
                Assert.Equal(new[] { "1200000", "120.500", "0.250", "-0.500" },
                    new[] { 1, 7, 8, 9 }.Select(i => fixation[i].CellValue.Text));
                Assert.Equal(120.5, double.Parse(fixation[7].CellValue.Text, CultureInfo.InvariantCulture));
            }
            File.Delete(path);
        }

        [Fact]
        public void csvExportWritesTheUsersCulture()
        {
            string path = Path.Combine(Path.GetTempPath(), "analysis export.Csv");
            withDecimalComma(() => {
                Assert.True(TableExporterFactory.isValidFilePath(path));
                using (TableExporter exporter = TableExporterFactory.create(path, false))
                    exporter.export(makeEventRecording());
            });

            string[] lines = File.ReadAllLines(path);
            Assert.Equal(4, lines.Length);
            Assert.Equal("participant 1;1200000;FX;;;;;120,500;0,250;-0,500;", lines[1]);
            Assert.StartsWith("participant 1;2000000;EV;", lines[3]);
            Assert.EndsWith(";2;key;Space;;;;", lines[3]);

            // A value holding the separator stays one quoted cell.
            using (TableExporter exporter = TableExporterFactory.create(path, false))
                exporter.export(makeEventRecording("participant; 1"));
            Assert.StartsWith("\"participant; 1\";1200000;FX;", File.ReadAllLines(path)[1]);
            File.Delete(path);
        }
    }
}
