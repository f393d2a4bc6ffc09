/*
 * A carousel view model contract: a profile collection, current and previous positions, current
 * username, a position-change command, and async loading.
 */
using Ralsalio.Models;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ralsalio.Interfaces
{
    public interface ICarouselViewModel
    {
        ObservableCollection<CarouselProfile> CarouselProfiles { get; set; }
        int CurrentPosition { get; set; }
        string CurrentUsername { get; set; }
        ICommand PositionChangedCommand { get; }
        int PreviousPosition { get; set; }

        Task LoadProfiles();
    }
}
