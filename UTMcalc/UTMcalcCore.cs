/*
 * Converts between geographic coordinates and UTM grid coordinates using Transverse Mercator
 * series on a fixed ellipsoid. The forward path starts at LatLonDgrsToUtmCoords, which turns
 * degrees into radians. LatLonToUtmCoords then projects relative to the zone's central meridian
 * through LatLonToTMCoords and ArcLengthOfMeridian, scales, and adds the false easting and
 * northing. The reverse path, UtmCoordsToLatLonDgrs, removes those offsets in UtmCoordsToLatLon,
 * inverts the series from FootpointLatitude in TMCoordsToLatLon, and turns radians back into
 * degrees. Further checks test a BoundaryResult against zone, hemisphere, ordering and tile-size
 * rules.
 */
using System;

namespace UTMcalc
{
    // Represent UTM coordinates as struct to minimize math overhead
    public struct UtmCoords
    {
        /// <summary>
        /// Metres; LatLonToTMCoords leaves these unscaled and relative to the central meridian, and
        /// LatLonToUtmCoords adds the scale and offsets.
        /// </summary>
        public double Easting;
        public double Northing;
        /// <summary>
        /// Zone number; it is 0 when the struct is built without a zone, as LatLonToTMCoords
        /// results are.
        /// </summary>
        public int Zone;
        public bool SouthHemi;

        // Main constructor receiving all necessary data
        public UtmCoords(double x, double y, bool southHemi = false)
        {
            Easting = x;
            Northing = y;
            SouthHemi = southHemi;
            Zone = 0;
        }
        public UtmCoords(double x, double y, int z = 0, bool southHemi = false)
        {
            Easting = x;
            Northing = y;
            Zone = z;
            SouthHemi = southHemi;
        }
    }

    // Represent Latitude/Longitude as struct to minimize math overhead
    public struct LatLonCoords
    {
        /// <summary>
        /// Holds degrees or radians depending on the method that filled it: the Dgrs methods return
        /// degrees, while TMCoordsToLatLon and UtmCoordsToLatLon return radians.
        /// </summary>
        public double Latitude;
        public double Longitude;

        // Main constructor receiving all necessary data
        public LatLonCoords(double lat, double lon)
        {
            Latitude = lat;
            Longitude = lon;
        }
    }

    public static class UtmCalcCore
    {
        /// <summary>
        /// Semi-major and semi-minor ellipsoid axes in metres; each series method derives n = (a -
        /// b) / (a + b) or the second eccentricity squared from them.
        /// </summary>
        public static double smA { get; } = 6378137;
        public static double smB { get; } = 6356752.314;
        public static double smEccSqr { get; } = 0.006694379990130;
        /// <summary>
        /// Scale on the central meridian: forward results are multiplied by it and inverse inputs
        /// divided by it.
        /// </summary>
        public static double UtmScaleFactor { get; } = 0.9996;

        public static double DegToRad(double deg)
        {
            return deg / 180.0 * Math.PI;
        }

        public static double RadToDeg(double rad)
        {
            return rad / Math.PI * 180.0;
        }

        /// <summary>
        /// Distance in metres along the meridian from the equator to latitude phi in radians,
        /// summed as a series in the sine of even multiples of phi. It is negative for southern
        /// latitudes, and LatLonToUtmCoords tests that sign to add the false northing.
        /// </summary>
        public static double ArcLengthOfMeridian(double phi)
        {
            // Precalculate n
            double n = (smA - smB) / (smA + smB);

            // Precalculate alpha
            double alpha = ((smA + smB) / 2.0) *
            (1.0 + (Math.Pow(n, 2.0) / 4.0) + (Math.Pow(n, 4.0) / 64.0));

            // Precalculate beta
            double beta = (-3.0 * n / 2.0) + (9.0 * Math.Pow(n, 3.0) / 16.0) +
                (-3.0 * Math.Pow(n, 5.0) / 32.0);

            // Precalculate gamma
            double gamma = (15.0 * Math.Pow(n, 2.0) / 16.0) +
                (-15.0 * Math.Pow(n, 4.0) / 32.0);

            // Precalculate delta
            double delta = (-35.0 * Math.Pow(n, 3.0) / 48.0) +
                (105.0 * Math.Pow(n, 5.0) / 256.0);

            // Precalculate epsilon
            double epsilon = (315.0 * Math.Pow(n, 4.0) / 512.0);

            // Now calculate the sum of the series
            double result = alpha * (phi + (beta * Math.Sin(2.0 * phi))
                + (gamma * Math.Sin(4.0 * phi)) + (delta * Math.Sin(6.0 * phi))
                + (epsilon * Math.Sin(8.0 * phi)));

            return result;
        }

        /// <summary>
        /// Central meridian of a zone in radians, with zones 6 degrees wide: zone 1 gives -177
        /// degrees and zone 32 gives 9 degrees.
        /// </summary>
        public static double UtmCentralMeridian(int utmZone)
        {
            return DegToRad(-183.0 + (utmZone * 6.0));
        }

        /// <summary>
        /// Inverse of ArcLengthOfMeridian: turns a northing y in metres, already free of scale and
        /// false northing, into the latitude in radians whose meridian arc equals it.
        /// TMCoordsToLatLon then corrects this starting latitude.
        /// </summary>
        public static double FootpointLatitude(double y)
        {
            // Precalculate n
            double n = (smA - smB) / (smA + smB);

            // Precalculate alpha
            double alpha = ((smA + smB) / 2.0) *
                (1.0 + (Math.Pow(n, 2.0) / 4.0) + (Math.Pow(n, 4.0) / 64.0));

            // Precalculate y
            double yPrime = y / alpha;

            // Precalculate beta
            double beta = (3.0 * n / 2.0) + (-27.0 * Math.Pow(n, 3.0) / 32.0) +
                (269.0 * Math.Pow(n, 5.0) / 512.0);

            // Precalculate gamma
            double gamma = (21.0 * Math.Pow(n, 2.0) / 16.0) +
                (-55.0 * Math.Pow(n, 4.0) / 32.0);

            // Precalculate delta
            double delta = (151.0 * Math.Pow(n, 3.0) / 96.0) +
                (-417.0 * Math.Pow(n, 5.0) / 128.0);

            // Precalculate epsilon
            double epsilon = (1097.0 * Math.Pow(n, 4.0) / 512.0);

            // Now calculate the sum of the series and return
            double result = yPrime + (beta * Math.Sin(2.0 * yPrime))
                + (gamma * Math.Sin(4.0 * yPrime)) + (delta * Math.Sin(6.0 * yPrime))
                + (epsilon * Math.Sin(8.0 * yPrime));

            return result;
        }

        /// <summary>
        /// Projects phi and lambda in radians onto a Transverse Mercator plane centred on meridian
        /// lambda0. Easting is a series in odd powers of the longitude difference l; northing is
        /// the meridian arc plus even powers of l. N is the radius of curvature and nu2 a
        /// latitude-dependent eccentricity term. The result carries no scale factor or offsets.
        /// </summary>
        public static UtmCoords LatLonToTMCoords(double phi, double lambda, double lambda0)
        {
            // Precalculate ep2
            double ep2 = (Math.Pow(smA, 2.0) - Math.Pow(smB, 2.0)) / Math.Pow(smB, 2.0);

            // Precalculate nu2
            double nu2 = ep2 * Math.Pow(Math.Cos(phi), 2.0);

            // Precalculate N
            double N = Math.Pow(smA, 2.0) / (smB * Math.Sqrt(1 + nu2));

            // Precalculate t
            double t = Math.Tan(phi);
            double t2 = t * t;

            // Precalculate l
            double l = lambda - lambda0;

            // Precalculate coefficients for l**n in the equations below
            //   so a normal human being can read the expressions for easting
            //   and northing
            // -- l**1 and l**2 have coefficients of 1.0
            double l3coef = 1.0 - t2 + nu2;

            double l4coef = 5.0 - t2 + 9 * nu2 + 4.0 * (nu2 * nu2);

            double l5coef = 5.0 - 18.0 * t2 + (t2 * t2) + 14.0 * nu2
                - 58.0 * t2 * nu2;

            double l6coef = 61.0 - 58.0 * t2 + (t2 * t2) + 270.0 * nu2
                - 330.0 * t2 * nu2;

            double l7coef = 61.0 - 479.0 * t2 + 179.0 * (t2 * t2) - (t2 * t2 * t2);

            double l8coef = 1385.0 - 3111.0 * t2 + 543.0 * (t2 * t2) - (t2 * t2 * t2);

            // Easting
            double x = (N * Math.Cos(phi) * l) +
                (N / 6.0 * Math.Pow(Math.Cos(phi), 3.0) * l3coef * Math.Pow(l, 3.0)) +
                (N / 120.0 * Math.Pow(Math.Cos(phi), 5.0) * l5coef * Math.Pow(l, 5.0)) +
                (N / 5040.0 * Math.Pow(Math.Cos(phi), 7.0) * l7coef * Math.Pow(l, 7.0));

            // Northing
            double y = ArcLengthOfMeridian(phi) +
                (t / 2.0 * N * Math.Pow(Math.Cos(phi), 2.0) * Math.Pow(l, 2.0)) +
                (t / 24.0 * N * Math.Pow(Math.Cos(phi), 4.0) * l4coef * Math.Pow(l, 4.0)) +
                (t / 720.0 * N * Math.Pow(Math.Cos(phi), 6.0) * l6coef * Math.Pow(l, 6.0)) +
                (t / 40320.0 * N * Math.Pow(Math.Cos(phi), 8.0) * l8coef * Math.Pow(l, 8.0));
            // Hemisphere comes from the sign of phi, so a point on the equator counts as northern.
            bool southhemi = false;
            if (phi < 0.0)
                southhemi = true;

            return new UtmCoords(x, y, southhemi);
        }

        /// <summary>
        /// Inverts LatLonToTMCoords: x and y are metres relative to meridian lambda0 with scale and
        /// offsets removed, and the result is in radians. Latitude starts from the footpoint
        /// latitude and is corrected by even powers of x; longitude is lambda0 plus odd powers of
        /// x.
        /// </summary>
        public static LatLonCoords TMCoordsToLatLon(double x, double y, double lambda0)
        {
            // Precalculate ephsilon^2
            double eccPrimeSquared = (Math.Pow(smA, 2.0) - Math.Pow(smB, 2.0)) / Math.Pow(smB, 2.0);
            double footpointLatitude = FootpointLatitude(y);
            double t, nPow, cosPhi, nu2, t2;

            // Precalculate cos (footpointLatitude)
            cosPhi = Math.Cos(footpointLatitude);
            nu2 = eccPrimeSquared * Math.Pow(cosPhi, 2.0);

            // Precalculate N1
            double N1 = Math.Pow(smA, 2.0) / (smB * Math.Sqrt(1 + nu2));
            nPow = N1;

            // Precalculate tan (footpointLatitude)
            t = Math.Tan(footpointLatitude);
            t2 = t * t;
            double t4 = t2 * t2;

            // nPow accumulates N1 raised to 1, 2, 3 and so on, one power per step. Each coefficient
            // needs the next power, so these lines must stay in this order.
            double x1frac = 1 / (nPow * cosPhi);
            nPow *= N1;
            double x2frac = t / (2 * nPow);
            nPow *= N1;
            double x3frac = 1 / (6 * nPow * cosPhi);
            nPow *= N1;
            double x4frac = t / (24 * nPow);
            nPow *= N1;
            double x5frac = 1 / (120 * nPow * cosPhi);
            nPow *= N1;
            double x6frac = t / (720 * nPow);
            nPow *= N1;
            double x7frac = 1 / (5040 * nPow * cosPhi);
            nPow *= N1;
            double x8frac = t / (40320 * nPow);

            // Polynomial coefficients in t2, t4 and nu2, each paired with the xNfrac of the same
            // power of x.
            double x2coef = -1 - nu2;
            double x3coef = -1 - 2 * t2 - nu2;
            double x4coef = 5 + 3 * t2 + 6*nu2 - 6 * t2 * nu2 - 3 * (nu2 * nu2) - 9 * t2 * (nu2 * nu2);
            double x5coef = 5 + 28 * t2 + 24 * t4 + 6 * nu2 + 8 * t2 * nu2;
            double x6coef = -61 - 90 * t2 - 45 * t4 - 107 * nu2 + 162 * t2 * nu2;
            double x7coef = -61 - 662 * t2 - 1320 * t4 - 720 * (t4 * t2);
            double x8coef = 1385 + 3633 * t2 + 4095 * t4 + 1575 * (t4 * t2);

            double lat = footpointLatitude + x2frac * x2coef * (x*x) + x4frac * x4coef * Math.Pow(x, 4.0) + x6frac * x6coef * Math.Pow(x, 6.0) + x8frac * x8coef * Math.Pow(x, 8.0);
            double lon = lambda0 + x1frac * x + x3frac * x3coef * Math.Pow(x, 3.0) + x5frac * x5coef * Math.Pow(x, 5.0) + x7frac * x7coef * Math.Pow(x, 7.0);
            return new LatLonCoords(lat, lon);
        }

        /// <summary>
        /// Takes latitude and longitude in radians and an explicit zone, so a point may be
        /// projected into a neighbouring zone. On the central meridian at the equator the TM
        /// easting is 0, giving 500000 m easting and 0 northing.
        /// </summary>
        public static UtmCoords LatLonToUtmCoords(double lat, double lon, int zone)
        {
            UtmCoords xy = LatLonToTMCoords(lat, lon, UtmCentralMeridian(zone));
            double x, y;
            bool southhemi = false;

            /*Adjust easting and northing for UTM system. */
            x = xy.Easting * UtmScaleFactor + 500000.0;
            y = xy.Northing * UtmScaleFactor;
            // Southern latitudes give a negative arc; adding 10,000,000 m keeps the northing
            // positive, so -1,000,000 becomes 9,000,000.
            if (y < 0.0)
                y = y + 10000000.0;
            if (lat < 0.0)
                southhemi = true;

            return new UtmCoords(x, y, zone, southhemi);
        }

        // Convenience wrappers
        public static UtmCoords LatLonDgrsToUtmCoords(double lat, double lon, int zone)
        {
            return LatLonToUtmCoords(DegToRad(lat), DegToRad(lon), zone);
        }
        /// <summary>
        /// Picks the zone from the longitude while it is still in degrees, before the conversion to
        /// radians.
        /// </summary>
        public static UtmCoords LatLonDgrsToUtmCoords(double lat, double lon)
        {
            return LatLonToUtmCoords(DegToRad(lat), DegToRad(lon), UtmZoneFromLon(lon));
        }

        /// <summary>
        /// Expects x and y in UTM metres and returns radians. The offset is removed before dividing
        /// by the scale, the reverse of the forward order: easting 523040 becomes 23040 / 0.9996,
        /// about 23049.2 m from the central meridian.
        /// </summary>
        public static LatLonCoords UtmCoordsToLatLon(double x, double y, int zone, bool south = false)
        {
            /*Remove 500,000 meter offset for longitude*/
            x -= 500000.0;
            x /= UtmScaleFactor;

            /*We must know if we are in the Northern or Southern
            Hemisphere to determine if the northing is offset
            by 10,000,000 meters.*/
            if (south)
                y -= 10000000.0;
            y /= UtmScaleFactor;

            return TMCoordsToLatLon(x, y, UtmCentralMeridian(zone));
        }
        public static LatLonCoords UtmCoordsToLatLonDgrs(double x, double y, int zone, bool south = false)
        {
            LatLonCoords ll = UtmCoordsToLatLon(x, y, zone, south);
            return new LatLonCoords(RadToDeg(ll.Latitude), RadToDeg(ll.Longitude));
        }

        /// <summary>
        /// Zones count 6-degree bands eastward from -180: longitude 10 gives floor(190 / 6) + 1 =
        /// 32, and -180 gives 1.
        /// </summary>
        public static int UtmZoneFromLon(double lon)
        {
            return Convert.ToInt32(Math.Floor((lon + 180.0) / 6.0) + 1);
        }

        // Some specialized calcs for the BoundaryResult
        public static bool MultipleZoneCheck(BoundaryResult br)
        {
            // Returns true when both corners lie in the same zone, judged by each corner's own
            // longitude.
            return UtmZoneFromLon(br.TopLeft.Longitude) == UtmZoneFromLon(br.BottomRight.Longitude);
        }

        public static bool SameHemisphereCheck(BoundaryResult br)
        {
            // A corner exactly on the equator, at latitude 0, makes the check return false.
            return (br.TopLeft.Latitude > 0 && br.BottomRight.Latitude > 0) || (br.TopLeft.Latitude < 0 && br.BottomRight.Latitude < 0);
        }

        public static bool Over180MeridianCheck(BoundaryResult br)
        {
            // True only when the right longitude is greater than the left, so an area from 179 to
            // -179 returns false.
            return br.BottomRight.Longitude > br.TopLeft.Longitude;
        }

        public static bool WholeTileSizeCheck(BoundaryResult br)
        {
            // Projects each corner into its own longitude-derived zone, not SceneryCalc.Zone, then
            // divides the truncated extents by 23040 m. Both remainders must be at most 4.94e-322
            // in magnitude, so in practice the extents must be exact multiples of the tile size.
            // Abs covers the negative remainders that % gives for negative extents.
            UtmCoords ul = LatLonDgrsToUtmCoords(br.TopLeft.Latitude, br.TopLeft.Longitude);
            UtmCoords br2 = LatLonDgrsToUtmCoords(br.BottomRight.Latitude, br.BottomRight.Longitude);
            double tilesx = (Math.Truncate(br2.Easting) - Math.Truncate(ul.Easting)) / 23040.0;
            double tilesy = (Math.Truncate(ul.Northing) - Math.Truncate(br2.Northing)) / 23040.0;
            return (Math.Abs(tilesx % 1) <= 4.94e-322 && Math.Abs(tilesy % 1) <= 4.94e-322);
        }
    }
}
