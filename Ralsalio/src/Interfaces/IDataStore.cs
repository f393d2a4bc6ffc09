/*
 * Generic asynchronous store: add, update and delete an item, plus initialize, pull and sync.
 */
using System.Threading.Tasks;

namespace Ralsalio.Interfaces
{
    public interface IDataStore<T>
    {
		Task<bool> AddAsync(T Profile);
		Task<bool> UpdateAsync(T Profile);
		Task<bool> DeleteAsync(T Profile);

		Task InitializeAsync();
        Task<bool> PullLatestAsync();
        Task<bool> SyncAsync();
    }
}
