/*
 * Holds a profile view's display data and layout settings as bindable properties, so XAML
 * templates and pages can bind to them. Each property pairs a static BindableProperty registration
 * with a CLR wrapper that reads and writes through GetValue and SetValue, so the value lives in
 * the bindable store rather than in a backing field. Every registration defaults to two-way
 * binding, so setting a property here also updates a bound source, and the reverse. The class sets
 * no Content and adds no behaviour beyond storing these values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using UXDivers.Artina.Shared;
using System.Runtime.CompilerServices;
using SQLite;
using Xamarin.Essentials;
using FFImageLoading.Forms;

//View
namespace Ralsalio
{
    /// <summary>
    /// Sets no visual tree itself, so whatever derives from or creates this view has to supply the
    /// content that binds to these properties.
    /// </summary>
    public class ProfileTemplateBase : ContentView
    {
        /// <summary>
        /// Shows or hides the chat area. It defaults to true, so it is visible until a binding or
        /// setter turns it off. Like every registration in this class, it names ProfileListTemplate
        /// as its declaring type, and its propertyName matches the wrapper so PropertyChanged
        /// carries the expected name.
        /// </summary>
        public static readonly BindableProperty ShowChatLayoutProperty = BindableProperty.Create(
        propertyName: "ShowChatLayout",
        returnType: typeof(bool),
        defaultValue: true,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public bool ShowChatLayout
        {
            // The default true is a bool, so the unboxing cast succeeds even before any value has
            // been set.
            get { return (bool)GetValue(ShowChatLayoutProperty); }
            // XAML bindings call SetValue directly and skip this wrapper, so any logic added here
            // would not run for bound updates; use a propertyChanged callback on the registration
            // instead.
            set { SetValue(ShowChatLayoutProperty, value); }
        }

        /// <summary>
        /// Shows or hides the edit-profile area. It defaults to true, the same as the other show
        /// switches.
        /// </summary>
        public static readonly BindableProperty ShowEditProfileStackLayoutProperty = BindableProperty.Create(
        propertyName: "ShowEditProfileStackLayout",
        returnType: typeof(bool),
        defaultValue: true,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public bool ShowEditProfileStackLayout
        {
            get { return (bool)GetValue(ShowEditProfileStackLayoutProperty); }
            set { SetValue(ShowEditProfileStackLayoutProperty, value); }
        }

        /// <summary>
        /// Shows or hides the block area. It defaults to true.
        /// </summary>
        public static readonly BindableProperty ShowBlockLayoutProperty = BindableProperty.Create(
        propertyName: "ShowBlockLayout",
        returnType: typeof(bool),
        defaultValue: true,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public bool ShowBlockLayout
        {
            get { return (bool)GetValue(ShowBlockLayoutProperty); }
            set { SetValue(ShowBlockLayoutProperty, value); }
        }

        /// <summary>
        /// new Thickness() is zero on every side, so the toolbar grid gets no padding until a value
        /// is bound or set.
        /// </summary>
        public static readonly BindableProperty ToolBarGridPaddingProperty = BindableProperty.Create(
        propertyName: "ToolBarGridPadding",
        returnType: typeof(Thickness),
        defaultValue: new Thickness(),
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public Thickness ToolBarGridPadding
        {
            get { return (Thickness)GetValue(ToolBarGridPaddingProperty); }
            set { SetValue(ToolBarGridPaddingProperty, value); }
        }

        /// <summary>
        /// Only stores the insets and starts at zero on all sides. Nothing in this class reads the
        /// device's safe area, so a caller has to assign it.
        /// </summary>
        public static readonly BindableProperty SafeInsetsProperty = BindableProperty.Create(
        propertyName: "SafeInsets",
        returnType: typeof(Thickness),
        defaultValue: new Thickness(),
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public Thickness SafeInsets
        {
            get { return (Thickness)GetValue(SafeInsetsProperty); }
            set { SetValue(SafeInsetsProperty, value); }
        }

        /// <summary>
        /// The default is written as 0d so it matches the double returnType; the getter unboxes it
        /// as a double.
        /// </summary>
        public static readonly BindableProperty FieldsContainerHeightProperty = BindableProperty.Create(
        propertyName: "FieldsContainerHeight",
        returnType: typeof(double),
        defaultValue: 0d,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public double FieldsContainerHeight
        {
            get { return (double)GetValue(FieldsContainerHeightProperty); }
            set { SetValue(FieldsContainerHeightProperty, value); }
        }

        /// <summary>
        /// Defaults to zero padding, so the bottom row sits flush until a value is supplied.
        /// </summary>
        public static readonly BindableProperty BottomRowStackLayoutPaddingProperty = BindableProperty.Create(
        propertyName: "BottomRowStackLayoutPadding",
        returnType: typeof(Thickness),
        defaultValue: new Thickness(),
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public Thickness BottomRowStackLayoutPadding
        {
            get { return (Thickness)GetValue(BottomRowStackLayoutPaddingProperty); }
            set { SetValue(BottomRowStackLayoutPaddingProperty, value); }
        }

        /// <summary>
        /// Defaults to a zero margin. It is kept separate from the padding above, so spacing
        /// outside and inside the bottom row can be bound on their own.
        /// </summary>
        public static readonly BindableProperty BottomRowStackLayoutMarginProperty = BindableProperty.Create(
        propertyName: "BottomRowStackLayoutMargin",
        returnType: typeof(Thickness),
        defaultValue: new Thickness(),
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public Thickness BottomRowStackLayoutMargin
        {
            get { return (Thickness)GetValue(BottomRowStackLayoutMarginProperty); }
            set { SetValue(BottomRowStackLayoutMarginProperty, value); }
        }



        /// <summary>
        /// This and the string properties after it default to null, so a Label bound to any of them
        /// shows no text until a value arrives.
        /// </summary>
        public static readonly BindableProperty ChatBubbleLabelProperty = BindableProperty.Create(
        propertyName: "ChatBubbleLabel",
        returnType: typeof(string),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public string ChatBubbleLabel
        {
            get { return (string)GetValue(ChatBubbleLabelProperty); }
            set { SetValue(ChatBubbleLabelProperty, value); }
        }

        /// <summary>
        /// Holds the username as plain text. Any trimming or formatting has to happen before it is
        /// set.
        /// </summary>
        public static readonly BindableProperty HeaderUsernameProperty = BindableProperty.Create(
        propertyName: "HeaderUsername",
        returnType: typeof(string),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public string HeaderUsername
        {
            get { return (string)GetValue(HeaderUsernameProperty); }
            set { SetValue(HeaderUsernameProperty, value); }
        }

        /// <summary>
        /// Holds the free-text profile description. It stays null when the profile has none.
        /// </summary>
        public static readonly BindableProperty UserDescriptionProperty = BindableProperty.Create(
        propertyName: "UserDescription",
        returnType: typeof(string),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public string UserDescription
        {
            get { return (string)GetValue(UserDescriptionProperty); }
            set { SetValue(UserDescriptionProperty, value); }
        }

        /// <summary>
        /// Typed as string rather than a number, so the age arrives already formatted and the view
        /// does no arithmetic on it.
        /// </summary>
        public static readonly BindableProperty LabelAgeProperty = BindableProperty.Create(
        propertyName: "LabelAge",
        returnType: typeof(string),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public string LabelAge
        {
            get { return (string)GetValue(LabelAgeProperty); }
            set { SetValue(LabelAgeProperty, value); }
        }

        /// <summary>
        /// Holds the gender as display text, not as a coded value.
        /// </summary>
        public static readonly BindableProperty LabelGenderProperty = BindableProperty.Create(
        propertyName: "LabelGender",
        returnType: typeof(string),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public string LabelGender
        {
            get { return (string)GetValue(LabelGenderProperty); }
            set { SetValue(LabelGenderProperty, value); }
        }

        /// <summary>
        /// Holds the orientation as display text, not as a coded value.
        /// </summary>
        public static readonly BindableProperty LabelOrientationProperty = BindableProperty.Create(
        propertyName: "LabelOrientation",
        returnType: typeof(string),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public string LabelOrientation
        {
            get { return (string)GetValue(LabelOrientationProperty); }
            set { SetValue(LabelOrientationProperty, value); }
        }

        /// <summary>
        /// Holds the diet as display text, not as a coded value.
        /// </summary>
        public static readonly BindableProperty LabelDietProperty = BindableProperty.Create(
        propertyName: "LabelDiet",
        returnType: typeof(string),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public string LabelDiet
        {
            get { return (string)GetValue(LabelDietProperty); }
            set { SetValue(LabelDietProperty, value); }
        }

        /// <summary>
        /// Holds distance text that is already formatted, including any unit; no value is computed
        /// here from coordinates.
        /// </summary>
        public static readonly BindableProperty DistanceLabelProperty = BindableProperty.Create(
        propertyName: "DistanceLabel",
        returnType: typeof(string),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public string DistanceLabel
        {
            get { return (string)GetValue(DistanceLabelProperty); }
            set { SetValue(DistanceLabelProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so an Image bound to it shows nothing until a source is assigned.
        /// </summary>
        public static readonly BindableProperty ProfileImageSourceProperty = BindableProperty.Create(
        propertyName: "ProfileImageSource",
        returnType: typeof(ImageSource),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public ImageSource ProfileImageSource
        {
            // A null stored value passes through the cast unchanged, so callers must expect null
            // before a source is assigned.
            get { return (ImageSource)GetValue(ProfileImageSourceProperty); }
            set { SetValue(ProfileImageSourceProperty, value); }
        }

        /// <summary>
        /// Shows or hides the distance area. It defaults to true, so distance is visible unless a
        /// binding turns it off.
        /// </summary>
        public static readonly BindableProperty DistanceLayoutProperty = BindableProperty.Create(
        propertyName: "DistanceLayout",
        returnType: typeof(bool),
        defaultValue: true,
        defaultBindingMode: BindingMode.TwoWay,
        declaringType: typeof(ProfileListTemplate));

        public bool DistanceLayout
        {
            // The default true matches the bool returnType, so this cast is valid from
            // construction.
            get { return (bool)GetValue(DistanceLayoutProperty); }
            set { SetValue(DistanceLayoutProperty, value); }
        }
    }
}
