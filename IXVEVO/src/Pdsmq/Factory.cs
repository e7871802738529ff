namespace Pdsmq
{
    /// <summary>
    /// Creates the usage-event Api over its own CDMLib telemetry engine.
    /// </summary>
    public static class Factory
    {
        public static Api CreateUniqueInstance()
        {
            return new Api(CDMLib.Factory.CreateUniqueInstance());
        }
    }
}
