namespace VehicleDynamics
{
    /// <summary>
    /// Track stick inputs of a tracked vehicle, -1 to 1 per side.
    /// </summary>
    public interface ITracksAGX
    {
        float LeftTrackInput { get; }
        float RightTrackInput { get; }
    }
}
