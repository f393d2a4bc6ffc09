/*
 * Spins Wrapper around its Y axis as a looping busy indicator: Start runs one-second turns, and
 * Stop clears the flag the loop checks.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio
{
    public partial class CustomActivityIndicator : ContentView
    {
        private bool _playing;

        private Animation _animation;
        
        public CustomActivityIndicator()
        {
            InitializeComponent();
        }

        public void Start()

        {
            _animation = new Animation((d) => { Wrapper.RotationY = d; }, 0, 360, Easing.Linear);

            _playing = true;
            // Steps every 16 ms and repeats after each turn while _playing stays true.
            _animation.Commit(Wrapper, "Loop", 16, 1000, null, null, () => _playing);
        }

        public void Stop()
        {
            _playing = false;
            _animation = null;
        }

    }
}
