using System;

namespace pelnovel
{
    /// <summary>
    /// Compares numbers within one absolute tolerance, TOLERANCE (0.001): values closer than that
    /// are equal.
    /// </summary>
    public static class Compare
    {
        public const double TOLERANCE = 0.001;

        public static bool EQ(double a, double b)
        {
            return Math.Abs(a - b) < TOLERANCE;
        }

        public static bool NE(double a, double b)
        {
            return !EQ(a, b);
        }

        public static bool LT(double a, double b)
        {
            return a < b && !EQ(a, b);
        }

        public static bool LE(double a, double b)
        {
            return a < b || EQ(a, b);
        }

        public static bool GT(double a, double b)
        {
            return a > b && !EQ(a, b);
        }

        public static bool GE(double a, double b)
        {
            return a > b || EQ(a, b);
        }

        /// <summary>
        /// True when the value is zero within the tolerance.
        /// </summary>
        public static bool ZR(double a)
        {
            return EQ(a, 0);
        }

        /// <summary>
        /// True when the value is not zero within the tolerance.
        /// </summary>
        public static bool NZ(double a)
        {
            return !ZR(a);
        }
    }
}
