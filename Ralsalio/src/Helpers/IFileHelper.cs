/*
 * Declares a lookup that turns a file name into a local file path.
 */
namespace Ralsalio.Helpers
{
    public interface IFileHelper
    {
        string GetLocalPathFilePath(string filename);
    }
}
