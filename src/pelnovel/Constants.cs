using System;

namespace pelnovel
{
    public static class Constants
    {
        /// <summary>
        /// Multiplies an angle in radians to give degrees.
        /// </summary>
        public const double RAD_TO_DEG = 180.0 / Math.PI;
    }
}
