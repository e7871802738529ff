namespace IXVEVO.Jarvis.DataCollection
{
    /// <summary>
    /// What the program hands the data collection service: its configuration and the signed-in
    /// account.
    /// </summary>
    public interface IDataCollectionServiceConfigurationProvider
    {
        Configuration DataCollectionServiceConfiguration { get; }

        string DataCollectionServiceAccountId();
    }
}
