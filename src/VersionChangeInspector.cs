namespace SeltaVel.StrategicAi
{
    /// <summary>
    /// Handed to load code so it can tell which version the save was made by and which version is
    /// running.
    /// </summary>
    public interface IVersionChangeInspector<out T>
    {
        T SavedVersion { get; }

        T CurrentVersion { get; }
    }

    /// <summary>
    /// The saved and running versions of one load.
    /// </summary>
    public class VersionChangeInspector<T> : IVersionChangeInspector<T>
    {
        public T SavedVersion { get; }

        public T CurrentVersion { get; }

        public VersionChangeInspector(T savedVersion, T currentVersion)
        {
            SavedVersion = savedVersion;
            CurrentVersion = currentVersion;
        }
    }
}
