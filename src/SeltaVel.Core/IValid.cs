namespace SeltaVel.Core
{
    /// <summary>
    /// Something that can become invalid, after which holders drop it.
    /// </summary>
    public interface IValid
    {
        bool IsValid { get; }
    }
}
