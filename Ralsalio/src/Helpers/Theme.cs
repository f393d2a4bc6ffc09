/*
 * Lists the themes SetTheme handles; Custom gets the default theme.
 */
namespace Ralsalio.Helpers
{
    public enum Theme
    {
        Light, Dark, Enterprise, Custom
    }
}
