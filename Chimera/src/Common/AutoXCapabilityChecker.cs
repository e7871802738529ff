namespace Common
{
    /// <summary>
    /// AutoX capability checker.
    /// </summary>
    public static class AutoXCapabilityChecker
    {
        /// <summary>
        /// CanPerformAutoX checks whether AutoX can be performed based on the document height.
        /// </summary>
        /// <returns><c>true</c>, if AutoX can be performed, <c>false</c> otherwise.</returns>
        public static bool CanPerformAutoX(int fileHeight)
        {
            // result is always 0 here, so the second test reduces to fileHeight > 4200.
            double result = 0;

            // Check document size
            if (fileHeight > 10300 || (result <= 1 && fileHeight > 4200))
                return false;

            // Heights from 0 up to 4200 inclusive allow AutoX; anything taller does not.
            return true;
        }
    }
}
