/*
 * Tests the UTM calculator through MainForm's UTM tab and directly through UtmCalcCore,
 * SceneryCalc and SceneryGrid. The tab test fills the inputs, clicks Calculate and compares the
 * text with what SceneryCalc now holds. The other tests check the projection against fixed
 * numbers, round trips, zone borders, the four area checks, the calibration corners and the grid's
 * drawing. Expected sizes are multiples of 23040 m, the tile edge these tests use.
 */
using System;
using System.Drawing;
using SceneryTools;
using UTMcalc;
using Xunit;

// SceneryCalc and Waterizer are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SceneryTools.Tests
{
    public class UtmCalcTests
    {
        [Fact]
        public void UtmTabCalculatesTheArea()
        {
            using (MainForm form = new MainForm())
            {
                // Showing the form creates its controls, and PerformClick raises Click only on a
                // button that can be selected.
                form.Show();
                form.tabs.SelectedTab = form.utmTab;
                form.nwLat.Value = 46.5m; form.nwLon.Value = 6.0m;
                form.seLat.Value = 45.9m; form.seLon.Value = 7.0m;
                form.wholeTilesX.Value = 4; form.wholeTilesY.Value = 3;
                form.calculate.PerformClick();

                string text = form.results.Text;
                Assert.Contains("Zone: 32 north", text);
                Assert.Contains("Tiles: " + SceneryCalc.TilesX.ToString("F2") + " x " + SceneryCalc.TilesY.ToString("F2"), text);
                // The boundary spans about 3.26 by 3.00 tiles while 4 by 3 whole tiles are asked
                // for, so the whole tile check fails.
                Assert.Equal(3.26, SceneryCalc.TilesX, 2);
                Assert.Equal(3.00, SceneryCalc.TilesY, 2);
                // The size follows the whole tile counts, not the boundary: 4 × 23.04 = 92.16 km
                // and 3 × 23.04 = 69.12 km.
                Assert.Contains("Size: " + 92.16.ToString("F2") + " x " + 69.12.ToString("F2") + " km", text);
                Assert.Contains("Check failed: the area is not a whole number of tiles", text);
                // Only the multiple zone failure contains "UTM zone", so its absence shows 6.0 to
                // 7.0 stays in zone 32.
                Assert.DoesNotContain("UTM zone", text);
                Assert.Contains("Bottom right UTM: " + SceneryCalc.GetBottomRightUtm().Easting.ToString("F0"), text);
                Assert.Contains("BottomRight: ", text);
                Assert.Equal((float)SceneryCalc.TilesX, form.grid.BoundaryTilesX);
                Assert.Equal((float)SceneryCalc.TilesY, form.grid.BoundaryTilesY);
                Assert.Equal(4, form.grid.TilesX);
                Assert.Equal(3, form.grid.TilesY);

                // An area across a zone border shows its failing check.
                form.nwLon.Value = 5.0m;
                // Longitude 5.0 lies in zone 31 and 7.0 in zone 32.
                form.calculate.PerformClick();
                Assert.Contains("Check failed: the area spans more than one UTM zone", form.results.Text);
            }
        }

        [Fact]
        public void ForwardProjectionOnTheCentralMeridian()
        {
            // At 45° the meridian arc is 4984944.38 m. On zone 32's central meridian, 9° E, the
            // easting is the 500000 m false easting and the northing is that arc scaled by 0.9996.
            Assert.Equal(4984944.38, UtmCalcCore.ArcLengthOfMeridian(UtmCalcCore.DegToRad(45)), 2);
            UtmCoords p = UtmCalcCore.LatLonDgrsToUtmCoords(45, 9, 32);
            Assert.Equal(500000, p.Easting, 6);
            Assert.Equal(0.9996 * 4984944.38, p.Northing, 1);
        }

        [Theory]
        [InlineData(46.2, 6.6, 32, false)]
        [InlineData(-33.9, 18.4, 34, true)]
        public void RoundTripBackToDegrees(double lat, double lon, int zone, bool south)
        {
            UtmCoords p = UtmCalcCore.LatLonDgrsToUtmCoords(lat, lon, zone);
            Assert.Equal(south, p.SouthHemi);
            // The inverse needs the zone and the south flag set by the forward projection, and it
            // returns within seven decimals of the start.
            LatLonCoords ll = UtmCalcCore.UtmCoordsToLatLonDgrs(p.Easting, p.Northing, zone, south);
            Assert.Equal(lat, ll.Latitude, 7);
            Assert.Equal(lon, ll.Longitude, 7);
        }

        [Fact]
        public void ZoneOfALongitude()
        {
            // Zones are 6° wide, so -3 gives 30, and 6 starts zone 32 while 5.99 is still in 31.
            Assert.Equal(30, UtmCalcCore.UtmZoneFromLon(-3));
            Assert.Equal(31, UtmCalcCore.UtmZoneFromLon(5.99));
            Assert.Equal(32, UtmCalcCore.UtmZoneFromLon(6));
            // For 2 to 8 the result is 31, even though 8 lies in zone 32.
            Assert.Equal(31, SceneryCalc.GetCenterZone(2, 8));
        }

        [Fact]
        public void AreaChecksPassAndFail()
        {
            BoundaryResult ok = new BoundaryResult(46.5, 6.0, 45.9, 7.0);
            Assert.True(UtmCalcCore.MultipleZoneCheck(ok));
            Assert.True(UtmCalcCore.SameHemisphereCheck(ok));
            Assert.True(UtmCalcCore.Over180MeridianCheck(ok));
            // The tab test's area passes every check except the whole tile one.
            Assert.False(UtmCalcCore.WholeTileSizeCheck(ok));

            Assert.False(UtmCalcCore.MultipleZoneCheck(new BoundaryResult(46.5, 5.0, 45.9, 7.0)));
            // Latitudes 1 and -1 straddle the equator; in the next line, longitudes 179 and -179
            // straddle the 180° meridian.
            Assert.False(UtmCalcCore.SameHemisphereCheck(new BoundaryResult(1, 10, -1, 11)));
            Assert.False(UtmCalcCore.Over180MeridianCheck(new BoundaryResult(10, 179, 9, -179)));

            // Corners are taken from UTM points 2 × 23040 m apart east and 23040 m apart north, so
            // the area is exactly 2 by 1 tiles.
            LatLonCoords tl = UtmCalcCore.UtmCoordsToLatLonDgrs(300000.5, 5100000.5, 32);
            LatLonCoords br = UtmCalcCore.UtmCoordsToLatLonDgrs(300000.5 + 2 * 23040, 5100000.5 - 23040, 32);
            Assert.True(UtmCalcCore.WholeTileSizeCheck(new BoundaryResult(tl.Latitude, tl.Longitude, br.Latitude, br.Longitude)));
        }

        [Fact]
        public void CalibrationCornersLieOnOneRectangleOfWholeTiles()
        {
            SceneryCalc.BoundaryCoords = new BoundaryResult(-33.5, 18.2, -34.1, 19.0);
            SceneryCalc.Zone = 34;
            SceneryCalc.South = true;
            SceneryCalc.WholeTilesX = 3;
            SceneryCalc.WholeTilesY = 2;
            UtmCoords tl = SceneryCalc.TopLeftUtmTrunc;
            // TopLeftUtmTrunc drops the fraction of the easting. Near 33.5° S the northing
            // includes the southern false northing, so it is above 6000000.
            Assert.Equal(Math.Truncate(tl.Easting), tl.Easting);
            Assert.True(tl.Northing > 6000000);

            // Each corner is the top-left corner moved by whole 23040 m tiles, 3 east and 2 south.
            // Each calibration point projected back must land on its corner to 2 decimals.
            double[,] expected = {
                { tl.Easting, tl.Northing }, { tl.Easting + 3 * 23040, tl.Northing },
                { tl.Easting, tl.Northing - 2 * 23040 }, { tl.Easting + 3 * 23040, tl.Northing - 2 * 23040 } };
            Calibration[] corners = { Calibration.TopLeft, Calibration.TopRight, Calibration.BottomLeft, Calibration.BottomRight };
            for (int i = 0; i < 4; i++)
            {
                LatLonCoords ll = SceneryCalc.GetCalibrationPoint(corners[i]);
                UtmCoords p = UtmCalcCore.LatLonDgrsToUtmCoords(ll.Latitude, ll.Longitude, 34);
                Assert.Equal(expected[i, 0], p.Easting, 2);
                Assert.Equal(expected[i, 1], p.Northing, 2);
            }
        }

        [Fact]
        public void GridPaintsOutlineAndTilesInTheirColours()
        {
            using (SceneryGrid grid = new SceneryGrid { Size = new Size(200, 200) })
            using (Bitmap bmp = new Bitmap(200, 200))
            {
                grid.BoundaryGridColor = Color.Blue;
                grid.TileGridColor = Color.Yellow;
                grid.BoundaryTilesX = 1.5f;
                grid.BoundaryTilesY = 1.5f;
                grid.DrawToBitmap(bmp, new Rectangle(0, 0, 200, 200));

                // Tiles are 132 px: the outline ends near 199, the one whole tile at 133.
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(199, 100).ToArgb());
                // (133, 60) lies on the vertical tile line, and (60, 133) lies on the horizontal
                // one.
                Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(133, 60).ToArgb());
                Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(60, 133).ToArgb());

                // An area smaller than one tile has no whole tiles; its outline is still drawn.
                grid.TilesX = 0;
                grid.TilesY = 0;
                grid.BoundaryTilesX = 0.75f;
                grid.BoundaryTilesY = 0.75f;
                using (Bitmap small = new Bitmap(200, 200))
                {
                    grid.DrawToBitmap(small, new Rectangle(0, 0, 200, 200));
                    Assert.Equal(Color.Blue.ToArgb(), small.GetPixel(199, 100).ToArgb());
                }
            }
        }
    }
}
