namespace IXVEVO.ExtensionsVm.SocialMedia
{
    /// <summary>
    /// The photo picker's view model as the app registers it (SocialMediaVm).
    /// </summary>
    public interface ISocialMediaVm
    {
    }

    /// <summary>
    /// The sources a photo can be picked from: the computer itself or a cloud service.
    /// </summary>
    public enum SocialMediaItem
    {
        OnMyMac,
        GooglePhotos,
        GoogleDrive,
        Facebook,
        Instagram,
        OneDrive,
    }

    /// <summary>
    /// What the picker was opened for; Storage offers the cloud photo sources.
    /// </summary>
    public enum SocialMediaContext
    {
        Storage,
    }
}
