namespace IXVEVO.Jarvis.Storage
{
    public enum JStorageFileAccess
    {
        Read,
        Write,
        ReadWrite
    }

    public enum JStorageCreationCollisionOption
    {
        OpenIfExists,
        ReplaceExisting
    }

    /// <summary>
    /// What a name in a folder stands for. FolderDoesNotExist is another name of NotExist.
    /// </summary>
    public enum JStorageExistenceCheckResult
    {
        NotExist,
        FileExists,
        FolderExists,
        FolderDoesNotExist = NotExist
    }
}
