/*
 * Code-behind for the browser's main page, which shows its content on the faces of a rotating
 * cube: browser tabs on the front, other panels on the top, left, right and bottom faces. Edge
 * manipulation barriers, a device flick detector, an on-screen joystick and app-bar buttons mostly
 * end in CubeLayoutHelper.RotateByFace or RotateByAngle, and the helper's events then drive face
 * opacity, URL bar state and active-face bookkeeping. Page loads, navigation, tutorials, settings
 * and ad unlocks arrive as Messenger.Default messages registered in SubscribeToMessages, and the
 * page answers with messages of its own. Switches between two non-front faces pass through Front
 * by chaining a second RotateByFace in the first one's completion callback. The tutorial and the
 * SPP mode share one set of snapshot fields that ResetUIAfterTutorial restores.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using Common;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using My3DBrowser.Accelerometer;
using My3DBrowser.CubeLogic;
using My3DBrowser.Messages;
using My3DBrowser.ViewModels;
using SuperBrowser.Data;
using SuperBrowser.Data.Entities;
using SlideOutPanel;
using AdPresenterNS;
using RotateDirection = My3DBrowser.CubeLogic.RotateDirection;
using My3DBrowser.Core;
using Microsoft.Phone.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Interactivity;
using TutorialLogic;
using SuperBrowser.UI.TipsPage;
namespace My3DBrowser
{
	public partial class MainPage : PhoneApplicationPage
	{
		/// <summary>
		/// Drag distance in pixels, summed over one joystick drag, that must be exceeded before
		/// JoystickGestureListenerOnDragDelta picks a rotation axis; it is also subtracted from the
		/// drag total before the speed is derived.
		/// </summary>
		const  double _JOYDEADZONE = 5;

		const double _JOYFLICKDISTANCE = 50;
		/// <summary>
		/// Smallest joystick scale a pinch may set; JoystickInstructionsGestureListenerOnPinchDelta
		/// ignores steps that would go below it.
		/// </summary>
		private const double MINJOYSCALE = 0.4;
		/// <summary>
		/// Owns cube geometry and animation; face changes in this page are requested through it and
		/// reported back by its events.
		/// </summary>
		private readonly CubeLayoutHelper _cubeHelper;

		/// <summary>
		/// Created in the constructor with the page's Dispatcher; its Orientation is kept in step
		/// with the page in PhoneApplicationPageOrientationChanged.
		/// </summary>
		private readonly FlickDetector _flickDetector;

		/// <summary>
		/// Gate for device flicks, set by FlickDetectionEnabledMessage and overridden by tutorial
		/// steps and SPP; the earlier value is kept in _isFlickDetectionEnabledPreTutorial for
		/// restoring.
		/// </summary>
		private bool _isFlickDetectionEnabled = true;
		/// <summary>
		/// Set when the user moves the cube during a load (tap on the loading rectangle, a flick,
		/// an app-bar rotation) and cleared when a new animated load starts. While set,
		/// PageLoadCompletedMessage leaves the cube where the user put it.
		/// </summary>
		private bool _isLoadingAnimationCancelled;
		/// <summary>
		/// True when LoadingAnimationEnabledChangedMessage reports the 3D loading animation off;
		/// loads then show the 2D URL bar instead of tilting the cube.
		/// </summary>
		private bool _isLoadingAnimationTurnedOffGlobaly;


		/// <summary>
		/// Signifies that the user has taken an action with an empty presented page, in which case the 2D back button 
		/// should be eneabled.
		/// </summary>
		private bool _actionTaken;


		/// <summary>
		/// Used as a repeating 100 ms timer: each Completed tick applies one joystick rotation step
		/// and restarts the storyboard. The Completed handler is added in
		/// JoystickGestureListenerOnDragStarted and removed in StopJoystickRotation, so those two
		/// calls come in pairs.
		/// </summary>
		private readonly System.Windows.Media.Animation.Storyboard _joyTimer =
			new System.Windows.Media.Animation.Storyboard();



		/// <summary>
		/// Z stands for "no axis chosen yet", since the joystick only turns the cube about X or Y;
		/// the first drag total that leaves the dead zone replaces it.
		/// </summary>
		private CubeAxes _joyRotationAxis = CubeAxes.Z;
		/// <summary>
		/// Angle step handed to RotateByAngle on each timer tick; its sign gives the direction.
		/// </summary>
		private double _joyRotationSpeed;
		/// <summary>
		/// Horizontal and vertical drag totals since DragStarted; reset there and increased on
		/// every DragDelta.
		/// </summary>
		private double _totalHChange;
		private double _totalVChange;

		/// <summary>
		/// Returns the DataContext cast with "as", so it is null if the DataContext is not a
		/// MainPageViewModel; the constructor sets it to a new one.
		/// </summary>
		private MainPageViewModel VM
		{
			get { return DataContext as MainPageViewModel; }
		}

		/// <summary>
		/// Set by LastPageWasEmptyMessage; the next SetAppBar call queues a one-time expansion of
		/// AppbarPanel.
		/// </summary>
		private bool _initialAppbarIsOpen;

		/// <summary>
		/// Normal lets drags and flicks turn the cube; Edit, entered by a hold, lets drags move the
		/// joystick and pinches resize it.
		/// </summary>
		private enum JoystickModes { Normal, Edit };
		private JoystickModes _joystickMode = JoystickModes.Normal;
		private GestureListener _joystickGestureListener;
		private GestureListener _joystickInstructionsGestureListener;
		/// <summary>
		/// True once a timer tick has rotated the cube in the current drag; while set,
		/// JoystickGestureListenerOnFlick drops flicks, so a flick that ends a rotating drag does
		/// not also jump faces.
		/// </summary>
		private bool _joyDragActive;
		/// <summary>
		/// Set by a handled joystick flick so StopJoystickRotation, which runs at the drag's end,
		/// skips snapping back to the active face; cleared there.
		/// </summary>
		private bool _flickDetected;
		/// <summary>
		/// Joystick scale baseline: captured on hold and at pinch start and end, multiplied by each
		/// pinch ratio, and saved into JoystickSettings when editing ends by tap.
		/// </summary>
		private double joystickScale;

		// tutorial props 
		private bool _isTutorialRunning;
		/// <summary>
		/// Stored from TutorialStartMessage and sent back in TutorialEndMessage.
		/// </summary>
		private bool _isTutorialMandatory;
		private TutorialController _tutorialController;

		/// <summary>
		/// Face that was active when the tutorial began; Tutorial_TutorialEnded rotates back to it.
		/// </summary>
		private CubeFace _preTutorialCubeFace = CubeFace.None;
		/// <summary>
		/// This field and the snapshot fields below it are filled before the tutorial or SPP
		/// changes the UI and read back by ResetUIAfterTutorial; taking a second snapshot before
		/// restoring replaces the first.
		/// </summary>
		private SupportedPageOrientation _supportedOrientationBeforeTutorial = SupportedPageOrientation.PortraitOrLandscape;
		private System.Windows.Visibility _topManipulationBarrierPreTutorialVisibility;
		private System.Windows.Visibility _leftManipulationBarrierPreTutorialVisibility;
		private System.Windows.Visibility _bottomManipulationBarrierPreTutorialVisibility;
		private System.Windows.Visibility _rightManipulationBarrierPreTutorialVisibility;

		private System.Windows.Visibility _appbarPanelPreTutorialVisibility;
		private bool _isFlickDetectionEnabledPreTutorial;

		/// <summary>
		/// Null while no ads are shown; created by InitializeAds and set back to null by HideAds.
		/// </summary>
		private AdPresenterControl _adControl;
		/// <summary>
		/// True while the user engages an ad with neither a URI nor a fallback action; the back key
		/// is swallowed while set, and AdControlAdDisengaged clears it.
		/// </summary>
		private bool _isViewingAd;
		/// <summary>
		/// Set by TempHideAd during video; keeps RepositionAds from showing the ad overlay again
		/// and lets SetAppBar collapse MenuPlaceholder. RepositionAds clears it once video is
		/// neither playing nor buffering.
		/// </summary>
		private bool _adTempHidden;
		/// <summary>
		/// Set by HandleException and written into the error report by SendMail.
		/// </summary>
		private Exception _exceptionObject;

		public MainPage()
		{
			// Appends the milliseconds since App.AppStart to App.AppDiag as a startup timing
			// entry; OnLoaded appends the matching one.
			App.AppDiag += ("-------- MainPage Initializing: " + (DateTime.Now - App.AppStart).TotalMilliseconds.ToString()) + "\n";
			// InitializeComponent has to run first, because the CubeLayoutHelper settings, the
			// gesture listeners and the handlers below all reference elements it creates.
			InitializeComponent();

			// -------- CubeHelper --------
			_cubeHelper = new CubeLayoutHelper
			{
				FrontProjection = frontProjection,
				LeftProjection = leftProjection,
				RightProjection = rightProjection,
				TopProjection = topProjection,
				BottomProjection = bottomProjection,
				LeftRotationMaxPercentage = .5,
				TopRotationMaxPercentage = 1,
				BottomRotationMaxPercentage = 1,
				RightRotationMaxPercentage = 1,
				BackRotationMaxPercentage = 0.05,
				HorizontalRotationCenter = -240,
				VerticalRotationCenter = -400,
				GeneralAnimationDuration = TimeSpan.FromSeconds(.5),
				GeneralAnimationEasing = new CubicEase { EasingMode = EasingMode.EaseOut },
				ManualRotationAnimationDuration = TimeSpan.FromMilliseconds(10),
				AbstractCompleteRotationDuration = TimeSpan.FromSeconds(1.5),
				AbstractMinimumRotationDuration = TimeSpan.FromMilliseconds(60),
				ManualRotationLagFactor = 3 / 4.0,
				InvalidRotationLagFactor = 9 / 10.0,
				CubeFaceWidth = 480,
				CubeFaceHeight = 800
			};
			// With CubeFaceWidth 480 and CubeFaceHeight 800, the rotation centers -240 and -400
			// sit at minus half a face (480 / 2 = 240, 800 / 2 = 400). Initialize hands the four
			// edge manipulation barriers to the helper, and AdjustOrientation applies the page's
			// starting orientation.
			_cubeHelper.Initialize(Orientation, leftManipulationBarrier, rightManipulationBarrier,
				topManipulationBarrier, bottomManipulationBarrier);
			_cubeHelper.AdjustOrientation(Orientation);

			/////// Hook up stuff from cube helper first
			_cubeHelper.ManipulationStarted += CubeHelperManipulationStarted;
			// ManipulationStarted and Ended come from edge drags, RotationStarted and Ended from
			// animated rotations; both pairs show the two faces involved and hide the 2D URL bar
			// until the movement ends.
			_cubeHelper.ManipulationEnded += CubeHelperManipulationEnded;
			_cubeHelper.ActiveFaceChanged += CubeHelperActiveFaceChanged;
			// FaceAnimationCompleted only forwards the new face to a running tutorial.
			_cubeHelper.FaceAnimationCompleted += CubeHerlperFaceAnimationCompleted;
			// CubeFaceAngleChanged switches a face's opacity at the 89 degree threshold.
			_cubeHelper.CubeFaceAngleChanged += CubeHelperCubeFaceAngleChanged;
			_cubeHelper.RotationStarted += CubeHelperRotationStarted;
			_cubeHelper.RotationEnded += CubeHelperRotationEnded;


			// Register to all interested messages
			SubscribeToMessages();

			// -------- ViewModel --------
			MainPageViewModel viewModel = new MainPageViewModel();
			DataContext = viewModel;
			// Binds the page's SupportedOrientations to the view model's SupportedOrientation, so
			// every assignment to VM.SupportedOrientation in this page (orientation lock,
			// tutorial, SPP) changes which orientations the page accepts.
			SetBinding(SupportedOrientationsProperty, new Binding("SupportedOrientation"));


			Loaded += OnLoaded;

			// Each size change of the tab area is broadcast as TabsAreaSizeChangedMessage with the
			// new width and height.
			tabs.SizeChanged += (sender, args) =>
			{
				Messenger.Default.Send(new TabsAreaSizeChangedMessage(args.NewSize.Width, args.NewSize.Height));
			};

			// Starts in the page's current orientation; PhoneApplicationPageOrientationChanged
			// updates it later.
			_flickDetector = new FlickDetector(Dispatcher);
			_flickDetector.FlickOccured += FlickDetectorOnFlickOccured;
			_flickDetector.Orientation = Orientation;

			// Joystick gestures: a drag turns the cube continuously, a flick jumps a face, a hold
			// enters Edit mode, and a tap returns to Front or ends editing.
			_joystickGestureListener = GestureService.GetGestureListener(Joystick);
			_joystickGestureListener.DragStarted += JoystickGestureListenerOnDragStarted;
			_joystickGestureListener.DragDelta += JoystickGestureListenerOnDragDelta;
			_joystickGestureListener.DragCompleted += JoystickGestureListenerOnDragCompleted;
			_joystickGestureListener.Hold += JoystickGestureListenerOnHold;
			_joystickGestureListener.Tap += JoystickGestureListenerOnTap;
			_joystickGestureListener.Flick += JoystickGestureListenerOnFlick;


			// Pinches are read from joystickEditInstructions, not from the joystick, and rescale
			// the joystick relative to joystickScale.
			_joystickInstructionsGestureListener = GestureService.GetGestureListener(joystickEditInstructions);
			_joystickInstructionsGestureListener.PinchDelta += JoystickInstructionsGestureListenerOnPinchDelta;
			_joystickInstructionsGestureListener.PinchStarted += JoystickInstructionsGestureListenerOnPinchStarted;
			_joystickInstructionsGestureListener.PinchCompleted += JoystickInstructionsGestureListenerOnPinchCompleted;
		}

		/// <summary>
		/// Runs after a face animation completes and only has an effect while a tutorial is
		/// running.
		/// </summary>
		private void CubeHerlperFaceAnimationCompleted(object sender, CubeFaceChangeEventArgs e)
		{
			HandleTutorialCubeFaceChange(e.NewFace);
		}

		private void OnLoaded(object s, RoutedEventArgs e)
		{
			// At load only the front face is opaque; the null second argument leaves every other
			// face at opacity 0.
			SetVisibleFaces(frontSide, null);

			// Ads are created only when FeedbackHelper.IsFeedbackEnabled; SecretUnlockMessage can
			// add or remove them later.
			if (FeedbackHelper.IsFeedbackEnabled)
			{
				InitializeAds();
			}

			SetAppBar();
			// Restores the orientation-lock flag from the stored setting, false when none is
			// stored.
			ViewModels.MainPageViewModel.Instance.IsScreenOrientationLocked = ApplicationSettingHelper.TryGetValueWithDefault("screenOrientationLockSettings", false);


			App.AppDiag += ("-------- MainPage Loaded: " + (DateTime.Now - App.AppStart).TotalMilliseconds.ToString()) + "\n";
			FlurryHelper.AppStartEnd();
		}

		private void SubscribeToMessages()
		{
			// ActivateSPPMessage starts SPP mode, which first turns the cube to Front.
			Messenger.Default.Register<My3DBrowser.Messages.ActivateSPPMessage>(this, message => ActivateSPP());

			Messenger.Default.Register<NavigationRequestedByUserMessage>(this,
																		 message => HandleNavigationRequestedMessage(message));

			Messenger.Default.Register<VideoPlayerStateChangeMessage>(this, message => HandleVideoPlayerStateChanges(message.NewState));
			// JoystickDataChangedMessage reloads joystick visibility, position and scale from the
			// stored settings.
			Messenger.Default.Register<JoystickDataChangedMessage>(this, message => SetJoystickParameters());

			// When mobilizer mode changes we need to refresh the browser
			Messenger.Default.Register<MobilizerModeChangedMessage>(this, message =>
																		  {
																			  // The refresh goes through RefreshRequestedMessage
																			  // so it takes the same rotate-to-Front-then-refresh
																			  // path registered next.
																			  Messenger.Default.Send(new RefreshRequestedMessage());
																		  });

			// The refresh runs only in the RotateByFace completion callback, after the cube has
			// settled on Front.
			Messenger.Default.Register<RefreshRequestedMessage>(this, message => _cubeHelper.RotateByFace(CubeFace.Front, true, 0, () =>
				{
					BrowserController.Default.Refresh();
				}));


			// Tab actions mark the page as used, which lets the back-key handler act instead of
			// passing the key on.
			Messenger.Default.Register<TabActionTakenMessage>(this, message => { _actionTaken = true; });

			Messenger.Default.Register<LoadingAnimationEnabledChangedMessage>(this,
				message => {
					_isLoadingAnimationTurnedOffGlobaly = !message.IsEnabled;
				});

			Messenger.Default.Register<FlickDetectionEnabledMessage>(this,
				message => {
					_isFlickDetectionEnabled = message.IsEnabled;
				});

			Messenger.Default.Register<PageLoadCompletedMessage>(this,
				message => {
					Hide2DUrlBar();

					loadingRectangle.Visibility = Visibility.Collapsed;
					SetAppBar();

					// Unless the user interrupted the load animation, a cube still tilted on Front
					// or Top (ActiveFaceAngle not 0) is turned back to Front at angle 0.
					if (_isLoadingAnimationCancelled == false)
					{
						if (_cubeHelper.ActiveFace == CubeFace.Front ||
							_cubeHelper.ActiveFace == CubeFace.Top)
						{
							if (_cubeHelper.ActiveFaceAngle != 0)
							{
								_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
							}
						}
					}
				});

			Messenger.Default.Register<PageLoadStartingMessage>(this,
				message => {
					// Loads are ignored on the Left face. With the 3D animation off only the 2D
					// URL bar appears, and only on Front; otherwise the 3D address bar state, the
					// loading rectangle and a cleared cancel flag are set. AnimateToLoadingState
					// then makes its own checks.
					if (_cubeHelper.ActiveFace == CubeFace.Left)
					{
						return;
					}

					if (_isLoadingAnimationTurnedOffGlobaly)
					{
						if (_cubeHelper.ActiveFace == CubeFace.Front)
						{
							Show2DUrlBar();
						}
					}
					else
					{
						VisualStateManager.GoToState(this, AddressBarStateVSG_Active3D.Name, true);
						_isLoadingAnimationCancelled = false;
						loadingRectangle.Visibility = Visibility.Visible;
					}
					AnimateToLoadingState();

				});

			// Cancelled and stopped loads clear the same UI as a completed one but leave the cube
			// where it is.
			Messenger.Default.Register<PageLoadCancelledMessage>(this,
				message => {
					Hide2DUrlBar();
					loadingRectangle.Visibility = Visibility.Collapsed;
					SetAppBar();
				});

			Messenger.Default.Register<PageLoadStoppedMessage>(this,
				message => {
					Hide2DUrlBar();
					loadingRectangle.Visibility = Visibility.Collapsed;
					SetAppBar();
				});

			Messenger.Default.Register<TutorialStartMessage>
				(this, message => HandleTutorialStart(message.TutorialToStart, message.IsMandatory));

			Messenger.Default.Register<ScreenOrientationLockMessage>(this, message =>
			{
				// Turning the lock on keeps a lock already in place and otherwise narrows to the
				// current orientation family, so a page in landscape gets Landscape; turning it
				// off always reopens both.
				if (VM != null)
				{
					if (message.IsOn)
					{
						if (VM.SupportedOrientation == SupportedPageOrientation.PortraitOrLandscape)
						{
							if (OrientationLib.GetIsInPortraitMode(Orientation))
							{
								VM.SupportedOrientation = SupportedPageOrientation.Portrait;
							}
							else
							{
								VM.SupportedOrientation = SupportedPageOrientation.Landscape;
							}
						}

					}
					else
					{
						VM.SupportedOrientation = SupportedPageOrientation.PortraitOrLandscape;
					}
				}
			});

			Messenger.Default.Register<LastPageWasEmptyMessage>(this, message =>
			{
				// An empty last page makes the back key pass through until a new action, and asks
				// SetAppBar to open the app bar once.
				_actionTaken = false;
				_initialAppbarIsOpen = true;
			});
			Messenger.Default.Register<AppBarStateChangeMessage>(this, message =>
			{
				// The app bar state changes the ad's bottom margin, so the ad is repositioned
				// before the bar itself is refreshed.
				RepositionAds();
				SetAppBar();
			});

			Messenger.Default.Register<SecretUnlockMessage>(this, message =>
			{
				// The unlock state is stored under applicationAdsUnlockedSettings; true removes
				// the ad control, false creates one, and InitializeAds does nothing if a control
				// already exists.
				if (message.State)
				{
					ApplicationSettingHelper.AddOrUpdateValue("applicationAdsUnlockedSettings", true);
					HideAds();
				}
				else
				{
					ApplicationSettingHelper.AddOrUpdateValue("applicationAdsUnlockedSettings", false);
					InitializeAds();
				}
			});

			Messenger.Default.Register<CubeRotationMessage>(this, message =>
			{
				// Front is reached directly; any other target is reached directly only from Front.
				// Otherwise the cube first returns to Front and the callback turns on to the
				// target, e.g. Left active with Top requested runs Left, Front, Top.
				switch (message.RotateTo)
				{
					case CubeFace.Front:
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
						break;
					case CubeFace.Top:
						if (_cubeHelper.ActiveFace == CubeFace.Front)
						{
							_cubeHelper.RotateByFace(CubeFace.Top, true, 0);
						}
						else
						{
							_cubeHelper.RotateByFace(CubeFace.Front, true, 0, () => _cubeHelper.RotateByFace(CubeFace.Top, true, 0));
						}
						break;
					case CubeFace.Left:
						if (_cubeHelper.ActiveFace == CubeFace.Front)
						{
							_cubeHelper.RotateByFace(CubeFace.Left, true, 0);
						}
						else
						{
							_cubeHelper.RotateByFace(CubeFace.Front, true, 0, () => _cubeHelper.RotateByFace(CubeFace.Left, true, 0));
						}
						break;
					case CubeFace.Right:
						if (_cubeHelper.ActiveFace == CubeFace.Front)
						{
							_cubeHelper.RotateByFace(CubeFace.Right, true, 0);
						}
						else
						{
							_cubeHelper.RotateByFace(CubeFace.Front, true, 0, () => _cubeHelper.RotateByFace(CubeFace.Right, true, 0));
						}
						break;
					case CubeFace.Bottom:
						if (_cubeHelper.ActiveFace == CubeFace.Front)
						{
							_cubeHelper.RotateByFace(CubeFace.Bottom, true, 0);
						}
						else
						{
							_cubeHelper.RotateByFace(CubeFace.Front, true, 0, () => _cubeHelper.RotateByFace(CubeFace.Bottom, true, 0));
						}
						break;
					default:
						break;

				}
			});

			Messenger.Default.Register<CubeActiveFaceChangedMessage>(this, message =>
			{
				// Also receives the message this page sends in CubeHelperActiveFaceChanged;
				// _cubeActiveFace is updated only here, and SetAppBar reads it.
				_cubeActiveFace = message.NewFace;

				SetAppBar();
			});

			Messenger.Default.Register<EdgeGrabEnabledMessage>(this, message =>
			{
				// One flag shows or collapses all four edge barriers, which carry the edge-drag
				// rotations.
				Visibility v = message.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
				leftManipulationBarrier.Visibility = v;
				topManipulationBarrier.Visibility = v;
				rightManipulationBarrier.Visibility = v;
				bottomManipulationBarrier.Visibility = v;
			});
		}

		private void CubeHelperCubeFaceAngleChanged(object sender, CubeFaceAngleChangeEventArgs e)
		{
			// A face at 89 degrees or more either way is seen edge-on and goes to opacity 0; e.g.
			// -90 hides it, 45 shows it.
			if (Math.Abs(e.NewAngle) >= 89)
			{
				HideCubeFace(e.Face);
			}
			else
			{
				ShowCubeFace(e.Face);
			}
		}

		private void HideCubeFace(CubeFace cubeFace)
		{
			// CubeFace.None and unlisted values change nothing; ShowCubeFace below follows the
			// same mapping.
			switch (cubeFace)
			{
				case CubeFace.Front:
					frontSide.Opacity = 0;
					break;
				case CubeFace.Bottom:
					bottomSide.Opacity = 0;
					break;
				case CubeFace.Top:
					topSide.Opacity = 0;
					break;
				case CubeFace.Left:
					leftSide.Opacity = 0;
					break;
				case CubeFace.Right:
					rightSide.Opacity = 0;
					break;
				default:
					break;
			}
		}

		private void ShowCubeFace(CubeFace cubeFace)
		{
			switch (cubeFace)
			{
				case CubeFace.Front:
					frontSide.Opacity = 1;
					break;
				case CubeFace.Bottom:
					bottomSide.Opacity = 1;
					break;
				case CubeFace.Top:
					topSide.Opacity = 1;
					break;
				case CubeFace.Left:
					leftSide.Opacity = 1;
					break;
				case CubeFace.Right:
					rightSide.Opacity = 1;
					break;
				default:
					break;
			}
		}

		private void ShowCubeFaces(CubeFace cubeFace1, CubeFace cubeFace2)
		{
			// Maps both faces to their panels for SetVisibleFaces, so every face other than these
			// two is hidden; None maps to null and shows nothing in that slot.
			var visibleSide1 = GetCubeFaceElement(cubeFace1);
			var visibleSide2 = GetCubeFaceElement(cubeFace2);

			SetVisibleFaces(visibleSide1, visibleSide2);
		}

		private void SetVisibleFaces(FrameworkElement visibleSide1, FrameworkElement visibleSide2)
		{
			// Compares by reference, so only the five face panels count; with one null argument
			// just one face stays opaque.
			leftSide.Opacity = ReferenceEquals(visibleSide1, leftSide) || ReferenceEquals(visibleSide2, leftSide) ? 1 : 0;
			rightSide.Opacity = ReferenceEquals(visibleSide1, rightSide) || ReferenceEquals(visibleSide2, rightSide) ? 1 : 0;
			topSide.Opacity = ReferenceEquals(visibleSide1, topSide) || ReferenceEquals(visibleSide2, topSide) ? 1 : 0;
			bottomSide.Opacity = ReferenceEquals(visibleSide1, bottomSide) || ReferenceEquals(visibleSide2, bottomSide) ? 1 : 0;
			frontSide.Opacity = ReferenceEquals(visibleSide1, frontSide) || ReferenceEquals(visibleSide2, frontSide) ? 1 : 0;

		}

		private FrameworkElement GetCubeFaceElement(CubeFace cubeFace)
		{
			FrameworkElement cubeFaceElement = null;

			// None and unlisted values give null.
			switch (cubeFace)
			{
				case CubeFace.Front:
					cubeFaceElement = frontSide;
					break;
				case CubeFace.Bottom:
					cubeFaceElement = bottomSide;
					break;
				case CubeFace.Top:
					cubeFaceElement = topSide;
					break;
				case CubeFace.Left:
					cubeFaceElement = leftSide;
					break;
				case CubeFace.Right:
					cubeFaceElement = rightSide;
					break;
				case CubeFace.None:
					cubeFaceElement = null;
					break;
			}

			return cubeFaceElement;
		}

		private void CubeHelperActiveFaceChanged(object sender, CubeFaceChangeEventArgs e)
		{
			// Moving to a different face counts as a user action for the back-key handler.
			if (e.NewFace != e.OldFace)
			{
				_actionTaken = true;
			}

			// On the Left face the tab area stops taking input and cube manipulation is off;
			// tabRectangle covers it instead, and touching it returns to Front through
			// TabRectangleManipulationStarted.
			tabs.IsHitTestVisible = e.NewFace != CubeFace.Left;
			_cubeHelper.IsManipulationAllowed = e.NewFace != CubeFace.Left;
			tabRectangle.Visibility = e.NewFace == CubeFace.Left ? Visibility.Visible : Visibility.Collapsed;

			// This page's own registration also picks up the message to update _cubeActiveFace and
			// the app bar.
			Messenger.Default.Send(new My3DBrowser.Messages.CubeActiveFaceChangedMessage() { NewFace = e.NewFace });

			// The system tray shows only on the Top face: leaving Top hides it, and entering Top
			// shows it once RootVisual exists.
			if (e.OldFace == CubeFace.Top)
			{
				Microsoft.Phone.Shell.SystemTray.IsVisible = false;
			}

			switch (e.NewFace)
			{
				case CubeFace.Front:
					break;

				case CubeFace.Top:
					if (Application.Current.RootVisual != null)
					{
						Microsoft.Phone.Shell.SystemTray.IsVisible = true;
					}

					break;
				case CubeFace.Left:
				case CubeFace.Right:
				
				case CubeFace.Bottom:
				
					break;
			}
		}

		private void EnsureFaceLoaded(CubeFace cubeFace)
		{
			// The Bottom face gets its TipsPageControl on first arrival: while the panel holds one
			// child the control is added, raising the count to 2 so later rotations skip it.
			switch(cubeFace)
			{
				case CubeFace.Bottom:
					if (bottomSide.Children.Count == 1)
					{
						bottomSide.Children.Add(new TipsPageControl() );
					}
					break;
			}
		}

		private void CubeHelperManipulationStarted(object sender, CubeFaceChangeEventArgs e)
		{
			// Any edge drag closes the context menu and calls the view model's abort handler
			// before showing the two faces involved.
			Messenger.Default.Send(new ForceHideContextMenuMessage());
			VM.HandleTwitterAbortMessage();

			ShowCubeFaces(e.OldFace, e.NewFace);
			Disable2DUrlBar();
		}

		private void CubeHelperManipulationEnded(object sender, CubeFaceChangeEventArgs e)
		{
			// Logs the edge rotation; Enable2DUrlBar shows the 2D bar again only if its conditions
			// hold.
			FlurryHelper.InteractionEvent(InteractionEventTypes.EdgeRotation);
			Enable2DUrlBar();
		}

		private void CubeHelperRotationStarted(object sender, CubeFaceChangeEventArgs e)
		{
			ShowCubeFaces(e.OldFace, e.NewFace);
			Disable2DUrlBar();
		}

		private void CubeHelperRotationEnded(object sender, CubeFaceChangeEventArgs e)
		{
			// After an animated rotation the 2D bar may come back, and the new face's content is
			// created if it is still missing.
			Enable2DUrlBar();
			EnsureFaceLoaded(e.NewFace);
		}

		private void AnimateToLoadingState()
		{
			// Only loads seen on Front change the cube; other faces return early.
			if (_cubeHelper.ActiveFace != CubeFace.Front)
			{
				return;
			}

			// With the animation off the cube is only straightened on Front.
			if (_isLoadingAnimationTurnedOffGlobaly)
			{
				_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
			}
			else
			{
				loadingRectangle.Visibility = Visibility.Visible;

				if (_cubeHelper.ActiveFace == CubeFace.Front)
				{
					// The third argument 0.333 differs from the 0 used for plain face changes;
					// later code treats ActiveFaceAngle not 0 as the loading pose and turns back
					// to Front.
					_cubeHelper.RotateByFace(CubeFace.Top, true, 0.333);
				}
				else if (_cubeHelper.ActiveFace == CubeFace.Top)
				{
					_cubeHelper.RotateByFace(CubeFace.Front, true, 0.666);
				}
				else
				{
					_cubeHelper.RotateByFace(CubeFace.Front, true, 1, () => _cubeHelper.RotateByFace(CubeFace.Top, true, 0.333));
				}
			}
			SetAppBar();

			
		}

		private void Show2DUrlBar()
		{
			// The three URL bar modes are VisualStateManager states named after their state
			// elements: Active2D, Active3D and Inactive.
			VisualStateManager.GoToState(this, AddressBarStateVSG_Active2D.Name, true);
		}

		private void Hide2DUrlBar()
		{
			VisualStateManager.GoToState(this, AddressBarStateVSG_Inactive.Name, true);
		}

		/// <summary>
		/// Disable and Enable pair with the start and end of edge drags and animated rotations.
		/// </summary>
		private void Disable2DUrlBar()
		{
			Hide2DUrlBar();
		}

		private void Enable2DUrlBar()
		{
			// The 2D bar comes back only if the active tab is still loading, the cube is on Front
			// and the 3D loading animation is off; e.g. a finished load leaves it hidden.
			if (BrowserController.Default.ActiveTab.IsPageLoading && _cubeHelper.ActiveFace == CubeFace.Front && _isLoadingAnimationTurnedOffGlobaly)
			{
				Show2DUrlBar();
			}
		}

		private void PhoneApplicationPageOrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			// The cube helper takes the page's Orientation and the flick detector the event's
			// orientation; the ad's lift during video also depends on orientation.
			_cubeHelper.AdjustOrientation(Orientation);
			_flickDetector.Orientation = e.Orientation;
			RepositionAds();


			//Control stuff
			VM.QuickTabBar_OrientationChanged();
		}

		private void PhoneApplicationPageBackKeyPress(object sender, CancelEventArgs e)
		{
			// Until the user acts after an empty page, the key is left uncancelled, so the
			// platform's default back handling runs.
			if (_actionTaken == false)
			{
				return;
			}

			// From here the key is consumed. The checks run in priority order (slide-out panel,
			// tilt surprise, context menu, ad, video, joystick edit, tutorial, then the cube face)
			// and the first match wins.
			e.Cancel = true;

			// A true result from SendBackButton means the slide-out panel used the key.
			if (SlideoutPanel.SendBackButton())
			{
				
				return;
			}


			if (IsSPPActive)
			{
				DeactivateSPP();
				return;
			}

			if (BrowserController.Default.ActiveTab.IsContextMenuOpen)
			{
				Messenger.Default.Send(new ForceHideContextMenuMessage());
				e.Cancel = true;
				return;
			}

			// While an ad is being viewed the key is only swallowed.
			if (_isViewingAd)
			{
				e.Cancel = true;
				return;
			}

			// An open video player is closed by a VideoPlayerHideMessage with a null payload, and
			// the abort is logged with the back button as reason.
			if (VM.VideoPlayerVSG != VideoPlayerState.Hidden)
			{
				FlurryHelper.VideoEvent(VideoEventTypes.VideoAborted, "Reason", "BackButton");
				Messenger.Default.Send<VideoPlayerHideMessage>(null);
				e.Cancel = true;
				return;
			}

			// The back key leaves Edit mode without saving; EndJoyEditing(false) reloads the
			// stored joystick placement.
			if (_joystickMode == JoystickModes.Edit)
			{
				EndJoyEditing(false);
				return;
			}


			bool handledByTutorial = HandleBackKeyForTutorial();
			if (handledByTutorial)
			{
				e.Cancel = true;
				return;
			}


			switch (_cubeHelper.ActiveFace)
			{
				case CubeFace.Top:
					// On Top an open add-favourites panel is closed first; the next press returns
					// to Front.
					if (favouritesPage.IsAddFavouritesPanelVisible)
					{
						favouritesPage.IsAddFavouritesPanelVisible = false;
					}
					else
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
					}
					break;

				case CubeFace.Left:
				case CubeFace.Bottom:
				case CubeFace.Right:
					_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
					break;
				case CubeFace.Front:
					// A tilted Front, for example from the loading pose, is straightened first,
					// and history is not touched on that press.
					if (_cubeHelper.ActiveFaceAngle != 0)
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
						return;
					}

					//Going back in history
					ViewModels.MainPageViewModel.Instance.ActiveTab.Control.IsNavigationInitiatedByTheUser = true;
					// HistoryBack gives the URI to go back to, or null when the tab has no history
					// left.
					Uri backUri = BrowserController.Default.ActiveTab.HistoryBack();


					// No history left, apply default behavior
					if (backUri == null)
					{
						// With more than one tab the active tab is closed; with a single tab
						// e.Cancel is reset, so the platform's default back action goes ahead.
						if (BrowserController.Default.Tabs.Count > 1)
						{
							BrowserController.Default.RemoveTab(BrowserController.Default.ActiveTab, true);
						}
						else
						{
							e.Cancel = false;
						}
					}
					break;
			}
		}

		private void LoadingRectangleManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			Cancel3DPageLoad(e.ManipulationOrigin);
			
		}

		private void Cancel3DPageLoad(Point manipulationOrigin)
		{
			// The load animation counts as cancelled, so PageLoadCompletedMessage will not rotate
			// afterwards.
			_isLoadingAnimationCancelled = true;

			// Touches in the top third go to Top, others stay on Front; e.g. with ActualHeight
			// 800, Y 200 is below 266.7 and opens Top, while Y 500 stays on Front and shows the 2D
			// bar if the page is still loading.
			if (LayoutRoot.ActualHeight / 3 > manipulationOrigin.Y)
			{
				_cubeHelper.RotateByFace(CubeFace.Top, true, 0);
			}
			else
			{
				// stay on front side
				_cubeHelper.RotateByFace(CubeFace.Front, true, 0);

				if (BrowserController.Default.ActiveTab.IsPageLoading)
				{
					Show2DUrlBar();
				}
			}
			loadingRectangle.Visibility = Visibility.Collapsed;
			SetAppBar();
		}

		private void AbortButtonManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			// Sends AbortRequestedMessage as soon as a touch starts, not on release; the abort bar
			// below does the same.
			Messenger.Default.Send(new AbortRequestedMessage());
		}

		private void AbortBarManipulatorManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			Messenger.Default.Send(new AbortRequestedMessage());
		}
		private void URLBarManipulatorManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			// Touching the 2D URL bar hides it and turns the cube to Top.
			Hide2DUrlBar();
			_cubeHelper.RotateByFace(CubeFace.Top, true, 0);
		}

		#region Overridden members
		protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
		{
			// Logs a video suspension each time the page is left, whatever the destination.
			FlurryHelper.VideoEvent(VideoEventTypes.VideoSuspended, "Reason", "WinButton");

			base.OnNavigatingFrom(e);
		}

		// Executes when the user navigates to this page.
		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			// NavigateTo
			string navigationUri;
			NavigationContext.QueryString.TryGetValue("NavigateTo", out navigationUri);

			// GroupID
			string groupID;
			NavigationContext.QueryString.TryGetValue("GroupID", out groupID);

			// A tile opens its pages once, on its Launch; an activation brings back the tabs saved.
			bool isLaunch = PhoneApplicationService.Current.StartupMode == StartupMode.Launch;

			if (groupID != null && isLaunch)
			{
				MainPageViewModel.Instance.SecondaryTileNavigationGroupID = groupID;
			}

			if (!(Application.Current as App).IsApplicationInstancePreserved)
			{
				// Initialize runs only when the app instance was not preserved; a preserved
				// instance keeps its view model state.
				MainPageViewModel.Instance.Initialize();
			}

			// The page opens in the tab the restored ones leave active, once its browser is loaded.
			if (navigationUri != null && isLaunch)
			{
				BrowserController.Default.ActiveTab.NavigateOnceLoaded(navigationUri, true);
			}
		}

		#endregion

		private void FlickDetectorOnFlickOccured(object sender, FlickOccuredEventArgs e)
		{
			// Flicks are dropped while flick detection is off (setting, tutorial step or SPP);
			// undefined flicks are dropped before anything is dispatched.
			if (_isFlickDetectionEnabled == false)
				return;

			// Happens if flick is 'too slow or too small'
			if (e.FlickType == FlickType.Undefined)
			{
				return;
			}

			// The rest runs on the UI thread through Dispatcher.BeginInvoke.
			Dispatcher.BeginInvoke(() =>
			{
				
				FlickDirection fd;
				bool isValid = true;
				
				// Maps FlickType to FlickDirection for the tutorial; an unlisted type is marked
				// invalid and never offered to it.
				switch(e.FlickType)
				{
					case (FlickType.Down): fd = FlickDirection.Down; break;
					case (FlickType.Left): fd = FlickDirection.Left; break; 
					case (FlickType.Up): fd = FlickDirection.Up; break;
					case (FlickType.Right): fd = FlickDirection.Right; break;
					default: fd = FlickDirection.Up; isValid = false; break;
				}
				// A flick the tutorial takes does nothing else.
				if (isValid && HandleDeviceFlickForTutorial(fd)) return;

				Messenger.Default.Send(new ForceHideContextMenuMessage());
				VM.HandleTwitterAbortMessage();
				// Off Front, every direction returns to Front. On Front the flick direction names
				// the target (Up opens Top, Left opens Left), unlike the joystick, which maps Left
				// to the Right face.
				switch (_cubeHelper.ActiveFace)
				{
					case CubeFace.Left:
					case CubeFace.Top:
					case CubeFace.Right:
					case CubeFace.Bottom:
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
						break;
					case CubeFace.Front:
						RotationFinishedCallbackDelegate callback = null;
						switch (e.FlickType)
						{
							case FlickType.Up:
								callback = () => _cubeHelper.RotateByFace(CubeFace.Top, true, 0);
								break;
							case FlickType.Down:
								callback = () => _cubeHelper.RotateByFace(CubeFace.Bottom, true, 0);
								break;
							case FlickType.Left:
								callback = () => _cubeHelper.RotateByFace(CubeFace.Left, true, 0);
								break;
							case FlickType.Right:
								callback = () => _cubeHelper.RotateByFace(CubeFace.Right, true, 0);
								break;
						}
						// A tilted Front is first straightened and the target rotation runs as its
						// callback; in both branches the load animation counts as cancelled.
						if (_cubeHelper.ActiveFaceAngle != 0)
						{
							_isLoadingAnimationCancelled = true;
							_cubeHelper.RotateByFace(CubeFace.Front, true, 0, callback);
						}
						else
						{
							_isLoadingAnimationCancelled = true;
							if (callback != null)
							{
								callback();
							}
						}
						break;
				}
				FlurryHelper.InteractionEvent(InteractionEventTypes.DeviceFlick);
			});
		}




		
		private void TabsPanelManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
		}

		private void TabRectangleManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			// Touching tabRectangle on the Left face returns to Front and collapses the rectangle
			// at once rather than after the face change.
			if (_cubeHelper.ActiveFace == CubeFace.Left)
			{
				_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
				tabRectangle.Visibility = Visibility.Collapsed;
			}
		}

		

		void SetJoystickParameters()
		{
			// Reads the stored JoystickSettings and the joystickAllowedSettings flag, which
			// defaults to true.
			JoystickSettings settings = ApplicationSettingHelper.TryGetValueWithDefault("joystickSettings", new JoystickSettings());
			bool isAllowed = ApplicationSettingHelper.TryGetValueWithDefault("joystickAllowedSettings", true);


			Joystick.Visibility = isAllowed ? Visibility.Visible : Visibility.Collapsed;
			JoystickTransform.TranslateX = settings.JoystickPositionX;
			JoystickTransform.TranslateY = settings.JoystickPositionY;
			// A stored scale of 0 or less is not applied, so the current scale stays.
			if (settings.JoystickScale > 0)
			{
				JoystickTransform.ScaleX = settings.JoystickScale;
				JoystickTransform.ScaleY = settings.JoystickScale;
			}
		}

		void JoystickGestureListenerOnDragStarted(object sender, DragStartedGestureEventArgs dragStartedGestureEventArgs)
		{
			// In Edit mode drags move the joystick, so no timer is started.
			if (_joystickMode == JoystickModes.Normal)
			{
				_joyRotationAxis = CubeAxes.Z;
				_joyRotationSpeed = 0;
				_totalHChange = 0;
				_totalVChange = 0;


				// Each drag starts with axis Z, zero speed and zero totals, then ticks every 100
				// ms.
				_joyTimer.Duration = new Duration(TimeSpan.FromMilliseconds(100));
				_joyTimer.Completed += JoyTimerCompleted;
				_joyTimer.Begin();
			}
		}

		void JoyTimerCompleted(object sender, EventArgs e)
		{
			// A tick rotates only once an axis is chosen and the tutorial allows it; each step is
			// animated over 200 ms, twice the tick length. Restarting the storyboard keeps the
			// ticks coming until StopJoystickRotation stops it.
			if (_joyRotationAxis != CubeAxes.Z && IsJoyRotationAllowedForTutorial(_joyRotationAxis, _joyRotationSpeed))
			{
				_cubeHelper.RotateByAngle(_joyRotationAxis, _joyRotationSpeed, TimeSpan.FromMilliseconds(200), true, true);
				_joyDragActive = true;
			}
			_joyTimer.Begin();
		}

		void JoystickGestureListenerOnDragCompleted(object sender, DragCompletedGestureEventArgs dragCompletedGestureEventArgs)
		{
			StopJoystickRotation();
		}

		void StopJoystickRotation()
		{
			// Only Normal mode runs the timer, so editing is unaffected.
			if (_joystickMode == JoystickModes.Normal)
			{
				FlurryHelper.InteractionEvent(InteractionEventTypes.JoystickRotation);
				_joyTimer.Completed -= JoyTimerCompleted;
				_joyTimer.Stop();

				// Without a flick the cube snaps to the active face at angle 0, undoing any part
				// rotation left by the drag.
				if (_flickDetected == false)
				{
					_cubeHelper.RotateByFace(_cubeHelper.ActiveFace, true, 0);
				}
				_flickDetected = false;
				_joyDragActive = false;
			}
		}

		void JoystickGestureListenerOnDragDelta(object sender, DragDeltaGestureEventArgs e)
		{
			if (_joystickMode == JoystickModes.Normal)
			{
				_totalHChange += e.HorizontalChange;
				_totalVChange += e.VerticalChange;

				// Horizontal wins only if larger than vertical and past the 5 px dead zone, else
				// vertical if past it; e.g. H 4, V 3 keeps Z, while H 12, V 8 picks Y. Once
				// chosen, the axis holds for the rest of the drag.
				if (_joyRotationAxis == CubeAxes.Z)
				{
					if (Math.Abs(_totalHChange) > Math.Abs(_totalVChange) && Math.Abs(_totalHChange) > _JOYDEADZONE)
					{
						_joyRotationAxis = CubeAxes.Y;
					}
					else if (Math.Abs(_totalVChange) > _JOYDEADZONE)
					{
						_joyRotationAxis = CubeAxes.X;
					}
				}

				// Speed is the total minus the dead zone, divided by 3: V 35 gives (35 - 5) / 3 =
				// 10 about X, and H 35 gives -10 about Y because the horizontal sign is flipped.
				if (_joyRotationAxis == CubeAxes.X)
				{
					_joyRotationSpeed = (_totalVChange - _JOYDEADZONE) / 3;
				}
				else if (_joyRotationAxis == CubeAxes.Y)
				{
					_joyRotationSpeed = -1 * (_totalHChange - _JOYDEADZONE) / 3;
					// During a tutorial positive Y speeds are zeroed; e.g. H -25 gives -(-25 - 5)
					// / 3 = 10, which becomes 0.
					if (_joyRotationSpeed > 0 && _isTutorialRunning)
					{
						_joyRotationSpeed = 0;
					}
				}
			}
			else
			{
				// In Edit mode each delta moves the joystick by the same amount.
				double newTransX = JoystickTransform.TranslateX + e.HorizontalChange;
				double newTransY = JoystickTransform.TranslateY + e.VerticalChange;
				JoystickTransform.TranslateX = newTransX;
				JoystickTransform.TranslateY = newTransY;
			}
		}
		void JoystickGestureListenerOnFlick(object sender, FlickGestureEventArgs flickGestureEventArgs)
		{
			
			RotateDirection flickDirection;
			FlickDirection fd;

			// Vertical flicks use the sign of VerticalVelocity (positive is down), horizontal ones
			// the sign of HorizontalVelocity; both the rotate direction and the tutorial's
			// FlickDirection come from it.
			if (flickGestureEventArgs.Direction == System.Windows.Controls.Orientation.Vertical)
			{
				flickDirection = flickGestureEventArgs.VerticalVelocity > 0 ? RotateDirection.Down : RotateDirection.Up;
				fd = flickGestureEventArgs.VerticalVelocity > 0 ? FlickDirection.Down : FlickDirection.Up;
			}
			else
			{
				flickDirection = flickGestureEventArgs.HorizontalVelocity > 0 ? RotateDirection.Right : RotateDirection.Left;
				fd = flickGestureEventArgs.HorizontalVelocity > 0 ? FlickDirection.Right : FlickDirection.Left;
			}
			if (HandleJoystickFlickForTutorial(fd)) return;

			// Outside Normal mode, or after a drag that already rotated the cube, the flick is
			// dropped.
			if (_joystickMode != JoystickModes.Normal || _joyDragActive)
			{
				return;
			}

			_isLoadingAnimationCancelled = true;
			// Joystick flicks push the cube: on Front, Left opens Right, Right opens Left, Up
			// opens Bottom, Down opens Top. On a side face the flick that would open it from Front
			// does nothing and the opposite one returns to Front; from a perpendicular face the
			// cube passes through Front first.
			switch (flickDirection)
			{
				case RotateDirection.Left:
					if (_cubeHelper.ActiveFace == CubeFace.Front)
					{
						_cubeHelper.RotateByFace(CubeFace.Right, true, 0);
					}
					else if (_cubeHelper.ActiveFace == CubeFace.Left)
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
					}
					else if (_cubeHelper.ActiveFace == CubeFace.Right)
					{

					}
					else
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0,
												 () => _cubeHelper.RotateByFace(CubeFace.Right, true, 0));
					}
					break;
				case RotateDirection.Right:
					if (_cubeHelper.ActiveFace == CubeFace.Front)
					{
						_cubeHelper.RotateByFace(CubeFace.Left, true, 0);
					}
					else if (_cubeHelper.ActiveFace == CubeFace.Right)
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
					}
					else if (_cubeHelper.ActiveFace == CubeFace.Left)
					{

					}
					else
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0,
												 () => _cubeHelper.RotateByFace(CubeFace.Left, true, 0));
					}

					break;
				case RotateDirection.Up:
					if (_cubeHelper.ActiveFace == CubeFace.Front)
					{
						_cubeHelper.RotateByFace(CubeFace.Bottom, true, 0);
					}
					else if (_cubeHelper.ActiveFace == CubeFace.Top)
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0);
					}
					else if (_cubeHelper.ActiveFace == CubeFace.Bottom)
					{

					}
					else
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0,
												 () => _cubeHelper.RotateByFace(CubeFace.Bottom, true, 0));
					}
					break;
				case RotateDirection.Down:
					if (_cubeHelper.ActiveFace == CubeFace.Front)
					{
						_cubeHelper.RotateByFace(CubeFace.Top, true, 0);
					}
					else if (_cubeHelper.ActiveFace == CubeFace.Bottom)
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0);

					}
					else if (_cubeHelper.ActiveFace == CubeFace.Top)
					{

					}
					else
					{
						_cubeHelper.RotateByFace(CubeFace.Front, true, 0,
												 () => _cubeHelper.RotateByFace(CubeFace.Top, true, 0));
					}
					break;
				case RotateDirection.None:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			FlurryHelper.InteractionEvent(InteractionEventTypes.JoystickFlick);
			// Set even for direction None; StopJoystickRotation reads it at the end of the drag.
			_flickDetected = true;
		}
		void JoystickGestureListenerOnHold(object sender, Microsoft.Phone.Controls.GestureEventArgs gestureEventArgs)
		{
			// Holds are ignored during a tutorial.
			if (_isTutorialRunning)
			{
				return;
			}
			// Rotation is stopped while still in Normal mode, which unhooks the timer before the
			// mode switch.
			StopJoystickRotation();
			_joystickMode = JoystickModes.Edit;

			// The current scale becomes the pinch baseline, and CaptureMouse keeps mouse input
			// going to the joystick while it is dragged in edit.
			joystickScale = JoystickTransform.ScaleX;
			VisualStateManager.GoToState(this, JoystickMode_Edit.Name, true);
			Joystick.CaptureMouse();

		}

		void JoystickGestureListenerOnTap(object sender, Microsoft.Phone.Controls.GestureEventArgs gestureEventArgs)
		{
			// The tutorial gets the tap first; in Edit mode a tap saves and leaves editing, in
			// Normal mode it returns to Front at angle 0.
			if (HandleJoystickTapForTutorial()) return;
			if (_joystickMode == JoystickModes.Edit)
			{
				EndJoyEditing(true);
			}
			else
			{
				FlurryHelper.InteractionEvent(InteractionEventTypes.JoystickTap);
				_cubeHelper.RotateByFace(CubeFace.Front, true, 0);

			}
		}
		void EndJoyEditing(bool isTapFinished)
		{
			// Called outside Edit mode it does nothing.
			if (_joystickMode == JoystickModes.Edit)
			{
				_joystickMode = JoystickModes.Normal;
				VisualStateManager.GoToState(this, JoystickMode_Normal.Name, true);


				// Ending by tap stores the position and joystickScale under joystickSettings; any
				// other ending discards the edits by reloading the stored settings.
				if (isTapFinished)
				{
					JoystickSettings settings = new JoystickSettings
					{
						JoystickScale = joystickScale,
						JoystickPositionX = JoystickTransform.TranslateX,
						JoystickPositionY = JoystickTransform.TranslateY
					};
					ApplicationSettingHelper.AddOrUpdateValue("joystickSettings", settings);
				}
				else
				{
					SetJoystickParameters();
				}
			}
		}

		private void JoystickInstructionsGestureListenerOnPinchDelta(object sender, PinchGestureEventArgs pinchGestureEventArgs)
		{
			// Scale is relative to the pinch-start baseline: baseline 0.5 with ratio 1.2 gives 0.6
			// and is applied, while ratio 0.7 gives 0.35, below 0.4, and is ignored, leaving the
			// last accepted scale.
			double newScale = pinchGestureEventArgs.DistanceRatio * joystickScale;
			if (newScale >= MINJOYSCALE)
			{
				JoystickTransform.ScaleX = joystickScale * pinchGestureEventArgs.DistanceRatio;
				JoystickTransform.ScaleY = joystickScale * pinchGestureEventArgs.DistanceRatio;
			}
		}

		private void JoystickInstructionsGestureListenerOnPinchCompleted(object sender, PinchGestureEventArgs pinchGestureEventArgs)
		{
			joystickScale = JoystickTransform.ScaleX;
		}

		private void JoystickInstructionsGestureListenerOnPinchStarted(object sender, PinchStartedGestureEventArgs pinchStartedGestureEventArgs)
		{
			joystickScale = JoystickTransform.ScaleX;
		}

		private void JoystickManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			Messenger.Default.Send(new ForceHideContextMenuMessage());
			VM.HandleTwitterAbortMessage();
		}
		#region JoystickTutorialCode
		private void HandleTutorialStart(TutorialType type, bool isMandatory)
		{
			// An already running tutorial is ended first so its end handler restores UI before the
			// new tutorial saves it.
			if (_isTutorialRunning)
			{
				_tutorialController.EndTutorial();

			}

			// Logs the tutorial start by type.
			switch (type)
			{
				case TutorialType.DeviceFlick:
					FlurryHelper.BehaviorEvent(BehavioralEventTypes.DeviceFlickTutorialStarted);
					break;
				case TutorialType.Joystick:
					FlurryHelper.BehaviorEvent(BehavioralEventTypes.JoystickTutorialStarted);
					break;
				case TutorialType.EdgeGrab:
					FlurryHelper.BehaviorEvent(BehavioralEventTypes.EdgeGrabTutorialStarted);
					break;
			}
			_isTutorialMandatory = isMandatory;
			// Snapshots the face, flick gate, barrier visibilities and orientation so
			// Tutorial_TutorialEnded can restore them.
			_preTutorialCubeFace = _cubeHelper.ActiveFace;

			_isFlickDetectionEnabledPreTutorial = _isFlickDetectionEnabled;

			_topManipulationBarrierPreTutorialVisibility = topManipulationBarrier.Visibility;
			_bottomManipulationBarrierPreTutorialVisibility = bottomManipulationBarrier.Visibility;
			_leftManipulationBarrierPreTutorialVisibility = leftManipulationBarrier.Visibility;
			_rightManipulationBarrierPreTutorialVisibility = rightManipulationBarrier.Visibility;

			_supportedOrientationBeforeTutorial = VM.SupportedOrientation;

			// The joystick is hidden but not snapshotted; ResetUIAfterTutorial restores it from
			// the stored settings. The app bar, the ad and the active tab are hidden as well.
			Joystick.Visibility = Visibility.Collapsed;
			_appbarPanelPreTutorialVisibility = AppbarPanel.Visibility;
			AppbarPanel.Visibility = Visibility.Collapsed;

			if (_adControl != null)
			{
				_adControl.Visibility = Visibility.Collapsed;
			}
			BrowserController.Default.ActiveTab.Hide();

			// The controller gets all five faces and ContentPanel; its handlers are attached
			// before StartTutorial, so events raised while it starts are received.
			_tutorialController = new TutorialController(type, frontSide, topSide, leftSide, rightSide, bottomSide, ContentPanel);
			_tutorialController.TutorialEnded += Tutorial_TutorialEnded;
			_tutorialController.SideRequested += Tutorial_SideRequested;
			_tutorialController.TutorialStepChanged += Tutorial_TutorialStepChanged;
			_tutorialController.UISettingsChangeRequested += Tutorial_UISettingsChangeRequested;

			// The flag is set before StartTutorial, so handlers reached during start already see a
			// running tutorial.
			_isTutorialRunning = true;
			_tutorialController.StartTutorial();
		}

		private void ResetUIAfterTutorial()
		{
			// Restores the snapshot; joystick visibility, position and scale come from the stored
			// settings.
			topManipulationBarrier.Visibility = _topManipulationBarrierPreTutorialVisibility;
			rightManipulationBarrier.Visibility = _rightManipulationBarrierPreTutorialVisibility;
			bottomManipulationBarrier.Visibility = _bottomManipulationBarrierPreTutorialVisibility;
			leftManipulationBarrier.Visibility = _leftManipulationBarrierPreTutorialVisibility;


			AppbarPanel.Visibility = _appbarPanelPreTutorialVisibility;

			_isFlickDetectionEnabled = _isFlickDetectionEnabledPreTutorial;

			// Through the binding this also restores the orientations the page accepts.
			VM.SupportedOrientation = _supportedOrientationBeforeTutorial;

			SetJoystickParameters();
		}

		private void Tutorial_UISettingsChangeRequested(object sender, UISettingChangeRequestedEventArgs e)
		{
			// Applies each tutorial step's requested barriers, flick gate and forced orientation.
			topManipulationBarrier.Visibility = e.TopManipulationEnabled ? Visibility.Visible : Visibility.Collapsed;
			rightManipulationBarrier.Visibility = e.RightManipulationEnabled ? Visibility.Visible : Visibility.Collapsed;
			bottomManipulationBarrier.Visibility = e.BottomManipulationEnabled ? Visibility.Visible : Visibility.Collapsed;
			leftManipulationBarrier.Visibility = e.LeftManipulationEnabled ? Visibility.Visible : Visibility.Collapsed;

			_isFlickDetectionEnabled = e.AllowFlick;

			if (e.OrientationLocked)
			{
				VM.SupportedOrientation = e.ForcedOrientation;
			}

			// Only makes the joystick visible; a false value leaves its current visibility.
			if (e.JoystickVisible)
			{
				Joystick.Visibility = e.JoystickVisible ? Visibility.Visible : Visibility.Collapsed;
			}

			// Demo mode puts the joystick at its origin with scale 1; the stored placement returns
			// through SetJoystickParameters when the tutorial ends.
			if (e.JoystickDemoMode)
			{
				JoystickTransform.TranslateX = 0;
				JoystickTransform.TranslateY = 0;
				JoystickTransform.ScaleX = 1;
				JoystickTransform.ScaleY = 1;
			}
		}

		private void Tutorial_TutorialStepChanged(object sender, TutorialStepEventArgs e)
		{

		}

		private void Tutorial_SideRequested(object sender, SideRequestedEventArgs e)
		{
			// Maps CubeSide to CubeFace, with Front for unlisted sides, and sends a
			// CubeRotationMessage only when the cube is elsewhere, so that handler's path through
			// Front applies.
			CubeFace targetSide = CubeFace.Front;
			switch (e.Side)
			{
				case CubeSide.Front:
					targetSide = CubeFace.Front;
					break;
				case CubeSide.Top:
					targetSide = CubeFace.Top;
					break;
				case CubeSide.Left:
					targetSide = CubeFace.Left;
					break;
				case CubeSide.Right:
					targetSide = CubeFace.Right;
					break;
				case CubeSide.Bottom:
					targetSide = CubeFace.Bottom;
					break;
			}

			if (_cubeHelper.ActiveFace != targetSide)
			{
				Messenger.Default.Send(new CubeRotationMessage() { RotateTo = targetSide });
			}
		}

		private void Tutorial_TutorialEnded(object sender, TutorialEndedEventArgs e)
		{
			// Logs the tutorial end with the abort flag and the last step reached.
			switch (e.Type)
			{
				case TutorialType.DeviceFlick:
					FlurryHelper.BehaviorEventEnd(BehavioralEventTypes.DeviceFlickTutorialStarted, "Aborted", e.IsAborted ? "Yes" : "No", "Last Tutorial State", e.LastStep.ToString());
					break;
				case TutorialType.Joystick:
					FlurryHelper.BehaviorEventEnd(BehavioralEventTypes.JoystickTutorialStarted, "Aborted", e.IsAborted ? "Yes" : "No", "Last Tutorial State", e.LastStep.ToString());
					break;
				case TutorialType.EdgeGrab:
					FlurryHelper.BehaviorEventEnd(BehavioralEventTypes.EdgeGrabTutorialStarted, "Aborted", e.IsAborted ? "Yes" : "No", "Last Tutorial State", e.LastStep.ToString());
					break;
			}

			((TutorialController)sender).TutorialEnded -= Tutorial_TutorialEnded;
			((TutorialController)sender).SideRequested -= Tutorial_SideRequested;
			((TutorialController)sender).TutorialStepChanged -= Tutorial_TutorialStepChanged;
			((TutorialController)sender).UISettingsChangeRequested -= Tutorial_UISettingsChangeRequested;

			// The flag is cleared before the rotation back and the UI restore, so handlers reached
			// from them treat the tutorial as over.
			_isTutorialRunning = false;


			// The return to the starting face is routed through CubeRotationMessage.
			if (_cubeHelper.ActiveFace != _preTutorialCubeFace)
			{
				Messenger.Default.Send(new CubeRotationMessage() { RotateTo = _preTutorialCubeFace });
			}

			ResetUIAfterTutorial();

			if (_adControl != null)
			{
				_adControl.Visibility = Visibility.Visible;
			}
			BrowserController.Default.ActiveTab.Show();

			// Broadcast together with the mandatory flag stored at start.
			Messenger.Default.Send(new TutorialEndMessage() { Tutorial = e.Type, IsAborted = e.IsAborted, IsMandatory = _isTutorialMandatory, LastStep = e.LastStep });
		}

		private bool HandleTutorialCubeFaceChange(CubeFace newFace)
		{
			// Returns whether the controller handled the new face; false when no tutorial is
			// running.
			if (_isTutorialRunning && _tutorialController != null)
			{
				switch (newFace)
				{
					case CubeFace.Front:
						return _tutorialController.HandleActiveFaceChange(CubeSide.Front);
					case CubeFace.Left:
						return _tutorialController.HandleActiveFaceChange(CubeSide.Left);
					case CubeFace.Right:
						return _tutorialController.HandleActiveFaceChange(CubeSide.Right);
					case CubeFace.Bottom:
						return _tutorialController.HandleActiveFaceChange(CubeSide.Bottom);
					case CubeFace.Top:
						return _tutorialController.HandleActiveFaceChange(CubeSide.Top);

				}
			}
			return false;
		}

		private bool HandleDeviceFlickForTutorial(FlickDirection direction)
		{
			// This and the helpers below return false, or allow the action, when no tutorial is
			// running or no controller exists.
			return _isTutorialRunning && _tutorialController != null && _tutorialController.HandleDeviceFlick(direction);
		}

		private bool HandleBackKeyForTutorial()
		{
			return _isTutorialRunning && _tutorialController != null && _tutorialController.HandleBackKeyPress();
		}
		private bool IsJoyRotationAllowedForTutorial(CubeAxes axis, double speed)
		{
			// Outside a tutorial joystick rotation is always allowed. The CubeAxes name is parsed
			// case-insensitively into RotateAxis, so both enums need matching member names;
			// Enum.Parse throws ArgumentException otherwise.
			return !_isTutorialRunning || _tutorialController == null || _tutorialController.IsJoyRotationAllowed((RotateAxis)Enum.Parse(typeof(RotateAxis), axis.ToString(), true), speed);
		}

		private bool HandleJoystickTapForTutorial()
		{
			return _isTutorialRunning && _tutorialController != null && _tutorialController.HandleJoystickTapForTutorial();
		}
		private bool HandleJoystickFlickForTutorial(FlickDirection direction)
		{
			return _isTutorialRunning && _tutorialController != null && _tutorialController.HandleJoystickFlickForTutorial(direction);
		}


		#endregion


		#region Ad code
		private void InitializeAds()
		{
			// At most one ad control exists at a time.
			if (_adControl != null)
			{
				return;
			}
			_adControl = new AdPresenterControl();
			// The ad sits in grid row 3 of frontSide and is inserted at index 1 among its
			// children.
			_adControl.SetValue(Grid.RowProperty, 3);
			_adControl.AdEngaged += AdControlAdEngaged;
			_adControl.AdDisengaged += AdControlAdDisengaged;
			_adControl.AdHideRequested += AdControlAdHideRequested;

			// BitmapCache makes the ad render from a cached bitmap.
			_adControl.CacheMode = new BitmapCache();

			// An ad created during a tutorial starts hidden; Tutorial_TutorialEnded shows it.
			if (_isTutorialRunning)
			{
				_adControl.Visibility = Visibility.Collapsed;
			}

			frontSide.Children.Insert(1, _adControl);
			RepositionAds();
		}

		private void HideAds()
		{
			// Detaches the handlers and removes the control from frontSide; the null lets
			// InitializeAds create a fresh one.
			if (_adControl == null)
			{
				return;
			}
			_adControl.AdEngaged -= AdControlAdEngaged;
			_adControl.AdDisengaged -= AdControlAdDisengaged;
			_adControl.AdHideRequested -= AdControlAdHideRequested;
			frontSide.Children.Remove(_adControl);
			_adControl = null;
		}


		private void HandleVideoPlayerStateChanges(VideoPlayerState state)
		{
			// Video state changes both the ad overlay and the app bar.
			RepositionAds();
			SetAppBar();
		}

		private void RepositionAds()
		{
			if (_adControl == null)
			{
				return;
			}

			// A 40 px bottom margin leaves room for the app bar when it is enabled.
			if (VM.IsAppBarEnabled)
			{
				_adControl.Margin = new Thickness(0, 0, 0, 40); //room for the app bar
			}
			else
			{
				_adControl.Margin = new Thickness(0, 0, 0, 0);
			}

			// While video plays or buffers the ad is lifted by 200 px in landscape or 360 px in
			// portrait and drawn at opacity 0.8 above other content with ZIndex 1, unless
			// TempHideAd has hidden it.
			bool isLandscape = (Orientation == PageOrientation.LandscapeLeft || Orientation == PageOrientation.LandscapeRight);
			var moveTransform = new TranslateTransform();
			moveTransform.Y = isLandscape ? -200 : -360;

			if (MainPageViewModel.Instance.VideoPlayerVSG == VideoPlayerState.Playing ||
				MainPageViewModel.Instance.VideoPlayerVSG == VideoPlayerState.Buffering )
			{
				_adControl.Margin = new Thickness(0, 0, 0, 0);

				//Show with a smaller transparency
				if (_adTempHidden == false)
				{
					_adControl.RenderTransform = moveTransform;
					_adControl.Opacity = 0.8;
					_adControl.IsHitTestVisible = true;
					_adControl.SetValue(Canvas.ZIndexProperty, 1);
				}
			}
			else
			{
				// Without video the temporary hide is cleared and the ad returns to its normal
				// place, opacity and ZIndex.
				_adTempHidden = false;
				_adControl.RenderTransform = null;
				_adControl.Opacity = 1;
				_adControl.IsHitTestVisible = true;
				_adControl.SetValue(Canvas.ZIndexProperty, 0);
			}
		}

		private void AdControlAdEngaged(object sender, AdControlEngagedEventArgs args)
		{
			// A URI action opens its URI in a new tab only when the URI is not null.
			if (args.IsUriAction)
			{
				if (args.ActionUri != null)
				{
					FlurryHelper.AdEvent(AdEventTypes.UriAdEngaged);
					BrowserController.Default.OpenInNewTab(args.ActionUri.ToString(), false);
				}
			}
			else if (args.IsFallbackAction)
			{
				// A fallback action asks whether to open the Marketplace, logs the answer and
				// hides the ad during video.
				var result = MessageBox.Show("You can get rid of the ads, and support further development of the app. Proceed to the Marketplace?", "Buy SurfCube?", MessageBoxButton.OKCancel);
				if (result == MessageBoxResult.OK)
				{
					FlurryHelper.AdEvent(AdEventTypes.HouseAdEngaged, "Visited Marketplace", "Yes");
					OpenMarketPlace();
				}
				else
				{
					FlurryHelper.AdEvent(AdEventTypes.HouseAdEngaged, "Visited Marketplace", "No");
				}

				TempHideAd();
			}
			else
			{
				// Any other engagement marks the ad as being viewed.
				_isViewingAd = true;
			}
			// AdEngagedMessage is sent in every case, carrying whether it was a fallback action.
			Messenger.Default.Send(new AdEngagedMessage { IsFallbackAction = args.IsFallbackAction });
		}
		private void AdControlAdDisengaged(object sender, EventArgs e)
		{
			Messenger.Default.Send(new AdDisengagedMessage());
			// Disengaging hides the ad during video and clears the viewing flag.
			TempHideAd();
			_isViewingAd = false;
		}

		private void TempHideAd()
		{
			// Hides the ad only while the video player is not Hidden; RepositionAds clears the
			// hide once video stops.
			if (VM.VideoPlayerVSG != VideoPlayerState.Hidden)
			{
				_adTempHidden = true;
				_adControl.Opacity = 0;
				_adControl.IsHitTestVisible = false;
			}
		}
		private void AdControlAdHideRequested(object sender, AdHideRequestedEventArgs e)
		{
			var result = MessageBox.Show("You can get rid of the ads, and support further development of the app. Proceed to the Marketplace?", "Buy SurfCube?", MessageBoxButton.OKCancel);
			if (result == MessageBoxResult.OK)
			{
				FlurryHelper.AdEvent(AdEventTypes.HideRequested, "Visited Marketplace", "Yes");
				// WentToMarketplace tells the ad control the user accepted the prompt.
				e.WentToMarketplace = true;
				OpenMarketPlace();
			}
			else
			{
				FlurryHelper.AdEvent(AdEventTypes.HideRequested, "Visited Marketplace", "No");
			}
		}

		private void OpenMarketPlace()
		{
			// Opens the Marketplace details page for the app identified by ContentIdentifier.
			var task = new Microsoft.Phone.Tasks.MarketplaceDetailTask
			{ ContentIdentifier = "YOUR-MARKETPLACE-APP-ID" };

			task.Show();
		}



		#endregion

		#region Crash Code


		public void HandleException(Exception ex)
		{
			// Stores the exception for the error report and shows ErrorOverlay.
			_exceptionObject = ex;
			ErrorOverlay.Visibility = Visibility.Visible;
		}


		private void ExitSurfCubeButtonClick(object sender, RoutedEventArgs e)
		{
			throw new ApplicationTerminatedException();
		}

		private void SendErrorReportButtonClick(object sender, RoutedEventArgs e)
		{
			SendMail();
		}

		private void SendMail()
		{
            // The report body holds the version string and _exceptionObject.Dump(), so
            // HandleException has to have run first.
            EmailComposeTask ect = new EmailComposeTask
            {
                Subject = "SurfCube Error Report",
                To = "reports@browser.example",
                Body = string.Format("SurfCube Crashed! Here is what I did: \n\n\nVersion: {0}\n" +
                                     "===== ERROR =====\n" +
                                     "{1}", FlurryHelper.VersionString, _exceptionObject.Dump())
            };

			ect.Show();
		}
		#endregion

		#region APP Menu

		private void SetAppBar()
		{
			// The app bar shows only on the front face with no video, tutorial or tilt surprise. The
			// placeholder stays visible while an ad is shown so the layout keeps its space.
			if (VM.IsAppBarEnabled == false || _cubeActiveFace != CubeFace.Front ||
				(MainPageViewModel.Instance.VideoPlayerVSG != VideoPlayerState.Hidden) ||
				_isTutorialRunning || IsSPPActive)
			{
				AppbarPanel.Visibility = Visibility.Collapsed;
				if (_adControl == null || _adTempHidden)
					MenuPlaceholder.Visibility = Visibility.Collapsed;
			}
			else
			{
				MenuPlaceholder.Visibility = Visibility.Visible;
				AppbarPanel.Visibility = Visibility.Visible;
			}

			// The expansion is deferred with Dispatcher.BeginInvoke and the flag is cleared inside
			// it, so each SetAppBar call made before it runs queues another expansion.
			if (_initialAppbarIsOpen)
			{
				Dispatcher.BeginInvoke(() =>
				{
					AppbarPanel.CurrentState = PanelState.Expanded;
					_initialAppbarIsOpen = false;
				});
			}
		}

		/// <summary>
		/// Used by the app-bar buttons: hides the loading rectangle, refreshes the bar and marks
		/// the load animation cancelled, then turns to the target, first straightening a tilted
		/// cube on Front. endRotationCallback runs after the final rotation.
		/// </summary>
		void RotateAfterEnding3Danimation(CubeFace target,
						RotationFinishedCallbackDelegate endRotationCallback = null)
		{
			RotationFinishedCallbackDelegate callback = () => _cubeHelper.RotateByFace(target, true, 0, endRotationCallback);
			if (_cubeHelper.ActiveFaceAngle != 0)
			{
				loadingRectangle.Visibility = Visibility.Collapsed;

				SetAppBar();

				_isLoadingAnimationCancelled = true;
				_cubeHelper.RotateByFace(CubeFace.Front, true, 0, callback);
				
			}
			else
			{
				loadingRectangle.Visibility = Visibility.Collapsed;
				SetAppBar();

				_isLoadingAnimationCancelled = true;
				if(callback != null) callback();
			}
		}

		void TabsIconButtonClick(object sender, RoutedEventArgs e)
		{
			// Each face button logs its target face, rotates there and collapses the app-bar
			// panel; LockIconButtonClick only toggles the view model flag.
			FlurryHelper.InteractionEvent(InteractionEventTypes.AppBarOption, "Side", CubeFace.Left.ToString());
			RotateAfterEnding3Danimation(CubeFace.Left);
			AppbarPanel.CurrentState = PanelState.Collapsed;
		}

		void GoToIconButtonClick(object sender, RoutedEventArgs e)
		{
			FlurryHelper.InteractionEvent(InteractionEventTypes.AppBarOption, "Side", CubeFace.Top.ToString());
			RotateAfterEnding3Danimation(CubeFace.Top);
			AppbarPanel.CurrentState = PanelState.Collapsed;
		}

		void TipsIconButtonClick(object sender, RoutedEventArgs e)
		{
			FlurryHelper.InteractionEvent(InteractionEventTypes.AppBarOption, "Side", CubeFace.Bottom.ToString());
			RotateAfterEnding3Danimation(CubeFace.Bottom);
			AppbarPanel.CurrentState = PanelState.Collapsed;
		}

		void LockIconButtonClick(object sender, RoutedEventArgs e)
		{
			VM.IsScreenOrientationLocked = !VM.IsScreenOrientationLocked;
		}

		void SettingsIconButtonClick(object sender, RoutedEventArgs e)
		{
			FlurryHelper.InteractionEvent(InteractionEventTypes.AppBarOption, "Side", CubeFace.Right.ToString());
			RotateAfterEnding3Danimation(CubeFace.Right);
			AppbarPanel.CurrentState = PanelState.Collapsed;
		}

		void OpenInIeClick(object sender, RoutedEventArgs e)
		{
			// The sharing buttons act only when the active tab and its control exist, and collapse
			// the panel either way.
			if (VM.ActiveTab != null && VM.ActiveTab.Control != null)
			{
				VM.ActiveTab.Control.OpenInIE();
			}

			AppbarPanel.CurrentState = PanelState.Collapsed;
		}
		void SocialShareClick(object sender, RoutedEventArgs e)
		{
			if (VM.ActiveTab != null && VM.ActiveTab.Control != null)
			{
				VM.ActiveTab.Control.ShareOnSocial();
			}
			AppbarPanel.CurrentState = PanelState.Collapsed;
		}
		void EmailShareClick(object sender, RoutedEventArgs e)
		{
			if (VM.ActiveTab != null && VM.ActiveTab.Control != null)
			{
				VM.ActiveTab.Control.EmailPage();
			}

			AppbarPanel.CurrentState = PanelState.Collapsed;
		}

		void EnterWebAddressClick(object sender, RoutedEventArgs e)
		{
			// The address box on Top gets focus only after the rotation there ends.
			RotateAfterEnding3Danimation(CubeFace.Top, () =>
			{
				favouritesPage.FocusTextBox();
			});
			AppbarPanel.CurrentState = PanelState.Collapsed;
		}

		private void HandleNavigationRequestedMessage(NavigationRequestedByUserMessage message)
		{

			// The cube returns to Front before navigating; the navigation is marked user-initiated
			// and goes to a background tab, a new tab or the active tab according to the message.
			_cubeHelper.RotateByFace(CubeFace.Front, true, 0, () =>
																		{
																			BrowserController.Default.ActiveTab.Control.IsNavigationInitiatedByTheUser = true;
																			if (message.NewTab)
																			{
																				if (message.IsNewTabBG)
																				{
																					BrowserController.Default.OpenInBGTab(message.Url, message.AddToHistory);
																				}
																				else
																				{
																					BrowserController.Default.OpenInNewTab(message.Url, message.AddToHistory);
																				}
																				
																			}
                                                                            else
                                                                            {
                                                                                BrowserController.Default.Navigate(message.Url, message.AddToHistory);

                                                                            }
																		});
		}
		#endregion

		#region Sensor plane projection (SPP) Code

		/// <summary>
		/// SPP counts as active exactly when SPPBehavior is enabled.
		/// </summary>
		bool IsSPPActive
		{
			get
			{
				return SPPBehavior.IsEnabled;
			}
		}

		private void ActivateSPP()
		{
			// All of the mode switch runs after the cube reaches Front: the page is locked to
			// Portrait and the app bar and joystick are hidden.
			_cubeHelper.RotateByFace(CubeFace.Front, true, 0, () =>
				{
					SPPBehavior.IsEnabled = true;
					SPPModeInstructions.Visibility = Visibility.Visible;
					// The tilt surprise stores its restore state in the same fields as the tutorial, so
					// DeactivateSPP can reuse ResetUIAfterTutorial.
					_isFlickDetectionEnabledPreTutorial = _isFlickDetectionEnabled;
					_isFlickDetectionEnabled = false;

					_topManipulationBarrierPreTutorialVisibility = topManipulationBarrier.Visibility;
					topManipulationBarrier.Visibility = Visibility.Collapsed;
					_bottomManipulationBarrierPreTutorialVisibility = bottomManipulationBarrier.Visibility;
					bottomManipulationBarrier.Visibility = Visibility.Collapsed;
					_leftManipulationBarrierPreTutorialVisibility = leftManipulationBarrier.Visibility;
					leftManipulationBarrier.Visibility = Visibility.Collapsed;
					_rightManipulationBarrierPreTutorialVisibility = rightManipulationBarrier.Visibility;
					rightManipulationBarrier.Visibility = Visibility.Collapsed;

					_supportedOrientationBeforeTutorial = VM.SupportedOrientation;
					VM.SupportedOrientation = SupportedPageOrientation.Portrait;

					//Menu, joystick hide
					AppbarPanel.Visibility = Visibility.Collapsed;
					Joystick.Visibility = Visibility.Collapsed;
				});
		}

		private void DeactivateSPP()
		{
			// Logs the end of the SPP event, turns the behavior off and restores the shared
			// snapshot.
			FlurryHelper.BehaviorEventEnd(BehavioralEventTypes.TiltEasterEggActivated);
			SPPBehavior.IsEnabled = false;
			SPPModeInstructions.Visibility = Visibility.Collapsed;

			ResetUIAfterTutorial();
			SetAppBar();
		}
		#endregion

		/// <summary>
		/// Active face as last reported by CubeActiveFaceChangedMessage; SetAppBar shows the app
		/// bar only when it is Front.
		/// </summary>
		private CubeFace _cubeActiveFace;
	}
}
