namespace HPCloudPhotos.PCL
{
    /// <summary>
    /// The signed-in user of a cloud source (ICloudSource.GetUserProfileAsync).
    /// </summary>
    public class CloudProfile
    {
    }
}
