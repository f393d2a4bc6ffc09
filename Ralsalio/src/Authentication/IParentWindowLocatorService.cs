namespace Ralsalio.Authentication
{
    /// <summary>
    /// Returns the platform window object that the login UI needs as its parent.
    /// </summary>
    public interface IParentWindowLocatorService
    {
        object GetCurrentParentWindow();
    }
}
