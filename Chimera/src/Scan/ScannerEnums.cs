namespace Chimera.Scan
{
  /// <summary>
  /// Image encoding asked of the scanner: JPEG, or the device's raw pixel stream.
  /// </summary>
  public enum DataFormat { JPG, Raw };

  /// <summary>
  /// Colour or grey output.
  /// </summary>
  public enum DataType { Color, Gray };

  /// <summary>
  /// How a feeder handles the second side. As a capability, simplex and none both mean the
  /// feeder has no duplex; as a setting, simplex and duplexNone both ask for one side only.
  /// </summary>
  public enum AdfDuplexType { simplex, none = simplex, duplexNone = simplex, duplexMechanical, eDuplex };

  public enum CompressionAmount { Low, Medium, High };

  /// <summary>
  /// What the page holds; each scanner class maps it to its protocol's content or intent value.
  /// </summary>
  public enum ContentType { Document, Photo, Object3d };

  /// <summary>
  /// Where the feeder aligns a page narrower than its maximum width.
  /// </summary>
  public enum AdfJustification { Left, Center, Right };
}
