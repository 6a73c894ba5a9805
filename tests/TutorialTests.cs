/*
 * Checks each tutorial type step by step by building a TutorialController on six empty grids and
 * feeding it the calls MainPage would make. The Cube helper loads App.xaml's resources, subscribes
 * to the controller's four events and starts the tutorial. Each test then alternates input calls
 * with TurnedTo, which reports the face the cube settled on, and reads back the latest step,
 * settings request, requested side or end event. A true return from an input handler means the
 * tutorial keeps the input, and false means the input reaches the cube. Where a test ends a
 * tutorial, AssertEnded also checks that no face keeps an overlay.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Common;
using TutorialLogic;
using WindowsPhone;
using WindowsPhone.Xaml;
using Xunit;

// The tutorials, started through TutorialController on the cube's face panels and driven by the calls
// MainPage makes: the face the cube settles on after a turn, device and joystick flicks, joystick taps
// and drags, and the Back key. The overlays take their converters and brushes from App.xaml.
[Collection("UI thread")]
public class TutorialTests
{
    /// <summary>
    /// Holds the six face panels and the latest value of each event the controller raises. Each
    /// handler overwrites its field, so an assertion sees only the most recent event of that kind.
    /// </summary>
    sealed class Cube
    {
        public readonly Grid Front = new Grid(), Top = new Grid(), Left = new Grid(), Right = new Grid(), Bottom = new Grid(), Global = new Grid();
        public readonly TutorialController Tutorial;
        public UISettingChangeRequestedEventArgs Settings;
        public bool TopEdge; // as raised: EdgeGrab changes its one request object afterwards
        public CubeSide? Requested;
        /// <summary>
        /// Stays 0 until TutorialStepChanged fires.
        /// </summary>
        public int Step;
        /// <summary>
        /// Stays null until TutorialEnded fires; the EdgeGrab Back key test relies on this to show
        /// that a cancelled quit does not end the tutorial.
        /// </summary>
        public TutorialEndedEventArgs Ended;

        public Cube(TutorialType type)
        {
            // Loaded before the controller is built, so the overlays it places on the faces can
            // resolve their converters and brushes.
            LoadAppResources();
            Tutorial = new TutorialController(type, Front, Top, Left, Right, Bottom, Global);
            // The flag is copied in the handler itself, so that a later change to the same args
            // object does not alter what the test reads.
            Tutorial.UISettingsChangeRequested += (s, e) => (Settings, TopEdge) = (e, e.TopManipulationEnabled);
            Tutorial.SideRequested += (s, e) => Requested = e.Side;
            Tutorial.TutorialStepChanged += (s, e) => Step = e.Step;
            Tutorial.TutorialEnded += (s, e) => Ended = e;
            // The handlers are attached before StartTutorial, so the first settings request, side
            // request and step are recorded.
            Tutorial.StartTutorial();
        }

        /// <summary>MainPage hands on each face the cube has finished turning to.</summary>
        public void TurnedTo(params CubeSide[] faces)
        {
            // Faces are handed on in the order given, so TurnedTo(Front, Right) models a turn that
            // passes over the front.
            foreach (var face in faces) Tutorial.HandleActiveFaceChange(face);
        }

        /// <summary>The face's shown "Don't show again" button, or null.</summary>
        public static Button DontShowAgain(Panel face) => (Button)face.FindFirstDescendant(e =>
            e is Button b && (string)b.Content == "Don't show again" && b.Visibility == Visibility.Visible);

        public void Quit(MessageBoxResult answer)
        {
            // The answer is queued before Back is pressed, because the press brings up the quit
            // prompt; the tutorial must keep the key.
            Host.AnswerNextMessageBox(answer);
            Assert.True(Tutorial.HandleBackKeyPress());
        }

        public void AssertEnded(TutorialType type, bool aborted, int step)
        {
            // Comparing one tuple reports all three values together on a mismatch.
            Assert.Equal((type, aborted, step), (Ended.Type, Ended.IsAborted, Ended.LastStep));
            // Every overlay must be gone from all six faces once the tutorial has ended, whether
            // it was aborted or finished.
            foreach (var face in new[] { Front, Top, Left, Right, Bottom, Global }) Assert.Empty(face.Children);
        }
    }

    /// <summary>App.xaml's resources in the application, as its InitializeComponent loads them.</summary>
    static void LoadAppResources()
    {
        // An Application is created only when none exists, so every Cube in one test process
        // shares the same resources.
        if (Application.Current == null) new Application();
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "My3DBrowser.csproj"))) dir = Path.GetDirectoryName(dir);
        var app = XDocument.Load(Path.Combine(dir, "My3DBrowser/App.xaml")).Root;
        // Only the Application.Resources element of App.xaml goes into the current application's
        // resources.
        XamlLoader.LoadDictionary(Application.Current.Resources, app.Element(app.Name.Namespace + "Application.Resources"));
    }

    /// <summary>
    /// The Click is raised through Host, as a user's tap on the button would raise it.
    /// </summary>
    static void Click(Button button) => Host.Raise(button, "Click", new RoutedEventArgs());

    [Fact]
    public void JoystickTutorialGoesFromTheTapToTheDragToTheFlickAndEndsOnTheRightFace()
    {
        var cube = new Cube(TutorialType.Joystick);
        Assert.True(cube.Settings.JoystickVisible && cube.Settings.JoystickDemoMode && !cube.Settings.AllowFlick);
        // The right face has no visible "Don't show again" button until the last step.
        Assert.Null(Cube.DontShowAgain(cube.Right));
        Assert.False(cube.Tutorial.HandleJoystickTapForTutorial()); // the tap turns the cube to the front
        cube.TurnedTo(CubeSide.Front);
        Assert.True(cube.Tutorial.IsJoyRotationAllowed(RotateAxis.X, 10)); // dragging down turns it to the top
        cube.TurnedTo(CubeSide.Top);
        Assert.False(cube.Tutorial.HandleJoystickFlickForTutorial(FlickDirection.Left)); // by the front to the right
        cube.TurnedTo(CubeSide.Front, CubeSide.Right);
        // Tap, downward drag and left flick, with their turns, bring the tutorial to step 4.
        Assert.Equal(4, cube.Step);
        Click(Cube.DontShowAgain(cube.Right));
        cube.AssertEnded(TutorialType.Joystick, aborted: false, step: 4);

        // A second controller shows that quitting right after the start reports step 1 for the
        // Joystick tutorial.
        var quit = new Cube(TutorialType.Joystick);
        quit.Quit(MessageBoxResult.OK);
        quit.AssertEnded(TutorialType.Joystick, aborted: true, step: 1);
    }

    [Fact]
    public void EdgeGrabTutorialGoesToTheTopByItsEdgeAndBackByTheBackKey()
    {
        var cube = new Cube(TutorialType.EdgeGrab);
        // EdgeGrab starts by asking for the front face, and the test then reports that turn.
        Assert.Equal(CubeSide.Front, cube.Requested);
        cube.TurnedTo(CubeSide.Front);
        // On the front only the top edge can be grabbed, and the joystick is hidden.
        Assert.True(cube.TopEdge && !cube.Settings.LeftManipulationEnabled && !cube.Settings.JoystickVisible);
        cube.TurnedTo(CubeSide.Top); // the top edge was dragged
        Assert.Equal(2, cube.Step);
        Assert.False(cube.TopEdge);
        Assert.False(cube.Tutorial.HandleBackKeyPress()); // MainPage turns the cube back to the front
        cube.TurnedTo(CubeSide.Front);
        Click(Cube.DontShowAgain(cube.Front));
        cube.AssertEnded(TutorialType.EdgeGrab, aborted: false, step: 3);

        var quit = new Cube(TutorialType.EdgeGrab);
        quit.Quit(MessageBoxResult.OK);
        // EdgeGrab quit straight after its start reports step 0, where Joystick reports step 1.
        quit.AssertEnded(TutorialType.EdgeGrab, aborted: true, step: 0);
    }

    [Fact]
    public void DeviceFlickTutorialFlicksToTheFrontThenDownToTheBottomFace()
    {
        var cube = new Cube(TutorialType.DeviceFlick);
        Assert.True(cube.Settings.AllowFlick && !cube.Settings.JoystickVisible);
        Assert.False(cube.Tutorial.HandleDeviceFlick(FlickDirection.Left)); // from the settings face to the front
        cube.TurnedTo(CubeSide.Front);
        Assert.False(cube.Tutorial.HandleDeviceFlick(FlickDirection.Down)); // from the front to the bottom
        cube.TurnedTo(CubeSide.Bottom);
        // Two device flicks, to the front and then down, bring the tutorial to step 3.
        Assert.Equal(3, cube.Step);
        Click(Cube.DontShowAgain(cube.Bottom));
        cube.AssertEnded(TutorialType.DeviceFlick, aborted: false, step: 3);

        var quit = new Cube(TutorialType.DeviceFlick);
        quit.TurnedTo(CubeSide.Front);
        quit.Quit(MessageBoxResult.OK);
        // Quitting after the first turn to the front reports step 2.
        quit.AssertEnded(TutorialType.DeviceFlick, aborted: true, step: 2);
    }

    [Fact]
    public void GeneralTutorialLetsEverythingThroughAndEndsFinishedWhenEnded()
    {
        var cube = new Cube(TutorialType.General);
        // General keeps none of the inputs, so every handler returns false and the drag is
        // allowed.
        Assert.False(cube.Tutorial.HandleBackKeyPress());
        Assert.False(cube.Tutorial.HandleJoystickTapForTutorial());
        Assert.False(cube.Tutorial.HandleDeviceFlick(FlickDirection.Up));
        Assert.True(cube.Tutorial.IsJoyRotationAllowed(RotateAxis.Y, -5));
        cube.Tutorial.EndTutorial(); // as MainPage does when another tutorial starts
        // Ended directly by EndTutorial, the tutorial counts as finished rather than aborted, at
        // step 0.
        cube.AssertEnded(TutorialType.General, aborted: false, step: 0);
    }

    /// <summary>True: the tutorial keeps the input from MainPage; false: the input turns the cube.</summary>
    [Fact]
    public void JoystickStepsLetThroughOnlyTheTapThenTheDownwardDragThenTheLeftFlick()
    {
        var cube = new Cube(TutorialType.Joystick);
        // Before the tap the tutorial keeps the drag, the joystick flick and the device flick.
        Assert.False(cube.Tutorial.IsJoyRotationAllowed(RotateAxis.X, 10));
        Assert.True(cube.Tutorial.HandleJoystickFlickForTutorial(FlickDirection.Left));
        Assert.True(cube.Tutorial.HandleDeviceFlick(FlickDirection.Up));
        cube.TurnedTo(CubeSide.Front);
        // On the front another tap is kept, and an upward or sideways drag is refused.
        Assert.True(cube.Tutorial.HandleJoystickTapForTutorial());
        Assert.False(cube.Tutorial.IsJoyRotationAllowed(RotateAxis.X, -10));
        Assert.False(cube.Tutorial.IsJoyRotationAllowed(RotateAxis.Y, 10));
        Assert.True(cube.Tutorial.HandleJoystickFlickForTutorial(FlickDirection.Left));
        cube.TurnedTo(CubeSide.Top);
        // On the top face, at step 3, the downward drag is still allowed, while right and down
        // flicks are kept.
        Assert.Equal(3, cube.Step);
        Assert.True(cube.Tutorial.IsJoyRotationAllowed(RotateAxis.X, 10));
        Assert.True(cube.Tutorial.HandleJoystickFlickForTutorial(FlickDirection.Right));
        Assert.True(cube.Tutorial.HandleJoystickFlickForTutorial(FlickDirection.Down));
        cube.TurnedTo(CubeSide.Front, CubeSide.Right);
        // After the turn to the right face the drag is refused and the left flick is kept as well.
        Assert.False(cube.Tutorial.IsJoyRotationAllowed(RotateAxis.X, 10));
        Assert.True(cube.Tutorial.HandleJoystickFlickForTutorial(FlickDirection.Left));
    }

    [Fact]
    public void DeviceFlickStepsLetThroughAnyFlickThenOnlyTheDownwardOneAndNeverTheJoystick()
    {
        var cube = new Cube(TutorialType.DeviceFlick);
        // At the first step any device flick passes, while the joystick tap and flick are kept and
        // the drag is refused.
        Assert.False(cube.Tutorial.HandleDeviceFlick(FlickDirection.Up));
        Assert.True(cube.Tutorial.HandleJoystickTapForTutorial());
        Assert.True(cube.Tutorial.HandleJoystickFlickForTutorial(FlickDirection.Left));
        Assert.False(cube.Tutorial.IsJoyRotationAllowed(RotateAxis.X, 10));
        cube.TurnedTo(CubeSide.Front);
        // Once on the front, up and right device flicks are kept; on the bottom the downward flick
        // is kept too.
        Assert.True(cube.Tutorial.HandleDeviceFlick(FlickDirection.Up));
        Assert.True(cube.Tutorial.HandleDeviceFlick(FlickDirection.Right));
        cube.TurnedTo(CubeSide.Bottom);
        Assert.True(cube.Tutorial.HandleDeviceFlick(FlickDirection.Down));
    }

    [Fact]
    public void EdgeGrabBackKeyGoesToMainPageOnceOnTheTopFaceAndOtherwiseAsksToQuit()
    {
        var cube = new Cube(TutorialType.EdgeGrab);
        cube.TurnedTo(CubeSide.Front, CubeSide.Top);
        // On the top face the first Back is let through once, for MainPage to turn the cube back.
        Assert.False(cube.Tutorial.HandleBackKeyPress());
        cube.Quit(MessageBoxResult.Cancel);
        // Cancel in the quit prompt leaves the tutorial running; while the prompt is pending,
        // drags and down flicks are still kept.
        Assert.Null(cube.Ended);
        Assert.False(cube.Tutorial.IsJoyRotationAllowed(RotateAxis.X, 10));
        Assert.True(cube.Tutorial.HandleJoystickFlickForTutorial(FlickDirection.Down));
        Assert.True(cube.Tutorial.HandleDeviceFlick(FlickDirection.Down));
        cube.Quit(MessageBoxResult.OK);
        // OK ends it aborted at step 2, the step reached on the top face.
        cube.AssertEnded(TutorialType.EdgeGrab, aborted: true, step: 2);
    }
}
