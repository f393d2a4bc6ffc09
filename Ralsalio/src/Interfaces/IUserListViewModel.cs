/*
 * User-list view model: an async refresh command, the user list, and a load taking a geolocator
 * Position and force-pull flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Plugin.Geolocator.Abstractions;

using Ralsalio.Custom;
using Ralsalio.Models;

namespace Ralsalio.Interfaces
{
    public interface IUserListViewModel
    {
        IAsyncCommand RefreshCommand { get; }
        List<User> Users { get; set; }

        Task<int> LoadUsersAsync(Position position, bool forcePull);        
    }
}
