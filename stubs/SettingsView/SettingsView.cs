// Stands in for AiForms SettingsView, a list of settings sections. Without its platform renderers
// it is drawn with plain Xamarin.Forms views: a SettingsView stacks its Sections, a Section shows
// its Title above the views of its cells (ViewCells; SwitchCell and EntryCell are ViewCells showing
// a title beside a Switch or an Entry). Rows take their content's height, whatever HasUnevenRows.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// Only HasUnevenRows is kept; nothing in this stub reads it.
    /// </summary>
    public class SettingsView : StackLayout
    {
        public bool HasUnevenRows { get; set; }
    }

    [ContentProperty(nameof(Cells))]
    public class Section : StackLayout
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(Section), null);

        public Section()
        {
            var header = new Label { FontAttributes = FontAttributes.Bold };
            header.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            Children.Add(header);
            // Only added cells reach Children here. In AiForms a cell removed from a section also
            // leaves it. Here a removal, which carries no new items, is not handled.
            Cells.CollectionChanged += (sender, e) =>
            {
                foreach (ViewCell cell in e.NewItems)
                {
                    cell.Parent = this;
                    Children.Add(cell.View);
                }
            };
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ObservableCollection<Cell> Cells { get; } = new ObservableCollection<Cell>();

        // A row: the cell's Title, then its control filling the rest.
        internal static View Row(BindableObject cell, View control)
        {
            var title = new Label { VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, new Binding("Title", source: cell));
            control.HorizontalOptions = LayoutOptions.FillAndExpand;
            return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { title, control } };
        }
    }

    public class SwitchCell : ViewCell
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SwitchCell), null);

        public static readonly BindableProperty OnProperty =
            BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay);

        public SwitchCell()
        {
            var toggle = new Switch();
            toggle.SetBinding(Switch.IsToggledProperty, new Binding(nameof(On), BindingMode.TwoWay, source: this));
            View = Section.Row(this, toggle);
        }

        // Raised for every property change of the cell, "On" among them.
        public event PropertyChangedEventHandler OnChanged;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool On
        {
            get { return (bool)GetValue(OnProperty); }
            set { SetValue(OnProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            OnChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class EntryCell : ViewCell
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(EntryCell), null);

        public static readonly BindableProperty ValueTextProperty =
            BindableProperty.Create(nameof(ValueText), typeof(string), typeof(EntryCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryCell), null);

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(EntryCell), Color.Default);

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryCell), Keyboard.Default);

        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(EntryCell), TextAlignment.Start);

        public EntryCell()
        {
            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(ValueText), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            entry.SetBinding(Entry.PlaceholderColorProperty, new Binding(nameof(PlaceholderColor), source: this));
            entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
            entry.SetBinding(Entry.HorizontalTextAlignmentProperty, new Binding(nameof(TextAlignment), source: this));
            entry.Completed += (sender, e) => Completed?.Invoke(this, e);
            View = Section.Row(this, entry);
        }

        public event System.EventHandler Completed;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string ValueText
        {
            get { return (string)GetValue(ValueTextProperty); }
            set { SetValue(ValueTextProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public Color PlaceholderColor
        {
            get { return (Color)GetValue(PlaceholderColorProperty); }
            set { SetValue(PlaceholderColorProperty, value); }
        }

        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
    }
}
