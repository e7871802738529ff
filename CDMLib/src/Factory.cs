namespace CDMLib
{
    /// <summary>
    /// Creates the library's Api on the platform implementation of this program.
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// A new Api on each call; the settings and logs behind it are shared.
        /// </summary>
        public static Api CreateUniqueInstance()
        {
            return new Api(new OsSpecific());
        }
    }
}
