namespace IXVEVO.Jarvis.DataCollection.platforms.shared.DataCollectionService.DataValve
{
    /// <summary>
    /// A printer's resource as the data valve let it through: the resource's address and the
    /// filtered tree.
    /// </summary>
    public class FilteredObject
    {
        public string ResourceId { get; set; }

        public string Tree { get; set; }
    }
}
