using System;

namespace Melmedex.Math
{
    public class Compare
    {
        /// <summary>
        /// The default minimum tolerance for comparison functions.
        /// </summary>
        /// <remarks>
        /// The value is unit independent, e.g., 1e-10.
        /// </remarks>
        public static double DefaultMinimumTolerance => 1.0e-10;

        /// <summary>
        /// Determines whether the specified double are equal.
        /// </summary>
        /// <param name="d1">The 1st double.</param>
        /// <param name="d2">The 2nd double.</param>
        /// <returns>A Boolean value (true or false) determined by the following conditional expression.
        /// (true if the following expression is true, false if the following expression is false.)
        /// ABS(d1 - d2) &lt; Compare::DefaultMinimumTolerance.
        /// </returns>
        public static bool EqualAbsolute(double d1, double d2)
        {
            return EqualAbsolute(d1, d2, DefaultMinimumTolerance);
        }

        /// <summary>
        /// Determines whether the specified double are equal.
        /// </summary>
        /// <param name="d1">The 1st double.</param>
        /// <param name="d2">The 2nd double.</param>
        /// <param name="dMinimumTolerance">The tolerance used for comparison.</param>
        /// <returns>A Boolean value (true or false) determined by the following conditional expression.
        /// (true if the following expression is true, false if the following expression is false.)
        /// ABS(d1 - d2) &lt; dMinimumTolerance.
        /// </returns>
        public static bool EqualAbsolute(double d1, double d2, double dMinimumTolerance)
        {
            return System.Math.Abs(d1 - d2) < dMinimumTolerance;
        }

        /// <summary>
        /// Determines whether the specified double are equal.
        /// </summary>
        /// <param name="d1">The 1st double.</param>
        /// <param name="d2">The 2nd double.</param>
        /// <returns>A Boolean value (true or false) determined by the following conditional expression.
        /// (true if the following expression is true, false if the following expression is false.)
        /// ABS(d1 - d2) &lt;= Compare::DefaultMinimumTolerance * max(ABS(d1), ABS(d2)).
        /// </returns>
        public static bool EqualRelative(double d1, double d2)
        {
            return EqualRelative(d1, d2, DefaultMinimumTolerance);
        }

        /// <summary>
        /// Determines whether the specified double are equal.
        /// </summary>
        /// <param name="d1">The 1st double.</param>
        /// <param name="d2">The 2nd double.</param>
        /// <param name="dMinimumTolerance">The tolerance used for comparison.</param>
        /// <returns>A Boolean value (true or false) determined by the following conditional expression.
        /// (true if the following expression is true, false if the following expression is false.)
        /// ABS(d1 - d2) &lt;= dMinimumTolerance * max(ABS(d1), ABS(d2)).
        /// </returns>
        public static bool EqualRelative(double d1, double d2, double dMinimumTolerance)
        {
            if (d1 == d2)
            {
                return true;
            }

            return (System.Math.Abs(d1) > System.Math.Abs(d2)) ? (System.Math.Abs((d1 - d2) / d1) <= dMinimumTolerance) : (System.Math.Abs((d1 - d2) / d2) <= dMinimumTolerance);
        }
    }
}
