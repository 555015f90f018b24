namespace PlatinumView
{
    /// <summary>
    /// Table states shown by TableStateToBackgroundConverter (compared as int).
    /// </summary>
    public enum UserMode
    {
        Automated,
        RemoteControlled,
        ScanPlan
    }
}
