/*
 * Drives the media element from messenger messages, app deactivation and activation, and touch,
 * and mirrors its state into MainPageViewModel's ControlsState, PlayerOrientation, VideoURI and
 * position properties. Command messages pass through HandleControlMessage to Start, Pause and
 * Stop, and each of these ends with TimerRestart. A three-second DispatcherTimer hides the
 * controls in landscape only after playback has run untouched. On deactivation the position and
 * stream URI are saved and playback is paused. On activation, Start reloads the saved URI if the
 * element was closed, and MediaMediaOpened then calls Start again to seek to the saved position.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using My3DBrowser.ViewModels;
using System.Windows.Threading;
using Common;
using My3DBrowser.Messages;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Shell;
using System.Net.NetworkInformation;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;

namespace My3DBrowser.Controls
{
    public partial class VideoPlayer : UserControl
    {
        /// <summary>
        /// One-shot countdown that hides the controls, built by TimerInit; the Timer helpers also
        /// build it when it is still null.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// Last command received; MediaMediaOpened reads it to decide whether a newly opened source
        /// plays or stays paused.
        /// </summary>
        private VideoPlayerCommands _lastCommand;

        /// <summary>
        /// Set on deactivation when a view model exists, and cleared by Start only after the saved
        /// position has been restored.
        /// </summary>
        private bool _isVideoSuspended;
        private bool _wasVideoPlayingWhenSuspended;
        private Uri _suspendedVideoPlayerStreamUri;

        private MainPageViewModel VM { get { return this.DataContext as MainPageViewModel; } }

        public VideoPlayer()
        {
            InitializeComponent();

            media.CurrentStateChanged += new RoutedEventHandler(media_CurrentStateChanged);

            ApplicationHelper.ApplicationActivated += new EventHandler<ApplicationActivatedEventArgs>(ApplicationHelper_ApplicationActivated);
            ApplicationHelper.ApplicationDeactivated +=new EventHandler<ApplicationDeactivatedEventArgs>(ApplicationHelper_ApplicationDeactivated);

            Messenger.Default.Register<VideoPlayerStateChangeMessage>(this, (message) =>
            {
                HandleStateChangeMessage(message.NewState);
            });

            Messenger.Default.Register<VideoPlayerCommandMessage>(this, (message) =>
            {
                HandleControlMessage(message.Command);
            });

            Messenger.Default.Register<VideoPlayerHideMessage>(this, (message) =>
            {
                HandleHideMessage();
            });
        }

        private BitmapImage _playButtonImage = new BitmapImage(new Uri("/icons/appbar.play.rest.png", UriKind.Relative));
        private BitmapImage _pauseButtonImage = new BitmapImage(new Uri("/icons/appbar.pause.rest.png", UriKind.Relative));
        private BitmapImage _uniformFillButtonImage = new BitmapImage(new Uri("/icons/uniformfill.png", UriKind.Relative));
        private BitmapImage _uniformButtonImage = new BitmapImage(new Uri("/icons/uniform.png", UriKind.Relative));

        /// <summary>
        /// Starts true so that the first non-hidden state message runs the title-only and
        /// orientation setup.
        /// </summary>
        private bool _isHidden = true;

        /// <summary>
        /// Only the change from hidden to shown sets TitleOnly and the orientation; further
        /// non-hidden messages leave the controls alone until a Hidden message comes again.
        /// </summary>
        private void HandleStateChangeMessage(VideoPlayerState videoPlayerState)
        {
            if (videoPlayerState == VideoPlayerState.Hidden)
            {
                VM.ControlsState = VideoPlayerControlStates.Hidden;
                _isHidden = true;
            }
            else
            {
                if (_isHidden)
                {
                    VM.ControlsState = VideoPlayerControlStates.TitleOnly;

                    PageOrientation orientation = (System.Windows.Application.Current.RootVisual as PhoneApplicationFrame).Orientation;

                    if (orientation == PageOrientation.Landscape
                        || orientation == PageOrientation.LandscapeLeft || orientation == PageOrientation.LandscapeRight)
                    {
                        VM.PlayerOrientation = VideoPlayerOrientationStates.Landscape;
                    }
                    else
                    {
                        VM.PlayerOrientation = VideoPlayerOrientationStates.Portrait;
                    }

                    _isHidden = false;
                }
            }
        }

        /// <summary>
        /// When playback starts, TimerStart begins the countdown but does not reset one already
        /// running. Any other state stops the countdown, so the controls stay as they are, hidden
        /// or visible, while the video is not playing.
        /// </summary>
        void media_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            MediaElementState currentState = media.CurrentState;

            if (currentState == MediaElementState.Playing)
            {
                VM.ControlsState = VideoPlayerControlStates.Visible;
                TimerStart();
            }
            else
            {
                if (_isHidden)
                {
                    VM.ControlsState = VideoPlayerControlStates.Hidden;
                }
                else
                {
                    VM.ControlsState = VideoPlayerControlStates.Visible;
                }

                TimerAbort();
            }
        }

        /// <summary>
        /// Deactivation saves the position and URI only when a view model exists.
        /// </summary>
        private void ApplicationHelper_ApplicationDeactivated(object sender, ApplicationDeactivatedEventArgs e)
        {
            if (VM != null)
            {
                _isVideoSuspended = true;
                _suspendedVideoPlayerPosition = VM.PlayerPosition;
                _suspendedVideoPlayerStreamUri = VM.VideoURI;
            }

            // Read before Pause runs, because the flag has to describe the state the app is
            // leaving.
            _wasVideoPlayingWhenSuspended = media.CurrentState == MediaElementState.Playing;
            this.Pause();
        }

        /// <summary>
        /// Only a video that was playing plays on; a paused one, or one that waits for the ad,
        /// stays paused until it is started.
        /// </summary>
        private void ApplicationHelper_ApplicationActivated(object sender, ApplicationActivatedEventArgs e)
        {
            if (_wasVideoPlayingWhenSuspended)
            {
                this.Start();
            }
        }

        private void HandleVideoRequestedMessage()
        {
        }

        private void HandleHideMessage()
        {
            // Stopping first, then clearing the URI and resetting the position to zero, leaves
            // nothing for a later activation to resume from the view model.
            this.Stop();
            VM.VideoURI = null;
            VM.PlayerPosition = TimeSpan.FromSeconds(0);
        }

        private void HandleShowMessage()
        {
        }

        /// <summary>
        /// Turning AutoPlay off keeps a newly opened source from playing on its own, so
        /// MediaMediaOpened decides between play and pause from _lastCommand. After WaitForAd,
        /// _lastCommand is neither Start nor the other commands, so an opening source stays paused.
        /// Exceptions raised by the media element are swallowed here.
        /// </summary>
        private void HandleControlMessage(VideoPlayerCommands command)
        {
            try
            {
                media.AutoPlay = false;
                _lastCommand = command;
                switch (command)
                {
                    case VideoPlayerCommands.Pause:
                        Pause();
                        break;

                    case VideoPlayerCommands.Start:
                        Start();
                        break;

                    case VideoPlayerCommands.Stop:
                        Stop();
                        break;

                    case VideoPlayerCommands.WaitForAd:
                        this.Pause();
                        break;
                }
            }
            catch (Exception)
            {
            } 
        }

        private void VideoPlayerLoaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.IsInDesignTool)
            {
                return;
            }

            // Taken off first, so a control that is loaded again handles each change once.
            (System.Windows.Application.Current.RootVisual as PhoneApplicationFrame).OrientationChanged -= 
                new EventHandler<OrientationChangedEventArgs>(VideoPlayerOrientationChanged);
            (System.Windows.Application.Current.RootVisual as PhoneApplicationFrame).OrientationChanged += 
                new EventHandler<OrientationChangedEventArgs>(VideoPlayerOrientationChanged);

            // Rebuilt on each load, so a reloaded control runs with a single fresh timer.
            TimerInit();
        }

        /// <summary>
        /// In portrait the countdown stops, so the controls stay visible there. In landscape it
        /// restarts, which hides them again after three seconds of playback.
        /// </summary>
        private void VideoPlayerOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (e.Orientation == PageOrientation.Portrait || e.Orientation == PageOrientation.PortraitUp
                || e.Orientation == PageOrientation.PortraitDown)
            {
                TimerAbort();
                VM.PlayerOrientation = VideoPlayerOrientationStates.Portrait;
                VM.ControlsState = VideoPlayerControlStates.Visible;
            }
            else if (e.Orientation == PageOrientation.Landscape 
                || e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
            {
                TimerRestart();
                VM.PlayerOrientation = VideoPlayerOrientationStates.Landscape;
                VM.ControlsState = VideoPlayerControlStates.Visible;
            }
        }

        private void TimerInit()
        {
            // The old timer's handler is detached and the timer stopped, so a replaced timer can
            // no longer fire TimerTick.
            if (_timer != null)
            {
                _timer.Tick -= new EventHandler(TimerTick);

                if (_timer.IsEnabled)
                {
                    _timer.Stop();
                }

                _timer = null;
            }

            _timer = new DispatcherTimer();

            // Three seconds without touch during playback before the landscape controls hide.
            _timer.Interval = new TimeSpan(0, 0, 3);
            _timer.Tick += new EventHandler(TimerTick);
        }

        /// <summary>
        /// Unlike TimerStart, this throws away a running countdown and begins a new one. It starts
        /// the timer only while the media is playing, so after Pause or Stop it simply leaves the
        /// timer stopped.
        /// </summary>
        private void TimerRestart()
        {
            if (_timer == null)
            {
                TimerInit();
            }

            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }

            if (media.CurrentState == MediaElementState.Playing)
            {
                _timer.Start();
            }
        }

        private void TimerStart()
        {
            if (_timer == null)
            {
                TimerInit();
            }

            if (_timer.IsEnabled)
            {
                return;
            }

            if (media.CurrentState == MediaElementState.Playing)
            {
                _timer.Start();
            }
        }

        private void TimerAbort()
        {
            if (_timer == null)
            {
                return;
            }

            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// In portrait a tick changes nothing. Either way the timer is stopped, so each start gives
        /// at most one hide.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            PageOrientation orientation = (System.Windows.Application.Current.RootVisual as PhoneApplicationFrame).Orientation;

            if (orientation == PageOrientation.Landscape
                || orientation == PageOrientation.LandscapeLeft || orientation == PageOrientation.LandscapeRight)
            {
                VM.ControlsState = VideoPlayerControlStates.Hidden;
            }

            TimerAbort();
        }

        private void MediaMediaOpened(object sender, RoutedEventArgs e)
        {
            // The slider works in seconds, so a 3725-second video gives a maximum of 3725.
            sldTimeLine.Maximum = media.NaturalDuration.TimeSpan.TotalSeconds;

            VM.ControlsState = VideoPlayerControlStates.Visible;

            // For the same 3725 seconds the text shows Hours 1, Minutes 2 and Seconds 5, formatted
            // as "01:02:05".
            txtDuration.Text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                     media.NaturalDuration.TimeSpan.Hours,
                                     media.NaturalDuration.TimeSpan.Minutes,
                                     media.NaturalDuration.TimeSpan.Seconds);

            // Since AutoPlay is off, this is the only place an opened source starts. It plays
            // after a Start command, including the one Start records when it reloads a suspended
            // stream, and pauses after any other command.
            if (_lastCommand == VideoPlayerCommands.Start)
            {
                Start();
            }
            else
            {
                Pause();
            }

            TimerRestart();
        }

        private TimeSpan _suspendedVideoPlayerPosition = TimeSpan.FromSeconds(0);

        /// <summary>
        /// A closed element that was suspended needs its source reloaded first; MediaMediaOpened
        /// then calls Start again, which takes the second branch and seeks. Any other non-playing
        /// state seeks to a pending saved position, if there is one, and plays.
        /// </summary>
        private void Start()
        {
            try
            {
                if (media.CurrentState == MediaElementState.Closed && _isVideoSuspended)
                {
                    // Clearing the URI before restoring it makes the restore a change from null
                    // and not an assignment of the same value.
                    VM.VideoURI = null;
                    VM.VideoURI = _suspendedVideoPlayerStreamUri;

                    _lastCommand = VideoPlayerCommands.Start;
                }
                else if (media.CurrentState != MediaElementState.Playing)
                {
                    media.Pause();

                    if (_isVideoSuspended)
                    {
                        MainPageViewModel.Instance.IsTimeLinePositionChanging = true;
                        // Zero goes in before the saved value so that the saved value arrives as a
                        // change. The IsTimeLinePositionChanging flag is raised around the seek,
                        // the same flag a slider drag raises.
                        VM.TimeLinePosition = TimeSpan.FromSeconds(0);
                        VM.TimeLinePosition = _suspendedVideoPlayerPosition;
                        MainPageViewModel.Instance.IsTimeLinePositionChanging = false;

                      
                        // Clearing the suspended state here means the saved position is applied
                        // once only; later Start calls play from wherever the video is.
                        _suspendedVideoPlayerPosition = TimeSpan.FromSeconds(0);
                        _suspendedVideoPlayerStreamUri = null;
                        _isVideoSuspended = false;
                    }

                    
                    media.Play();


                    btnPlayPause.ImageSource = _pauseButtonImage;
                }
            }
            catch (Exception)
            {
            } 

            // Restarts the countdown only if the media now reports Playing.
            TimerRestart();
        }

        private void Pause()
        {
            try
            {
                // Calling Pause again on an element that is already paused changes neither the
                // element nor the button image.
                if (media.CurrentState != MediaElementState.Paused)
                {
                    media.Pause();


                    btnPlayPause.ImageSource = _playButtonImage;
                }
            }
            catch (Exception)
            {
            }  

            TimerRestart();
        }

        private void Stop()
        {
            try
            {
                if (media.CurrentState != MediaElementState.Stopped)
                {
                    media.Stop();


                    btnPlayPause.ImageSource = _playButtonImage;
                }
            }
            catch (Exception)
            {
            } 

            TimerRestart();
        }

        /// <summary>
        /// Any state other than Playing, including Paused, Stopped and Closed, leads to Start.
        /// </summary>
        private void BtnPlayPauseClick(object sender, RoutedEventArgs e)
        {
            if (media.CurrentState == MediaElementState.Playing)
            {
                Pause();
            }
            else
            {
                Start();
            }
        }

        /// <summary>
        /// The hide message sent here also reaches this control's own registration, so
        /// HandleHideMessage stops the video and clears the URI and position. The registered
        /// handler ignores the message's contents, so a null message is enough.
        /// </summary>
        private void MediaMediaEnded(object sender, RoutedEventArgs e)
        {
            this.btnPlayPause.ImageSource = _playButtonImage;

            FlurryHelper.VideoEvent(VideoEventTypes.VideoFinished);

            
            Messenger.Default.Send<VideoPlayerHideMessage>(null);
        }

        /// <summary>
        /// Taps toggle the controls only in landscape; in portrait they stay as they are. Showing
        /// them restarts the countdown if the video is playing.
        /// </summary>
        private void MediaMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PageOrientation orientation = (System.Windows.Application.Current.RootVisual as PhoneApplicationFrame).Orientation;

            if (orientation == PageOrientation.Landscape
                || orientation == PageOrientation.LandscapeLeft || orientation == PageOrientation.LandscapeRight)
            {
                if (VM.ControlsState == VideoPlayerControlStates.Visible)
                {
                    VM.ControlsState = VideoPlayerControlStates.Hidden;
                }
                else
                {
                    VM.ControlsState = VideoPlayerControlStates.Visible;

                    TimerStart();
                }
            }
        }

        /// <summary>
        /// The media element's buffering progress is copied to the view model on each change.
        /// </summary>
        private void BufferingChanged(object sender, RoutedEventArgs e)
        {
            (this.DataContext as MainPageViewModel).VideoBufferingPercentage = media.BufferingProgress;
        }

        /// <summary>
        /// The button's icon always shows the mode the next click switches to: after a switch to
        /// UniformToFill it shows the uniform icon.
        /// </summary>
        private void BtnFillClick(object sender, RoutedEventArgs e)
        {
            if (media.Stretch == Stretch.Uniform)
            {
                media.Stretch = Stretch.UniformToFill;
                btnFill.ImageSource = _uniformButtonImage;
            }
            else
            {
                media.Stretch = Stretch.Uniform;
                btnFill.ImageSource = _uniformFillButtonImage;
            }

            TimerRestart();
        }

        /// <summary>
        /// Movement and manipulation over the controls restart the countdown, so they stay visible
        /// while in use.
        /// </summary>
        private void ControlsMouseMove(object sender, MouseEventArgs e)
        {
            TimerRestart();
        }

        private void ControlsManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            TimerRestart();
        }

        private void ControlsManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            TimerRestart();
        }

        /// <summary>
        /// The flag stays raised for the whole drag on the timeline and is lowered when the drag
        /// completes.
        /// </summary>
        private void TimeLineManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            MainPageViewModel.Instance.IsTimeLinePositionChanging = true;
        }

        private void TimeLineManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            MainPageViewModel.Instance.IsTimeLinePositionChanging = false;
        }

        private void MediaMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }
        
    }
}
