namespace IXVEVO.Jarvis.DocProvider
{
    public interface IDocTransformerServiceInstanceDelegate
    {
        /// <summary>
        /// Whether a transformer asked for a new doc set starts from a copy of the source set.
        /// </summary>
        bool ShouldCloneSourceDocSet { get; }
    }
}
