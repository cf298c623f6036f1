namespace Ixtelin.ActionService
{
    /// <summary>
    /// A module installed locally, at the version that is installed. It has the name, version and
    /// layout of an UpdateModule.
    /// </summary>
    public class InstalledModule : UpdateModule
    {
    }
}
