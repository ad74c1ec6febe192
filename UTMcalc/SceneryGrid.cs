/*
 * Draws a scenery preview on a transparent WinForms control: a boundary rectangle sized by the
 * fractional tile counts, with a grid of whole square tiles over it. Every property setter
 * invalidates the control, so any change triggers a repaint through OnPaint. OnPaint sizes all
 * cells with TilePixels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace UTMcalc
{
    public class SceneryGrid : Control
    {
        Color boundaryGridColor = System.Drawing.Color.Red;
        Color tileGridColor = System.Drawing.Color.Green;
        /// <summary>
        /// Fractional tile counts of the boundary, compared against the whole counts so that the
        /// larger count of each pair decides the cell size.
        /// </summary>
        float boundaryTilesX = 1.0f;
        float boundaryTilesY = 1.0f;
        int tilesX = 1;
        int tilesY = 1;

        public Color BoundaryGridColor { get { return boundaryGridColor; } set { boundaryGridColor = value; this.Invalidate(); } }
        public Color TileGridColor { get { return tileGridColor; } set { tileGridColor = value; this.Invalidate(); } }
        public float BoundaryTilesX { get { return boundaryTilesX; } set { boundaryTilesX = value; this.Invalidate(); } }
        public float BoundaryTilesY { get { return boundaryTilesY; } set { boundaryTilesY = value; this.Invalidate(); } }
        public int TilesX { get { return tilesX; } set { tilesX = value; this.Invalidate(); } }
        public int TilesY { get { return tilesY; } set { tilesY = value; this.Invalidate(); } }

        private System.ComponentModel.IContainer components = null;

        public SceneryGrid()
        {
            InitializeComponent();
            // The style must be enabled before BackColor is set to Transparent, because Control
            // rejects a transparent back color otherwise.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Side of one square cell in pixels. Per axis it divides the size by whichever count is
        /// larger, whole or fractional, then takes the smaller axis result, truncates it and
        /// subtracts 1. E.g. 300x200 pixels with TilesX 3, BoundaryTilesX 2.5, TilesY 2 and
        /// BoundaryTilesY 1.5 gives 100 and 100, so 99. A zero count makes its quotient infinite,
        /// so the other count decides.
        /// </summary>
        private int TilePixels()
        {
            float tsW;
            if (this.Width / (float)TilesX > this.Width / BoundaryTilesX)
                tsW = this.Width / BoundaryTilesX;
            else
                tsW = this.Width / (float)TilesX;
            float tsH;
            if (this.Height / (float)TilesY > this.Height / BoundaryTilesY)
                tsH = this.Height / BoundaryTilesY;
            else
                tsH = this.Height / (float)TilesY; 
            if (tsW < tsH)
                return Convert.ToInt32(Math.Truncate(tsW)) - 1;
            else 
                return Convert.ToInt32(Math.Truncate(tsH)) - 1;
        }

        protected override void OnPaint(PaintEventArgs pe)
        { 
            Graphics g = pe.Graphics;

            // The boundary and every tile start 1 pixel in, matching the pixel that TilePixels
            // takes off each cell.
            using (Pen boundaryPen = new Pen(BoundaryGridColor, 3))
                g.DrawRectangle(boundaryPen, 1, 1, TilePixels() * BoundaryTilesX, TilePixels() * BoundaryTilesY);

            for (int x = 0; x < TilesX; x++)
            {
                for (int y = 0; y < TilesY; y++)
                {
                    // A new pen per tile is disposed at once by the using block, and TilePixels is
                    // recomputed on every call.
                    using (Pen tilePen = new Pen(TileGridColor, 2))
                        g.DrawRectangle(tilePen, (x*TilePixels())+1, (y*TilePixels())+1, TilePixels(), TilePixels());
                }
            }

            base.OnPaint(pe);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
