/// <summary>
/// An asset load that may finish in a later frame.
/// </summary>
public interface IAssetRequest
{
    UnityEngine.Object asset { get; }
    bool isDone { get; }
}
