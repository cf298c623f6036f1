namespace Ixtelin.ActionService
{
    /// <summary>
    /// The services that answer on a pipe. Both names stand for the update service, so they
    /// share one value.
    /// </summary>
    public enum RzServiceType
    {
        Update = 1,
        IxtelinUpdateService = Update,
    }
}
