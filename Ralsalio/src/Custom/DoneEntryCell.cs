/*
 * An EntryCell subclass that adds nothing beyond a parameterless constructor.
 */
using Xamarin.Forms;

namespace Ralsalio.Custom
{
    public class DoneEntryCell : EntryCell
    {
        public DoneEntryCell() : base()
        {
        }
    }
}
