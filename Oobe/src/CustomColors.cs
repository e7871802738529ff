/// <summary>
/// Three named colour values, numbered from zero: red, green, yellow.
/// </summary>
public enum CustomColors
{
    Red = 0,
    Green = 1,
    Yellow = 2
}
