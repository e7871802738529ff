namespace Common
{
  /// <summary>
  /// Carries target sizing for the platform scanner.
  /// </summary>
  public struct ImageParams
  {
    public uint width; // target image width in pixels
    public uint height; // target image height in pixels
    /// <summary>
    /// Holds the width-based dpi only, because scaling uses width.
    /// </summary>
    public int dpi; // full size target image width in pixels - NOT height since use it for scaling
  };

}
