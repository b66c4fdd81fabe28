/// <summary>
/// Kinds of constant motion: none, circular or linear.
/// </summary>
public enum ConstantMotionType
{
    None,
    Circular,
    Linear
}
