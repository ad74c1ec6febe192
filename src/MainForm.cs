/*
 * Builds a two-tab window in code and wires each tab to a static calculator. The UTM tab copies
 * six numeric inputs into SceneryCalc's static properties. It then reads back what SceneryCalc
 * derives, writes that as text and hands the tile counts to a SceneryGrid for drawing. The water
 * tab copies a folder path and a checkbox into Waterizer's static settings before starting one of
 * two jobs, and Waterizer's log lines come back through a delegate into the log box.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TextureWater;
using UTMcalc;

namespace SceneryTools
{
    /// <summary>
    /// The main window: one tab for each part of the program.
    /// </summary>
    public class MainForm : Form
    {
        internal TabControl tabs;
        internal TabPage utmTab;
        internal NumericUpDown nwLat, nwLon, seLat, seLon, wholeTilesX, wholeTilesY;
        internal Button calculate;
        internal TextBox results;
        internal SceneryGrid grid;
        internal TabPage waterTab;
        internal TextBox folder, log;
        internal CheckBox runNvdxt;
        internal Button chunkify, processChunks;

        public MainForm()
        {
            InitializeComponent();
            // Waterizer.LogLine is static, so the most recently built form receives every log line
            // and a later MainForm replaces this hook.
            Waterizer.LogLine = s => log.AppendText(s + Environment.NewLine);
        }

        /// <summary>
        /// Sets SceneryCalc from the inputs, then shows what it derives and draws the area.
        /// </summary>
        private void Calculate_Click(object sender, EventArgs e)
        {
            double tLat = (double)nwLat.Value, tLon = (double)nwLon.Value;
            double bLat = (double)seLat.Value, bLon = (double)seLon.Value;
            BoundaryResult area = new BoundaryResult(tLat, tLon, bLat, bLon);
            // Every SceneryCalc input is set before any derived value is read below, because
            // TilesX, the sizes, the UTM corners and the calibration points all come from this
            // shared static state.
            SceneryCalc.BoundaryCoords = area;
            // The zone is taken from both longitudes: for 6.0 and 7.0 it is 32.
            SceneryCalc.Zone = SceneryCalc.GetCenterZone(tLon, bLon);
            // The hemisphere comes from the north-west latitude alone; SameHemisphereCheck below
            // reports corners that disagree.
            SceneryCalc.South = tLat < 0;
            SceneryCalc.WholeTilesX = (int)wholeTilesX.Value;
            SceneryCalc.WholeTilesY = (int)wholeTilesY.Value;

            double tilesX = SceneryCalc.TilesX, tilesY = SceneryCalc.TilesY;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Zone: " + SceneryCalc.Zone + (SceneryCalc.South ? " south" : " north"));
            sb.AppendLine("Tiles: " + tilesX.ToString("F2") + " x " + tilesY.ToString("F2"));
            // A failed check only adds a line, so the results are still shown and the grid is
            // still drawn.
            if (!UtmCalcCore.MultipleZoneCheck(area))
                sb.AppendLine("Check failed: the area spans more than one UTM zone");
            if (!UtmCalcCore.SameHemisphereCheck(area))
                sb.AppendLine("Check failed: the area is not in one hemisphere");
            if (!UtmCalcCore.Over180MeridianCheck(area))
                sb.AppendLine("Check failed: the area crosses the 180 degree meridian");
            if (!UtmCalcCore.WholeTileSizeCheck(area))
                sb.AppendLine("Check failed: the area is not a whole number of tiles");
            sb.AppendLine("Size: " + SceneryCalc.WidthKm.ToString("F2") + " x " + SceneryCalc.HeightKm.ToString("F2") + " km");
            UtmCoords tl = SceneryCalc.TopLeftUtmTrunc;
            UtmCoords br = SceneryCalc.GetBottomRightUtm();
            sb.AppendLine("Top left UTM: " + tl.Easting.ToString("F0") + ", " + tl.Northing.ToString("F0"));
            sb.AppendLine("Bottom right UTM: " + br.Easting.ToString("F0") + ", " + br.Northing.ToString("F0"));
            foreach (Calibration cp in Enum.GetValues(typeof(Calibration)))
            {
                LatLonCoords ll = SceneryCalc.GetCalibrationPoint(cp);
                sb.AppendLine(cp + ": " + ll.Latitude.ToString("F6") + ", " + ll.Longitude.ToString("F6"));
            }
            results.Text = sb.ToString();

            // The outline uses the boundary's fractional tile size, and the inner tiles use the
            // whole tile counts.
            grid.BoundaryTilesX = (float)tilesX;
            grid.BoundaryTilesY = (float)tilesY;
            grid.TilesX = SceneryCalc.WholeTilesX;
            grid.TilesY = SceneryCalc.WholeTilesY;
        }

        /// <summary>
        /// Hands the folder and the nvDXT choice to Waterizer, then runs the clicked job.
        /// </summary>
        private void Waterize_Click(object sender, EventArgs e)
        {
            Waterizer.InputFolder = folder.Text;
            Waterizer.Nvdxt = runNvdxt.Checked;
            // Both job buttons share this handler, and the sender picks the job; settings are
            // copied on every click, so edits to the folder box take effect.
            if (sender == chunkify)
                Waterizer.ChunkifyTiles();
            else
                Waterizer.ProcessChunks();
        }

        private NumericUpDown AddInput(Control parent, string label, int row, decimal min, decimal max, int decimals)
        {
            parent.Controls.Add(new Label { Text = label, Location = new Point(10, 14 + row * 28), AutoSize = true });
            // Rows are 28 px apart with each label 4 px below its box's top. Inputs with decimals
            // step by 0.1, and whole-number inputs step by 1.
            NumericUpDown n = new NumericUpDown { Location = new Point(150, 10 + row * 28), Width = 110, Minimum = min, Maximum = max, DecimalPlaces = decimals, Increment = decimals > 0 ? 0.1m : 1m };
            parent.Controls.Add(n);
            return n;
        }

        private void InitializeComponent()
        {
            this.tabs = new TabControl { Dock = DockStyle.Fill };
            this.utmTab = new TabPage("UTM calc");
            this.nwLat = AddInput(utmTab, "North-west latitude", 0, -90, 90, 6);
            this.nwLon = AddInput(utmTab, "North-west longitude", 1, -180, 180, 6);
            this.seLat = AddInput(utmTab, "South-east latitude", 2, -90, 90, 6);
            this.seLon = AddInput(utmTab, "South-east longitude", 3, -180, 180, 6);
            this.wholeTilesX = AddInput(utmTab, "Whole tiles X", 4, 1, 1000, 0);
            this.wholeTilesY = AddInput(utmTab, "Whole tiles Y", 5, 1, 1000, 0);
            this.calculate = new Button { Text = "Calculate", Location = new Point(150, 180), Width = 110 };
            this.calculate.Click += Calculate_Click;
            this.results = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(10, 215), Size = new Size(350, 300) };
            this.grid = new SceneryGrid { Location = new Point(380, 10), Size = new Size(400, 505) };
            this.utmTab.Controls.AddRange(new Control[] { calculate, results, grid });
            this.tabs.TabPages.Add(utmTab);

            this.waterTab = new TabPage("Texture water");
            this.waterTab.Controls.Add(new Label { Text = "Folder", Location = new Point(10, 14), AutoSize = true });
            this.folder = new TextBox { Location = new Point(70, 10), Width = 710 };
            this.runNvdxt = new CheckBox { Text = "Run nvDXT", Checked = true, Location = new Point(70, 40), AutoSize = true };
            this.chunkify = new Button { Text = "Chunkify tiles", Location = new Point(200, 38), Width = 120 };
            this.processChunks = new Button { Text = "Process chunks", Location = new Point(330, 38), Width = 120 };
            this.chunkify.Click += Waterize_Click;
            this.processChunks.Click += Waterize_Click;
            this.log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Location = new Point(10, 75), Size = new Size(770, 440) };
            this.waterTab.Controls.AddRange(new Control[] { folder, runNvdxt, chunkify, processChunks, log });
            this.tabs.TabPages.Add(waterTab);

            this.Text = "Scenery tools";
            this.ClientSize = new Size(800, 560);
            this.Controls.Add(tabs);
        }
    }
}
