/*
 * Converts angles between degrees and radians by multiplying with fixed factors, so
 * ConvertToRadians(180) gives approximately PI; results are not wrapped into any range.
 */
using System;

namespace Melmedex.Math
{
    public static class Trig
    {
        public const double PI = System.Math.PI;
        public const double TwoPI = PI * 2.0;
        private const double degreeToRadian = 0.017453292519943295;
        private const double radianToDegree = 57.29577951308232;

        public static double ConvertToRadians(double degrees)
        {
            return degrees * degreeToRadian;
        }

        public static double ConvertToDegrees(double radians)
        {
            return radians * radianToDegree;
        }
    }
}
