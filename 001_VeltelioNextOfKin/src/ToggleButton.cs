/*
 * A Button holding an on/off state that flips on each click and raises Toggled with the new value.
 * The state and one image per state are bindable properties whose change callbacks route updates
 * back through the property setters, so bindings and direct sets behave alike. Each setter keeps
 * ImageSource in step with the current state, and the IsToggled setter also reapplies colours and
 * border.
 */
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
    public class ToggleButton : Button
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(
            propertyName: nameof(IsToggled),
            returnType: typeof(bool),
            declaringType: typeof(ToggleButton),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: IsToggledChanged);

        /// <summary>
        /// Read once when the type is initialized, so Application.Current and its AccentColor
        /// resource must exist before the first ToggleButton is created.
        /// </summary>
        private static readonly Color AccentColor
            = (Color)Application.Current.Resources["AccentColor"];

        public static readonly BindableProperty OffImageProperty = BindableProperty.Create(
            nameof(OffImage),
            typeof(FileImageSource),
            typeof(ToggleButton),
            null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OffImageChanged);

        public static readonly BindableProperty OnImageProperty = BindableProperty.Create(
            nameof(OnImage),
            typeof(FileImageSource),
            typeof(ToggleButton),
            null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnImageChanged);

        public ToggleButton()
        {
            BorderColor = (Color)Application.Current.Resources["BorderColor"];
            StyleClass = new[] { "Round32" };
            // IsToggled starts at its default false, which fires no change callback, so the off
            // style is applied here explicitly.
            ChangeStyle();
            Clicked += OnClicked;
        }

        /// <summary>
        /// Toggled on gives an accent fill, no border and white text; off gives a white fill, a
        /// 1-unit border and black text.
        /// </summary>
        private void ChangeStyle()
        {
            if (IsToggled)
            {
                BackgroundColor = AccentColor;
                BorderWidth = 0;
                TextColor = Color.White;
            }
            else
            {
                BackgroundColor = Color.White;
                BorderWidth = 1;
                TextColor = Color.Black;
            }
        }

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set
            {
                SetValue(IsToggledProperty, value);
                // Choose the image matching the new state: true shows OnImage, false shows
                // OffImage.
                ImageSource = value ? OnImage : OffImage;
                ChangeStyle();
                OnPropertyChanged(nameof(IsToggled));
            }
        }

        public FileImageSource OffImage
        {
            get => (FileImageSource)GetValue(OffImageProperty);
            set
            {
                SetValue(OffImageProperty, value);
                // Only swap the displayed image when the off state is current; otherwise the new
                // image waits until the next toggle.
                if (!IsToggled)
                {
                    ImageSource = OffImage;
                }
                OnPropertyChanged(nameof(OffImage));
            }
        }

        public FileImageSource OnImage
        {
            get => (FileImageSource)GetValue(OnImageProperty);
            set
            {
                SetValue(OnImageProperty, value);
                if (IsToggled)
                {
                    ImageSource = OnImage;
                }
                OnPropertyChanged(nameof(OnImage));
            }
        }

        /// <summary>
        /// Invoked when the bindable value changes, including from bindings; re-entering the setter
        /// stores an equal value, which does not fire this callback again.
        /// </summary>
        private static void IsToggledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ToggleButton)bindable).IsToggled = (bool)newValue;
        }

        private static void OffImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ToggleButton)bindable).OffImage = (FileImageSource)newValue;
        }

        private static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ToggleButton)bindable).OnImage = (FileImageSource)newValue;
        }

        private void OnClicked(object sender, System.EventArgs e)
        {
            // Going through the setter updates image and style before Toggled reports the new
            // state.
            IsToggled = !IsToggled;
            Toggled?.Invoke(this, new ToggledEventArgs(IsToggled));
        }

        public event System.EventHandler<ToggledEventArgs> Toggled;
    }
}
