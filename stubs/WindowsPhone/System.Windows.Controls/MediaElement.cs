// Stand-in for Silverlight for Windows Phone's MediaElement: opens its Source over HTTP (nothing is decoded), then plays on the clock for a length of the stand-in's.
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    /// <summary>
    /// Setting Source opens it (Opening): the medium is fetched with .NET's HttpClient (which
    /// honours http_proxy); a failure raises MediaFailed (Closed), else the element is Stopped with
    /// NaturalDuration = <see cref="Length"/> and MediaOpened is raised (and, with AutoPlay or a
    /// Play meanwhile, it plays). The first Play buffers (BufferingProgress 0.25 … 1.0 a tenth of a
    /// second apart), then Playing: Position runs with the clock until the end, where it pauses and
    /// raises MediaEnded. Pause and Stop (back to 0) as on the phone; a null Source closes it.
    /// </summary>
    public sealed class MediaElement : FrameworkElement
    {
        /// <summary>The length of every medium: nothing is decoded to find its own.</summary>
        internal static readonly TimeSpan Length = TimeSpan.FromSeconds(5);

        static readonly HttpClient Http = new HttpClient();

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElement),
            new PropertyMetadata(null, (d, e) => ((MediaElement)d).Open((Uri)e.NewValue)));
        public static readonly DependencyProperty AutoPlayProperty = DependencyProperty.Register("AutoPlay", typeof(bool), typeof(MediaElement), new PropertyMetadata(true));
        /// <summary>
        /// Stretch is only stored here: nothing is drawn, so it has no effect, unlike Silverlight,
        /// where it scales the video to fit the element.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(MediaElement), new PropertyMetadata(Stretch.Uniform));

        readonly DispatcherTimer timer = new DispatcherTimer();
        int opening;
        bool playWhenOpened, buffered;
        TimeSpan position, playingSince;

        public MediaElement() { timer.Tick += (s, e) => OnTimer(); }

        public Uri Source { get => (Uri)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public Stretch Stretch { get => (Stretch)GetValue(StretchProperty); set => SetValue(StretchProperty, value); }

        public MediaElementState CurrentState { get; private set; } = MediaElementState.Closed;
        public Duration NaturalDuration { get; private set; } = Duration.Automatic;
        public double BufferingProgress { get; private set; }
        public double DownloadProgress { get; private set; }

        /// <summary>Where playback is; setting it seeks (within the medium).</summary>
        public TimeSpan Position
        {
            get => CurrentState == MediaElementState.Playing ? Min(position + (Clock.Now - playingSince), Length) : position;
            set
            {
                if (!NaturalDuration.HasTimeSpan) return;
                position = value < TimeSpan.Zero ? TimeSpan.Zero : Min(value, Length);
                if (CurrentState == MediaElementState.Playing) RunFrom(position);
            }
        }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler CurrentStateChanged;
        public event RoutedEventHandler BufferingProgressChanged;
        public event RoutedEventHandler DownloadProgressChanged;

        public void Play()
        {
            switch (CurrentState)
            {
                case MediaElementState.Closed:
                case MediaElementState.Opening:
                    playWhenOpened = true;
                    break;
                case MediaElementState.Stopped:
                case MediaElementState.Paused:
                    if (buffered) RunFrom(position);
                    else
                    {
                        SetState(MediaElementState.Buffering);
                        timer.Interval = TimeSpan.FromMilliseconds(100);
                        timer.Start();
                    }
                    break;
            }
        }

        public void Pause()
        {
            playWhenOpened = false;
            if (!NaturalDuration.HasTimeSpan || CurrentState == MediaElementState.Paused) return;
            position = Position;
            timer.Stop();
            SetState(MediaElementState.Paused);
        }

        public void Stop()
        {
            playWhenOpened = false;
            if (!NaturalDuration.HasTimeSpan) return;
            timer.Stop();
            position = TimeSpan.Zero;
            SetState(MediaElementState.Stopped);
        }

        void Open(Uri uri)
        {
            var id = ++opening;
            timer.Stop();
            (NaturalDuration, position, buffered, playWhenOpened) = (Duration.Automatic, TimeSpan.Zero, false, AutoPlay);
            SetProgress(0, false);
            DownloadProgress = 0;
            if (uri == null)
            {
                SetState(MediaElementState.Closed);
                return;
            }
            SetState(MediaElementState.Opening);
            Fetch(uri).ContinueWith(t => Dispatcher.BeginInvoke(() =>
            {
                if (id != opening) return;
                if (t.IsFaulted)
                {
                    SetState(MediaElementState.Closed);
                    MediaFailed?.Invoke(this, new ExceptionRoutedEventArgs(t.Exception.InnerException) { OriginalSource = this });
                    return;
                }
                NaturalDuration = new Duration(Length);
                // DownloadProgress jumps from 0 to 1 in one step, with a single
                // DownloadProgressChanged, and only after the whole body has been read; on the
                // phone it rises while the medium downloads.
                DownloadProgress = 1;
                DownloadProgressChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
                SetState(MediaElementState.Stopped);
                MediaOpened?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
                if (playWhenOpened && CurrentState == MediaElementState.Stopped) Play();
            }));
        }

        static async Task Fetch(Uri uri)
        {
            using (var response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                await response.Content.CopyToAsync(Stream.Null).ConfigureAwait(false);
            }
        }

        void OnTimer()
        {
            if (CurrentState == MediaElementState.Buffering)
            {
                SetProgress(Math.Min(1, BufferingProgress + 0.25), true);
                if (BufferingProgress < 1) return;
                buffered = true;
                RunFrom(position);
            }
            else if (CurrentState == MediaElementState.Playing)
            {
                position = Length;
                timer.Stop();
                SetState(MediaElementState.Paused);
                MediaEnded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        /// <summary>Plays from <paramref name="from"/>; the timer ends it at the end of the medium.</summary>
        void RunFrom(TimeSpan from)
        {
            position = from;
            playingSince = Clock.Now;
            timer.Stop();
            timer.Interval = Length - from;
            timer.Start();
            SetState(MediaElementState.Playing);
        }

        void SetProgress(double progress, bool raise)
        {
            BufferingProgress = progress;
            if (raise) BufferingProgressChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        void SetState(MediaElementState state)
        {
            if (CurrentState == state) return;
            CurrentState = state;
            CurrentStateChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        static TimeSpan Min(TimeSpan a, TimeSpan b) => a < b ? a : b;
    }
}
