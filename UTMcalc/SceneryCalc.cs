/*
 * Holds the selected scenery area and works out its UTM tile layout, where each tile is 23040 m
 * (23.04 km) square. Callers set the shared static state first: BoundaryCoords and Zone before
 * reading TopLeftUtmTrunc, TilesX or TilesY, and also WholeTilesX and WholeTilesY before
 * GetBottomRightUtm or GetCalibrationPoint. Each corner is projected into the one chosen Zone,
 * truncated to whole metres and extended by whole tiles. It is then converted back to degrees with
 * the South flag.
 */
using System;

namespace UTMcalc
{
    /// <summary>
    /// Corner pair of the area in decimal degrees; the tile maths expects TopLeft to lie north and
    /// west of BottomRight, so easting rises and northing falls from it. A default instance has
    /// both corners at 0,0.
    /// </summary>
    public struct BoundaryResult
    {
        public LatLonCoords TopLeft { get; set; }
        public LatLonCoords BottomRight { get; set; }
        public BoundaryResult(double tLat, double tLon, double bLat, double bLon)
        {
            TopLeft = new LatLonCoords(tLat, tLon);
            BottomRight = new LatLonCoords(bLat, bLon);
        }
    }

    /// <summary>
    /// The four corners of the area that GetCalibrationPoint can return.
    /// </summary>
    public enum Calibration { TopLeft, TopRight, BottomLeft, BottomRight }

    public static class SceneryCalc
    {
        public static BoundaryResult BoundaryCoords { get; set; }
        /// <summary>
        /// Projects TopLeft into Zone, not into the corner's own zone, and truncates both values to
        /// whole metres. GetBottomRightUtm and GetCalibrationPoint build on this point, so this
        /// truncation fixes where the tile grid starts.
        /// </summary>
        public static UtmCoords TopLeftUtmTrunc
        {
            get
            {
                UtmCoords p1 = UtmCalcCore.LatLonDgrsToUtmCoords(BoundaryCoords.TopLeft.Latitude, BoundaryCoords.TopLeft.Longitude, Zone);
                p1.Easting = Math.Truncate(p1.Easting);
                p1.Northing = Math.Truncate(p1.Northing);
                return p1;
            }
        }

        /// <summary>
        /// UTM zone that every conversion in this class uses; GetCenterZone gives one candidate
        /// value for it.
        /// </summary>
        public static int Zone { get; set; }

        /// <summary>
        /// Fractional tile count across: the truncated easting difference over the 23040 m tile
        /// width. For example, eastings 400000.7 and 446080.2 give (446080 - 400000) / 23040 = 2.0.
        /// </summary>
        public static double TilesX {
            get
            {
                UtmCoords p1 = UtmCalcCore.LatLonDgrsToUtmCoords(BoundaryCoords.TopLeft.Latitude, BoundaryCoords.TopLeft.Longitude, Zone);
                UtmCoords p2 = UtmCalcCore.LatLonDgrsToUtmCoords(BoundaryCoords.BottomRight.Latitude, BoundaryCoords.BottomRight.Longitude, Zone);

                return (Math.Truncate(p2.Easting) - Math.Truncate(p1.Easting)) / 23040.0;
            }
        }

        /// <summary>
        /// Fractional tile count down, computed as top northing minus bottom northing, so it is
        /// positive only when TopLeft lies north of BottomRight.
        /// </summary>
        public static double TilesY
        {
            get
            {
                UtmCoords p1 = UtmCalcCore.LatLonDgrsToUtmCoords(BoundaryCoords.TopLeft.Latitude, BoundaryCoords.TopLeft.Longitude, Zone);
                UtmCoords p2 = UtmCalcCore.LatLonDgrsToUtmCoords(BoundaryCoords.BottomRight.Latitude, BoundaryCoords.BottomRight.Longitude, Zone);

                return (Math.Truncate(p1.Northing) - Math.Truncate(p2.Northing)) / 23040.0;
            }
        }

        /// <summary>
        /// Whole tile counts set by the caller; these, not TilesX and TilesY, size the area that
        /// WidthKm, HeightKm and the calibration corners describe.
        /// </summary>
        public static int WholeTilesX { get; set; }
        public static int WholeTilesY { get; set; }

        /// <summary>
        /// Each whole tile spans 23.04 km, so 3 tiles across give 69.12 km.
        /// </summary>
        public static double WidthKm { get { return WholeTilesX * 23.04; } }
        public static double HeightKm { get { return WholeTilesY * 23.04; } }

        /// <summary>
        /// Zone of the longitude halfway between the edges: edges at 4 and 14 give 9, and floor((9
        /// + 180) / 6) + 1 = 32.
        /// </summary>
        public static int GetCenterZone(double lonL, double lonR)
        {
            return UtmCalcCore.UtmZoneFromLon(((lonR - lonL) / 2.0) + lonL);
        }
        /// <summary>
        /// Steps east and south from the truncated top-left by whole tiles. With WholeTilesX 2 and
        /// WholeTilesY 1, easting grows by 46080 m and northing drops by 23040 m.
        /// </summary>
        public static UtmCoords GetBottomRightUtm()
        {
            UtmCoords tl = TopLeftUtmTrunc;
            return new UtmCoords((tl.Easting + (WholeTilesX * 23040)), (tl.Northing - (WholeTilesY * 23040)), Zone);
        }
        /// <summary>
        /// Each corner takes its easting and northing from either the top-left or the bottom-right
        /// point, then converts back to degrees in Zone with the South flag.
        /// </summary>
        public static LatLonCoords GetCalibrationPoint(Calibration cp)
        {
            UtmCoords tl = TopLeftUtmTrunc;
            UtmCoords br = GetBottomRightUtm();
            switch (cp)
            {
                case Calibration.TopLeft:
                    return UtmCalcCore.UtmCoordsToLatLonDgrs(tl.Easting, tl.Northing, Zone, South);
                case Calibration.TopRight:
                    return UtmCalcCore.UtmCoordsToLatLonDgrs(br.Easting, tl.Northing, Zone, South);
                case Calibration.BottomLeft:
                    return UtmCalcCore.UtmCoordsToLatLonDgrs(tl.Easting, br.Northing, Zone, South);
                case Calibration.BottomRight:
                    return UtmCalcCore.UtmCoordsToLatLonDgrs(br.Easting, br.Northing, Zone, South);
                // Reached only for values outside the four named members; returns latitude and
                // longitude 0.
                default:
                    return new LatLonCoords();
            }
        }

        /// <summary>
        /// Passed to the inverse conversion so that it removes the 10,000,000 m false northing used
        /// south of the equator.
        /// </summary>
        public static bool South { get; set; } = false;
    }
}
