/*
 * Asynchronously updates app settings from orientation and gender strings.
 */
using System.Threading.Tasks;

namespace Ralsalio.Interfaces
{
    public interface ISettingsService
	{
		Task UpdateAppSettingsAsync(string orientation, string gender);
	}
}
