/*
 * Drives a cube of panels turned by PlaneProjection angles, bringing the Front face toward Left,
 * Right, Top or Bottom either by finger drags on four Thumb controls or by calls to RotateByAngle,
 * RotateByFace and the ActiveFace setter. A drag runs through the three manipulation handlers: the
 * start handler picks the source and target faces and their projections, the delta handler turns
 * the accumulated translation into angles with a lag beyond the allowed range, and the completion
 * handler snaps to the target or back. Face changes are animated by Storyboards built in
 * AnimateInternal and tracked in _runningStoryboards and _storyboardData until StoryboardCompleted
 * reports final angles and runs callbacks. Initialize must run before drags do anything, and the
 * five projection properties must be set before any rotation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Messaging;
using Common;
using GalaSoft.MvvmLight.Threading;
using My3DBrowser.Core;
using My3DBrowser.Messages;

namespace My3DBrowser.CubeLogic
{
    /// <summary>
    /// No locking is used; the manipulation handlers, storyboard completion and the public methods
    /// all read and write the same fields below.
    /// </summary>
    public class CubeLayoutHelper
    {
         // event handling
        public EventHandler<CubeFaceChangeEventArgs> FaceAnimationCompleted;

        // rotation on manipulation in progress
        private Thumb _bottomManipulator;
        /// <summary>
        /// The four thumbs are compared by reference with the sender in
        /// ManipulationBarrierManipulationStarted to tell which edge a drag began on.
        /// </summary>
        private Thumb _topManipulator;
        private Thumb _leftManipulator;
        private Thumb _rightManipulator;

        /// <summary>
        /// Face currently taken as facing the viewer; AnimateToFaceInternal sets it as soon as an
        /// animation is started, not when it ends.
        /// </summary>
        private CubeFace _activeFace;
        /// <summary>
        /// Last angle reported for the active face: written during drags and when a storyboard ends
        /// on the active face; RotateByAngle does not update it.
        /// </summary>
        private double _activeFaceAngle;
        private bool _isRotating;
        private CubeAxes _rotationAxis;
        /// <summary>
        /// Projections of the face being left and the face being entered in the current drag or
        /// face animation; _nextPanelProjection stays null for a drag that cannot change face.
        /// </summary>
        private PlaneProjection _previousPanelProjection;
        private PlaneProjection _nextPanelProjection;

        /// <summary>
        /// Faces, rotation property path and accumulated translation for the drag in progress, all
        /// set when the drag starts.
        /// </summary>
        private CubeFace _manipulationFromFace;
        private CubeFace _manipulationToFace;
        private PropertyPath _manipulationRotationProperty;
        private readonly PropertyPath _rotationXPropertyPath = new PropertyPath("RotationX");
        private readonly PropertyPath _rotationYPropertyPath = new PropertyPath("RotationY");
        private double _manipulationTotal;
        /// <summary>
        /// Position last reported through CubeFaceAngleChanged, so the delta handler raises the
        /// event only when the position actually moves.
        /// </summary>
        private double _lastManipulationPosition;

        /// <summary>
        /// True when a drag from a side face starts on a thumb that does not lead back to Front;
        /// such a drag only tilts the current face and always springs back.
        /// </summary>
        private bool _isInavlidRotation;
        private PageOrientation _orientation = PageOrientation.Portrait;

        /// <summary>
        /// None means no drag is in progress; ManipulationInProgress, the delta and completion
        /// handlers and both rotation entry points test it.
        /// </summary>
        private ManipulationDirection _manipulationDirection = ManipulationDirection.None;
        /// <summary>
        /// Fraction of 90 degrees the current drag may turn freely before the lag applies; 1.0
        /// means the full 90.
        /// </summary>
        private double _manipulationToMaxRotationPercentage = 1.0;

        /// <summary>
        /// Share of movement beyond the allowed fraction that is held back: 1 stops the turn at the
        /// limit, 0 lets it run on undamped.
        /// </summary>
        private double _lagFactor = 1.0;
        /// <summary>
        /// Direction of the rotation in progress and of the last finished one; AdjustRotationCenter
        /// falls back to _lastRotation when the current one is None.
        /// </summary>
        private RotateDirection _currentRotation = RotateDirection.None;
        private RotateDirection _lastRotation = RotateDirection.None;

        /// <summary>
        /// Bounds for the Front angle in RotateByAngle, changed by LimitRotationByAngle and applied
        /// in EnsureValidAngles.
        /// </summary>
        private double _minRotationX = -90;
        private double _maxRotationX = 90;

        private double _minRotationY = -90;
        private double _maxRotationY = 90;

        /// <summary>
        /// Storyboards started by AnimateInternal and not yet completed, each with the faces,
        /// projections and callback it reports on completion; StoryboardCompleted removes both
        /// entries.
        /// </summary>
        private readonly List<Storyboard> _runningStoryboards = new List<Storyboard>();
        private readonly Dictionary<Storyboard, StoryboardRotationData> _storyboardData = new Dictionary<Storyboard, StoryboardRotationData>();

        #region Events

        public event EventHandler<CubeFaceChangeEventArgs> ManipulationStarted;
        /// <summary>
        /// Each Raise method below builds fresh event args and invokes its event only when it has
        /// subscribers.
        /// </summary>
        protected void RaiseManipulationStarted(CubeFace fromFace, CubeFace toFace)
        {
            if (ManipulationStarted != null)
            {
                ManipulationStarted(this, new CubeFaceChangeEventArgs()
                {
                    OldFace = fromFace,
                    NewFace = toFace,
                });
            }
        }
        
        public event EventHandler<CubeFaceChangeEventArgs> ManipulationEnded;
        protected void RaiseManipulationEnded(CubeFace fromFace, CubeFace toFace)
        {
            if (ManipulationEnded != null)
            {
                ManipulationEnded(this, new CubeFaceChangeEventArgs()
                {
                    OldFace = fromFace,
                    NewFace = toFace,
                });
            }
        }

        /// <summary>
        /// Raised by a committed drag, by RotateToFaceInternal when the face differs, and by
        /// RotateByAngle when another face ends nearest to 0 degrees.
        /// </summary>
        public event EventHandler<CubeFaceChangeEventArgs> ActiveFaceChanged;
        protected void RaiseActiveFaceChanged(CubeFace oldFace, CubeFace newFace)
        {
            if (ActiveFaceChanged != null)
            {
                ActiveFaceChanged(this, new CubeFaceChangeEventArgs()
                {
                    OldFace = oldFace,
                    NewFace = newFace,
                });
            }
        }
        
        /// <summary>
        /// Reports a face's new angle in degrees on the axis being turned, during drags, in
        /// RotateByAngle and when a storyboard finishes.
        /// </summary>
        public event EventHandler<CubeFaceAngleChangeEventArgs> CubeFaceAngleChanged;
        protected void RaiseCubeFaceAngleChanged(CubeFace face, double angle)
        {
            if (CubeFaceAngleChanged != null)
            {
                CubeFaceAngleChanged(this, new CubeFaceAngleChangeEventArgs()
                {
                    Face = face,
                    NewAngle = angle
                });
            }
        }
        
        /// <summary>
        /// RotationStarted and RotationEnded bracket each storyboard from AnimateInternal,
        /// including the snap animation after a valid drag; the drag itself raises only the
        /// Manipulation events.
        /// </summary>
        public event EventHandler<CubeFaceChangeEventArgs> RotationStarted;
        protected void RaiseRotationStarted(CubeFace fromFace, CubeFace toFace)
        {
            if (RotationStarted != null)
            {
                RotationStarted(this, new CubeFaceChangeEventArgs()
                {
                    OldFace = fromFace,
                    NewFace = toFace,
                });
            }
        }

        public event EventHandler<CubeFaceChangeEventArgs> RotationEnded;
        protected void RaiseRotationEnded(CubeFace fromFace, CubeFace toFace)
        {
            if (RotationEnded != null)
            {
                RotationEnded(this, new CubeFaceChangeEventArgs()
                {
                    OldFace = fromFace,
                    NewFace = toFace,
                });
            }
        }


        #endregion

        #region Public Members

        /// <summary>
        /// The five projections being animated; GetCubeFace and GetAnimationProjection map between
        /// faces and these references, and Back has none.
        /// </summary>
        public PlaneProjection FrontProjection { get; set; }

        public PlaneProjection LeftProjection { get; set; }

        public PlaneProjection RightProjection { get; set; }

        public PlaneProjection TopProjection { get; set; }

        public PlaneProjection BottomProjection { get; set; }

        /// <summary>
        /// Fraction of a full 90 degree turn each face is brought to when it becomes active;
        /// BackRotationMaxPercentage bounds drags that cannot change face. Example: 0.8 leaves Left
        /// at 18 degrees and Front at -72.
        /// </summary>
        public double LeftRotationMaxPercentage { get; set; }
        public double TopRotationMaxPercentage { get; set; }
        public double RightRotationMaxPercentage { get; set; }
        public double BottomRotationMaxPercentage { get; set; }
        public double BackRotationMaxPercentage { get; set; }

        /// <summary>
        /// Lag used beyond the allowed fraction in ordinary and in invalid drags; copied into
        /// _lagFactor when a drag starts.
        /// </summary>
        public double ManualRotationLagFactor { get; set; }
        public double InvalidRotationLagFactor { get; set; }
        /// <summary>
        /// Values written to CenterOfRotationZ by AdjustRotationCenter, chosen by orientation and
        /// by whether the turn is horizontal or vertical.
        /// </summary>
        public double HorizontalRotationCenter { get; set; }
        public double VerticalRotationCenter { get; set; }

        /// <summary>
        /// Duration and easing of face-change and snap animations; ManualRotationAnimationDuration
        /// is the short step used for each drag delta.
        /// </summary>
        public TimeSpan GeneralAnimationDuration { get; set; }
        public IEasingFunction GeneralAnimationEasing { get; set; }
        public TimeSpan ManualRotationAnimationDuration { get; set; }

        /// <summary>
        /// Duration of a 180 degree turn in RotateByAngle, scaled by the angle actually turned, and
        /// the floor under that scaled value.
        /// </summary>
        public TimeSpan AbstractCompleteRotationDuration { get; set; }
        public TimeSpan AbstractMinimumRotationDuration { get; set; }

        /// <summary>
        /// Drag distances are divided by these sizes, swapped in landscape, to express the turn as
        /// a fraction of a face.
        /// </summary>
        public double CubeFaceWidth { get; set; }
        public double CubeFaceHeight { get; set; }

        /// <summary>
        /// Checked only when a drag starts; clearing it does not stop a drag already under way.
        /// </summary>
        public bool IsManipulationAllowed { get; set; }

        public bool ManipulationInProgress
        {
            get
            {
                return _manipulationDirection != ManipulationDirection.None;
            }            
        }

        /// <summary>
        /// Assigning a different face turns the cube there with animation at the full percentage
        /// 1.0 rather than the face's maximum; assigning the current face does nothing.
        /// </summary>
        public CubeFace ActiveFace
        {
            get { return _activeFace; }
            set { ForceActiveFaceInternal(value); }
        }

        public double ActiveFaceAngle
        {
            get { return _activeFaceAngle; }
        }
        
        #endregion

        /// <summary>
        /// Starts on Front with drags allowed; the percentages, lag factors, centers and durations
        /// stay zero until the host assigns them.
        /// </summary>
        public CubeLayoutHelper()
        {
            _activeFace = CubeFace.Front;
            IsManipulationAllowed = true;
        }

        #region Cube Manupulation Handing

        /// <summary>
        /// Wires the thumbs first and then applies the orientation; until this runs no handler is
        /// attached, so drags have no effect.
        /// </summary>
        public void Initialize(PageOrientation initOrientation, Thumb leftManipulationBarrier, Thumb rightManipulationBarrier, Thumb topManipulationBarrier, Thumb bottomManipulationBarrier)
        {
            InitializeInternal(leftManipulationBarrier, rightManipulationBarrier, topManipulationBarrier, bottomManipulationBarrier);
            AdjustOrientation(initOrientation);
        }

        public void AdjustOrientation(PageOrientation newOrientation)
        {
            // Animations are jumped to their end first, so no storyboard is still turning the
            // projections when the rotation centers change.
            FinishAnimationsInternal();

            _orientation = newOrientation;

            // Only the two projections of the last drag or face animation are recentered; both are
            // null before the first one and are then skipped.
            AdjustRotationCenter(_previousPanelProjection);
            AdjustRotationCenter(_nextPanelProjection);
        }

        /// <summary>
        /// All four thumbs share the same three handlers, which tell them apart by comparing the
        /// sender. Handlers are only added here, never removed, so a second call subscribes each
        /// thumb again.
        /// </summary>
        private void InitializeInternal(Thumb leftManipulationBarrier, Thumb rightManipulationBarrier, Thumb topManipulationBarrier, Thumb bottomManipulationBarrier)
        {
            _leftManipulator = leftManipulationBarrier;
            _rightManipulator = rightManipulationBarrier;
            _topManipulator = topManipulationBarrier;
            _bottomManipulator = bottomManipulationBarrier;

            topManipulationBarrier.ManipulationStarted += ManipulationBarrierManipulationStarted;
            topManipulationBarrier.ManipulationDelta += ManipulationBarrierManipulationDelta;
            topManipulationBarrier.ManipulationCompleted += ManipulationBarrierManipulationCompleted;

            rightManipulationBarrier.ManipulationStarted += ManipulationBarrierManipulationStarted;
            rightManipulationBarrier.ManipulationDelta += ManipulationBarrierManipulationDelta;
            rightManipulationBarrier.ManipulationCompleted += ManipulationBarrierManipulationCompleted;

            bottomManipulationBarrier.ManipulationStarted += ManipulationBarrierManipulationStarted;
            bottomManipulationBarrier.ManipulationDelta += ManipulationBarrierManipulationDelta;
            bottomManipulationBarrier.ManipulationCompleted += ManipulationBarrierManipulationCompleted;

            leftManipulationBarrier.ManipulationStarted += ManipulationBarrierManipulationStarted;
            leftManipulationBarrier.ManipulationDelta += ManipulationBarrierManipulationDelta;
            leftManipulationBarrier.ManipulationCompleted += ManipulationBarrierManipulationCompleted;

        }

        private void ForceActiveFaceInternal(CubeFace activeFace)
        {
            if (activeFace == _activeFace)
            {
                return;
            }
            // Uses percentage 1.0 and forceFaceChange, so a side-to-side change such as Left to
            // Top still reaches SkipToFaceInternal instead of being dropped.
            RotateToFaceInternal(activeFace, true, 1.0, true, null);
        }

        private void ManipulationBarrierManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // A disallowed drag leaves _manipulationDirection unchanged, normally None, so the
            // delta and completion handlers ignore the rest of the gesture.
            if (!IsManipulationAllowed)
            {
                return;
            }

            // finish current animations
            FinishAnimationsInternal();

            // Per-drag state is reset before the sender is examined; the branches below override
            // only what differs, so a drag from a side face back to Front keeps the full 1.0
            // percentage and the ordinary lag.
            _manipulationFromFace = _activeFace;
            _manipulationToMaxRotationPercentage = 1.0;
            _manipulationTotal = 0;            
            _lagFactor = ManualRotationLagFactor;
            _isInavlidRotation = false;

            // register current rotation direction
            if (sender == _topManipulator)
            {
                // Top and bottom thumbs turn faces about the X axis, left and right thumbs about
                // the Y axis; a sender that is none of the four leaves these fields as they were.
                _currentRotation = RotateDirection.Up;
                _manipulationRotationProperty = _rotationXPropertyPath;
            }
            else if (sender == _bottomManipulator)
            {
                _currentRotation = RotateDirection.Down;
                _manipulationRotationProperty = _rotationXPropertyPath;
            }
            else if (sender == _leftManipulator)
            {
                _currentRotation = RotateDirection.Left;
                _manipulationRotationProperty = _rotationYPropertyPath;
            }
            else if (sender == _rightManipulator)
            {
                _currentRotation = RotateDirection.Right;
                _manipulationRotationProperty = _rotationYPropertyPath;
            }

            // From Front every thumb leads to its adjacent face. From a side face only the thumb
            // on the opposite edge leads back to Front; any other thumb starts an invalid drag
            // that tilts the current face alone, with no next projection, the Back limit and the
            // invalid lag.
            switch (_activeFace)
            { 
                case CubeFace.Front:

                    _previousPanelProjection = FrontProjection;

                    if (sender == _topManipulator)
                    {
                        _nextPanelProjection = TopProjection;
                        _manipulationToFace = CubeFace.Top;
                        _manipulationToMaxRotationPercentage = TopRotationMaxPercentage;
                        _manipulationDirection = ManipulationDirection.FrontToTop;
                    }
                    else if (sender == _bottomManipulator)
                    {
                        _nextPanelProjection = BottomProjection;
                        _manipulationToFace = CubeFace.Bottom;
                        _manipulationToMaxRotationPercentage = BottomRotationMaxPercentage;
                        _manipulationDirection = ManipulationDirection.FrontToBottom;
                    }
                    else if (sender == _leftManipulator)
                    {
                        _nextPanelProjection = LeftProjection;
                        _manipulationToFace = CubeFace.Left;
                        _manipulationToMaxRotationPercentage = LeftRotationMaxPercentage;
                        _manipulationDirection = ManipulationDirection.FrontToLeft;
                    }
                    else if (sender == _rightManipulator)
                    {
                        _nextPanelProjection = RightProjection;
                        _manipulationToFace = CubeFace.Right;
                        _manipulationToMaxRotationPercentage = RightRotationMaxPercentage;
                        _manipulationDirection = ManipulationDirection.FrontToRight;
                    }

                    break;

                case CubeFace.Bottom:

                    _previousPanelProjection = BottomProjection;

                    if (sender == _topManipulator)
                    {
                        _nextPanelProjection = FrontProjection;
                        _manipulationToFace = CubeFace.Front;
                        _manipulationDirection = ManipulationDirection.BottomToFront;
                    }
                    else
                    {
                        // With no next projection only the current face moves; _manipulationToFace
                        // is still recorded for the snap-back animation in the completion handler.
                        _nextPanelProjection = null;
                        _manipulationToMaxRotationPercentage = BackRotationMaxPercentage;
                        _lagFactor = InvalidRotationLagFactor;
                        _isInavlidRotation = true;

                        if (sender == _bottomManipulator)
                        {
                            _manipulationToFace = CubeFace.Back;
                            _manipulationDirection = ManipulationDirection.BottomToBack;
                        }
                        else if (sender == _leftManipulator)
                        {
                            _manipulationToFace = CubeFace.Left;
                            _manipulationDirection = ManipulationDirection.BottomToLeft;
                        }
                        else if (sender == _rightManipulator)
                        {
                            _manipulationToFace = CubeFace.Right;
                            _manipulationDirection = ManipulationDirection.BottomToRight;
                        }
                    }

                    break;

                case CubeFace.Top:

                    _previousPanelProjection = TopProjection;

                    if (sender == _bottomManipulator)
                    {
                        _nextPanelProjection = FrontProjection;
                        _manipulationToFace = CubeFace.Front;
                        _manipulationDirection = ManipulationDirection.TopToFront;
                    }
                    else
                    {
                        _nextPanelProjection = null;
                        _manipulationToMaxRotationPercentage = BackRotationMaxPercentage;
                        _lagFactor = InvalidRotationLagFactor;
                        _isInavlidRotation = true;

                        if (sender == _topManipulator)
                        {
                            _manipulationToFace = CubeFace.Back;
                            _manipulationDirection = ManipulationDirection.TopToBack;
                        }
                        else if (sender == _leftManipulator)
                        {
                            _manipulationToFace = CubeFace.Left;
                            _manipulationDirection = ManipulationDirection.TopToLeft;
                        }
                        else if (sender == _rightManipulator)
                        {
                            _manipulationToFace = CubeFace.Right;
                            _manipulationDirection = ManipulationDirection.TopToRight;
                        }
                    }

                    break;

                case CubeFace.Left:

                    _previousPanelProjection = LeftProjection;

                    if (sender == _rightManipulator)
                    {
                        _nextPanelProjection = FrontProjection;
                        _manipulationToFace = CubeFace.Front;
                        _manipulationDirection = ManipulationDirection.LeftToFront;
                    }
                    else
                    {
                        _nextPanelProjection = null;
                        _manipulationToMaxRotationPercentage = BackRotationMaxPercentage;
                        _lagFactor = InvalidRotationLagFactor;
                        _isInavlidRotation = true;

                        if (sender == _leftManipulator)
                        {
                            _manipulationToFace = CubeFace.Back;
                            _manipulationDirection = ManipulationDirection.LeftToBack;
                        }
                        else if (sender == _topManipulator)
                        {
                            _manipulationToFace = CubeFace.Top;
                            _manipulationDirection = ManipulationDirection.LeftToTop;
                        }
                        else if (sender == _bottomManipulator)
                        {
                            _manipulationToFace = CubeFace.Bottom;
                            _manipulationDirection = ManipulationDirection.LeftToBottom;
                        }
                    }

                    break;

                case CubeFace.Right:

                    _previousPanelProjection = RightProjection;

                    if (sender == _leftManipulator)
                    {
                        _nextPanelProjection = FrontProjection;
                        _manipulationToFace = CubeFace.Front;
                        _manipulationDirection = ManipulationDirection.RightToFront;
                    }
                    else
                    {
                        _nextPanelProjection = null;
                        _manipulationToMaxRotationPercentage = BackRotationMaxPercentage;
                        _lagFactor = InvalidRotationLagFactor;
                        _isInavlidRotation = true;

                        if (sender == _rightManipulator)
                        {
                            _manipulationToFace = CubeFace.Back;
                            _manipulationDirection = ManipulationDirection.RightToBack;
                        }
                        else if (sender == _topManipulator)
                        {
                            _manipulationToFace = CubeFace.Top;
                            _manipulationDirection = ManipulationDirection.RightToTop;
                        }
                        else if (sender == _bottomManipulator)
                        {
                            _manipulationToFace = CubeFace.Bottom;
                            _manipulationDirection = ManipulationDirection.RightToBottom;
                        }
                    }

                    break;


                // Back or None as active face: no branch sets a direction or target, so only the
                // start event below follows.
                default:

                    break;
            }

            // Recentered after _currentRotation is known so the pivot matches this drag's axis.
            AdjustRotationCenter(_previousPanelProjection);
            AdjustRotationCenter(_nextPanelProjection);

            // An invalid drag is announced with the same face twice, since it can never change the
            // active face.
            if (_isInavlidRotation)
            {
                RaiseManipulationStarted(_manipulationFromFace, _manipulationFromFace);
            }
            else
            {
                RaiseManipulationStarted(_manipulationFromFace, _manipulationToFace);
            }

        }

        void ManipulationBarrierManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Ignored when the start handler set no direction, including disallowed drags.
            if (_manipulationDirection == ManipulationDirection.None)
            {
                return;
            }

            double deltaX = e.DeltaManipulation.Translation.X;
            double deltaY = e.DeltaManipulation.Translation.Y;

            // rotationDirection flips the sign for horizontal drags, whose positive X translation
            // must turn faces toward negative RotationY; rotationRight is the offset of the
            // incoming face, plus or minus 90 degrees from the outgoing one.
            int rotationDirection = 1;
            int rotationRight = 90;

            // Each direction adds only the translation along its own axis to the running total.
            switch (_manipulationDirection)
            {
                case ManipulationDirection.FrontToRight:
                case ManipulationDirection.TopToRight:
                case ManipulationDirection.BottomToRight:
                case ManipulationDirection.LeftToFront:
                case ManipulationDirection.RightToBack:
                    _manipulationTotal += deltaX;
                    rotationRight = -90;
                    rotationDirection = -1;
                    break;

                case ManipulationDirection.FrontToLeft:
                case ManipulationDirection.TopToLeft:
                case ManipulationDirection.BottomToLeft:
                case ManipulationDirection.LeftToBack:
                case ManipulationDirection.RightToFront:
                    _manipulationTotal += deltaX;
                    rotationDirection = -1;
                    break;

                case ManipulationDirection.FrontToTop:
                case ManipulationDirection.TopToBack:
                case ManipulationDirection.BottomToFront:
                case ManipulationDirection.LeftToTop:
                case ManipulationDirection.RightToTop:
                    _manipulationTotal += deltaY;
                    rotationRight = -90;
                    break;

                case ManipulationDirection.FrontToBottom:
                case ManipulationDirection.TopToFront:
                case ManipulationDirection.BottomToBack:
                case ManipulationDirection.LeftToBottom:
                case ManipulationDirection.RightToBottom:
                    _manipulationTotal += deltaY;
                    break;
            }

            // Capped at 1 from above only; a drag the other way gives a negative position and
            // turns the faces with the opposite sign.
            double manipulationPosition = Math.Min(GetManipulationPosition(), 1);
            double absolutemanipulationPosition = Math.Abs(manipulationPosition);

            // Example: FrontToLeft on a 480-wide face after +240 of X translation gives position
            // 0.5, so Front goes to -45 and Left to 90 - 45 = 45.
            double totalRotation = 90 * manipulationPosition * rotationDirection;

            double maxRotation = _manipulationToMaxRotationPercentage;
            
            // Beyond the allowed fraction the excess is damped. Example: position 0.9, limit 0.6,
            // lag 0.5, direction 1 gives 81 - (81 / 0.9) * 0.3 * 0.5 = 67.5 degrees; with lag 1 it
            // stays at 54, exactly 0.6 of 90.
            if (absolutemanipulationPosition > maxRotation)
            {
                totalRotation -= ((totalRotation / absolutemanipulationPosition) * (absolutemanipulationPosition - maxRotation) * _lagFactor);
            }

            if (_previousPanelProjection != null)
            {
                // Each delta hands the target angle to AnimateDoubleTo with the short manual
                // duration, on RotationX or RotationY as chosen at drag start.
                _previousPanelProjection.AnimateDoubleTo(ManualRotationAnimationDuration, _manipulationRotationProperty, totalRotation);
            }

            if (_nextPanelProjection != null)
            {
                _nextPanelProjection.AnimateDoubleTo(ManualRotationAnimationDuration, _manipulationRotationProperty, rotationRight + totalRotation);

            }

            // Events and _activeFaceAngle change only when the position moved; _activeFaceAngle
            // follows the starting face, and an invalid drag reports only that face.
            if (_lastManipulationPosition != manipulationPosition)
            {
                RaiseCubeFaceAngleChanged(_manipulationFromFace, totalRotation);
                if (!_isInavlidRotation)
                {
                    RaiseCubeFaceAngleChanged(_manipulationToFace, rotationRight + totalRotation);
                }

                _activeFaceAngle = totalRotation;

                _lastManipulationPosition = manipulationPosition;
            }

        }

        void ManipulationBarrierManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (_manipulationDirection == ManipulationDirection.None)
            {
                return;
            }

            // Read again without the cap of 1 used in the delta handler, so the commit test sees
            // the whole drag.
            double manipulationPosition = GetManipulationPosition();

            double absolutemanipulationPosition = Math.Abs(manipulationPosition);

            // Invalid drags always snap back to the starting face, with RotationStarted and
            // RotationEnded suppressed for that animation.
            if (_isInavlidRotation)
            {
                bool supressFaceChangeEvents = true;
                AnimateToFaceInternal(_manipulationToFace, _manipulationFromFace, GeneralAnimationDuration, GeneralAnimationEasing, 0, null, supressFaceChangeEvents);
            }
            else if (absolutemanipulationPosition > _manipulationToMaxRotationPercentage / 2.0)
            {
                // A valid drag commits once it passes half its allowed fraction. Example: with
                // limit 0.8 the threshold is 0.4, so a release at 0.5 turns on to the target and
                // raises ActiveFaceChanged, while 0.3 turns back.
                AnimateToFaceInternal(_manipulationFromFace, _manipulationToFace, GeneralAnimationDuration, GeneralAnimationEasing, 0);
                RaiseActiveFaceChanged(_manipulationFromFace, _manipulationToFace);
            }
            else
            {
                // Falling short animates back to the starting face without a face-change event.
                AnimateToFaceInternal(_manipulationToFace, _manipulationFromFace, GeneralAnimationDuration, GeneralAnimationEasing, 0);
            }

            // Clearing the direction ends ManipulationInProgress and lets RotateByAngle and
            // RotateByFace act again. This runs after AnimateToFaceInternal, so _lastRotation
            // takes the direction that call chose.
            _manipulationDirection = ManipulationDirection.None;

            _lastRotation = _currentRotation;
            _currentRotation = RotateDirection.None;

            if (_isInavlidRotation)
            {
                RaiseManipulationEnded(_manipulationFromFace, _manipulationFromFace);
            }
            else
            {
                RaiseManipulationEnded(_manipulationFromFace, _manipulationToFace);
            }

        }

        /// <summary>
        /// Turns the accumulated translation into a fraction of a face: horizontal directions
        /// divide by the width, vertical ones by the height. Example: 120 of Y translation on an
        /// 800-high face gives 0.15. With no drag direction it returns 0.
        /// </summary>
        private double GetManipulationPosition()
        {
            double width = CubeFaceWidth;
            double height = CubeFaceHeight;

            // In any landscape orientation the two face sizes are swapped before dividing.
            if (_orientation == PageOrientation.Landscape ||
                _orientation == PageOrientation.LandscapeLeft ||
                _orientation == PageOrientation.LandscapeRight)
            {
                width = CubeFaceHeight;
                height = CubeFaceWidth;
            }

            switch (_manipulationDirection)
            { 
                case ManipulationDirection.FrontToLeft:
                case ManipulationDirection.FrontToRight:
                case ManipulationDirection.TopToLeft:
                case ManipulationDirection.TopToRight:
                case ManipulationDirection.BottomToLeft:
                case ManipulationDirection.BottomToRight:
                case ManipulationDirection.LeftToFront:
                case ManipulationDirection.LeftToBack:
                case ManipulationDirection.RightToFront:
                case ManipulationDirection.RightToBack:
                    return _manipulationTotal / width;

                case ManipulationDirection.FrontToTop:
                case ManipulationDirection.FrontToBottom:
                case ManipulationDirection.TopToFront:
                case ManipulationDirection.TopToBack:
                case ManipulationDirection.BottomToFront:
                case ManipulationDirection.BottomToBack:
                case ManipulationDirection.LeftToTop:
                case ManipulationDirection.LeftToBottom:
                case ManipulationDirection.RightToTop:
                case ManipulationDirection.RightToBottom:
                    return _manipulationTotal / height;

                default:
                    return 0;
            }
        }

        #endregion

        /// <summary>
        /// Rotates the cube by a given angle. Will automatically identify the correct faces for the rotation.
        /// Rotation has to be between (-180;180). Negative angles will rotate in the opposite direction.
        /// </summary>
        /// <param name="rotationAxis">The axis arround which the cube will be rotated.</param>
        /// <param name="rotationAngle">The angle of rotation.</param>
        /// <param name="isRelative">If true, the rotation will be relative to the current rotation, otherwise the rotation will be absolute.</param>
        public void RotateByAngle(CubeAxes rotationAxis, double rotationAngle, bool isRelative = false, bool useAnimation = true)
        {
            // A zero duration makes RotateByAngleInternal derive the duration from the angle
            // turned.
            RotateByAngleInternal(rotationAxis, rotationAngle, isRelative, useAnimation, TimeSpan.FromSeconds(0));
        }
        
        /// <summary>
        /// Rotates the cube by a given angle and uses the given duration. Will automatically identify the correct faces for the rotation.
        /// Rotation has to be between (-180;180). Negative angles will rotate in the opposite direction.
        /// </summary>
        /// <param name="rotationAxis">The axis arround which the cube will be rotated.</param>
        /// <param name="rotationAngle">The angle of rotation.</param>
        /// <param name="animationDuration">The duration of the animation.</param>
        /// <param name="isRelative">If true, the rotation will be relative to the current rotation, otherwise the rotation will be absolute.</param>
        public void RotateByAngle(CubeAxes rotationAxis, double rotationAngle, TimeSpan animationDuration, bool isRelative = false, bool useAnimation = true)
        {
            RotateByAngleInternal(rotationAxis, rotationAngle, isRelative, useAnimation, animationDuration);
        }

        /// <summary>
        /// Bounds only the Front angle in RotateByAngle; drags and RotateByFace ignore them.
        /// Example: after LimitRotationByAngle(-45, 45), RotateByAngle(CubeAxes.X, 80) stops Front
        /// at 45 degrees before the percentage limits are applied.
        /// </summary>
        public void LimitRotationByAngle(double minAngleX = -90, double maxAngleX = 90, double minAngleY = -90, double maxAngleY = 90)
        {
            _minRotationX = minAngleX;
            _minRotationY = minAngleY;
            _maxRotationX = maxAngleX;
            _maxRotationY = maxAngleY;
        }
        

        /// <summary>
        /// Rotates the cube to a given face. Will rotate in the most efficient direction.
        /// </summary>
        /// <param name="targetFace">The target face</param>
        /// <param name="useAnimation">Should animations be used? Default is true.</param>
        /// <param name="rotationPercentage">If 0, the maximum rotation percentage of the target face is used.</param>
        public void RotateByFace(CubeFace targetFace, bool useAnimation = true, double rotationPercentage = 0, RotationFinishedCallbackDelegate rotationFinishedCallback = null)
        {
            // Does not force face changes, so asking for Top while Left is active does nothing and
            // the callback is never called.
            RotateToFaceInternal(targetFace, useAnimation, rotationPercentage, false, rotationFinishedCallback);
        }

        #region Cube Rotation

        private void RotateByAngleInternal(CubeAxes rotationAxis, double rotationAngle, bool isRelative, bool useAnimation, TimeSpan animDuration)
        {
            // Refused while a drag is in progress.
            if (_manipulationDirection != ManipulationDirection.None)
            {
                return;
            }

            // Running storyboards are jumped to their end so relative angles start from settled
            // values.
            if (_runningStoryboards.Count > 0)
            {
                FinishAnimationsInternal();
            }

            CubeAxes newAxis = rotationAxis;
            if (_currentRotation != RotateDirection.None)
            {
                if (_currentRotation == RotateDirection.Up || _currentRotation == RotateDirection.Down)
                {
                    newAxis = CubeAxes.X;
                }
                else
                {
                    newAxis = CubeAxes.Y;
                }
            }

            // If a rotation is still marked as in progress on the other axis, SkipToFaceInternal
            // is called for the current face first.
            if (newAxis != rotationAxis)
            {
                SkipToFaceInternal(_activeFace);
            }

            // Away from Front only the axis that leads back through Front is allowed: X from Top
            // or Bottom, Y from Left or Right; other requests return silently.
            if (_activeFace != CubeFace.Front)
            {
                if (rotationAxis == CubeAxes.X && _activeFace != CubeFace.Top && _activeFace != CubeFace.Bottom)
                {
                    return;
                }
                else if (rotationAxis == CubeAxes.Y && _activeFace != CubeFace.Left && _activeFace != CubeFace.Right)
                {
                    return;
                }
            }

            // Positive angles count as Down or Right and all others, zero included, as Up or Left;
            // AdjustRotationCenter uses this to pick the pivot.
            if (rotationAxis == CubeAxes.X)
            {
                if (rotationAngle > 0)
                {
                    _currentRotation = RotateDirection.Down;
                }
                else
                {
                    _currentRotation = RotateDirection.Up;
                }
            }
            else
            {
                if (rotationAngle > 0)
                {
                    _currentRotation = RotateDirection.Right;
                }
                else
                {
                    _currentRotation = RotateDirection.Left;
                }
            }

            PlaneProjection secondaryProjection;
            PlaneProjection mainProjection = FrontProjection;
            PlaneProjection tertiaryProjection;
            double secondaryAngle;
            double secondaryMax;
            double mainAngle;
            double tertiaryAngle;
            double tertiaryMax;
            CubeFace secondaryFace;
            CubeFace mainFace = CubeFace.Front;
            CubeFace tertiaryFace;

            // About X, Top rests at -90 and Bottom at +90; about Y, Right rests at +90 and Left at
            // -90. Relative mode adds the angle to each projection's current value, absolute mode
            // to these rest angles.
            if (rotationAxis == CubeAxes.X)
            {
                secondaryProjection = TopProjection;
                secondaryMax = TopRotationMaxPercentage;
                tertiaryProjection = BottomProjection;
                tertiaryMax = BottomRotationMaxPercentage;
                secondaryFace = CubeFace.Top;
                tertiaryFace = CubeFace.Bottom;

                if (isRelative)
                {
                    secondaryAngle = secondaryProjection.RotationX + rotationAngle;
                    mainAngle = mainProjection.RotationX + rotationAngle;
                    tertiaryAngle = tertiaryProjection.RotationX + rotationAngle;
                }
                else
                {
                    secondaryAngle = -90d + rotationAngle;
                    mainAngle = 0d + rotationAngle;
                    tertiaryAngle = 90d + rotationAngle;
                }
            }
            else
            {
                secondaryProjection = RightProjection;
                secondaryMax = RightRotationMaxPercentage;
                tertiaryProjection = LeftProjection;
                tertiaryMax = LeftRotationMaxPercentage;
                secondaryFace = CubeFace.Right;
                tertiaryFace = CubeFace.Left;

                if (isRelative)
                {
                    secondaryAngle = secondaryProjection.RotationY + rotationAngle;
                    mainAngle = mainProjection.RotationY + rotationAngle;
                    tertiaryAngle = tertiaryProjection.RotationY + rotationAngle;
                }
                else
                {
                    secondaryAngle = 90d + rotationAngle;
                    mainAngle = 0d + rotationAngle;
                    tertiaryAngle = -90d + rotationAngle;
                }

            }

            // Clamps the Front angle to the limits and recomputes both side angles from it,
            // replacing the side angles computed above.
            EnsureValidAngles(rotationAxis, ref secondaryAngle, secondaryMax, ref mainAngle, ref tertiaryAngle, tertiaryMax);

            AdjustRotationCenter(secondaryProjection);
            AdjustRotationCenter(mainProjection);
            AdjustRotationCenter(tertiaryProjection);

            if (rotationAxis == CubeAxes.X)
            {
                TimeSpan useDuration = useAnimation ? animDuration : TimeSpan.Zero;
                // Without animation the faces jump (zero duration). Else a zero duration means
                // "derive it from the angle"; an explicit non-zero duration is used as given.
                if (useAnimation && useDuration.TotalSeconds == 0)
                {
                    // Example: AbstractCompleteRotationDuration of 1 s and a Front move from 0 to
                    // 45 degrees gives 0.25 s, raised to AbstractMinimumRotationDuration if that
                    // is longer.
                    double duration = AbstractCompleteRotationDuration.TotalSeconds * (Math.Abs(mainProjection.RotationX - mainAngle) / 180d);
                    useDuration = TimeSpan.FromSeconds(Math.Max(duration, AbstractMinimumRotationDuration.TotalSeconds));
                }

                // Only faces whose angle actually changes are reported and animated.
                if (secondaryProjection.RotationX != secondaryAngle)
                {
                    RaiseCubeFaceAngleChanged(secondaryFace, secondaryAngle);
                    secondaryProjection.AnimateDoubleTo(useDuration, _rotationXPropertyPath, secondaryAngle);
                }

                if (mainProjection.RotationX != mainAngle)
                {
                    RaiseCubeFaceAngleChanged(mainFace, mainAngle);
                    mainProjection.AnimateDoubleTo(useDuration, _rotationXPropertyPath, mainAngle);
                }

                if (tertiaryProjection.RotationX != tertiaryAngle)
                {
                    RaiseCubeFaceAngleChanged(tertiaryFace, tertiaryAngle);
                    tertiaryProjection.AnimateDoubleTo(useDuration, _rotationXPropertyPath, tertiaryAngle);
                }
            }
            else
            {
                // Same steps as the X branch, on RotationY.
                TimeSpan useDuration = useAnimation ? animDuration : TimeSpan.Zero;
                if (useAnimation && useDuration.TotalSeconds == 0)
                {
                    double duration = AbstractCompleteRotationDuration.TotalSeconds * (Math.Abs(mainProjection.RotationY - mainAngle) / 180d);
                    useDuration = TimeSpan.FromSeconds(Math.Max(duration, AbstractMinimumRotationDuration.TotalSeconds));
                }

                if (secondaryProjection.RotationY != secondaryAngle)
                {
                    RaiseCubeFaceAngleChanged(secondaryFace, secondaryAngle);
                    secondaryProjection.AnimateDoubleTo(useDuration, _rotationYPropertyPath, secondaryAngle);
                }

                if (mainProjection.RotationY != mainAngle)
                {
                    RaiseCubeFaceAngleChanged(mainFace, mainAngle);
                    mainProjection.AnimateDoubleTo(useDuration, _rotationYPropertyPath, mainAngle);
                }

                if (tertiaryProjection.RotationY != tertiaryAngle)
                {
                    RaiseCubeFaceAngleChanged(tertiaryFace, tertiaryAngle);
                    tertiaryProjection.AnimateDoubleTo(useDuration, _rotationYPropertyPath, tertiaryAngle);
                }
            }

            CubeFace newFace = CubeFace.None;

            // The new active face is the one nearest to 0 degrees, i.e. the one facing the viewer.
            // Ties prefer the secondary face, then the tertiary face, then the front.
            if (Math.Abs(secondaryAngle) <= Math.Abs(mainAngle) && Math.Abs(secondaryAngle) <= Math.Abs(tertiaryAngle))
            {
                newFace = secondaryFace;
            }
            else if (Math.Abs(tertiaryAngle) <= Math.Abs(mainAngle) && Math.Abs(tertiaryAngle) <= Math.Abs(secondaryAngle))
            {
                newFace = tertiaryFace;
            }
            else
            {
                newFace = mainFace;
            }

            // ActiveFaceChanged fires only when the nearest face differs from the current one.
            if (newFace != _activeFace)
            {
                CubeFace oldFace = _activeFace;
                _activeFace = newFace;
                RaiseActiveFaceChanged(oldFace, _activeFace);
            }
        }

        /// <summary>
        /// Keeps the three faces 90 degrees apart around the main angle: the main angle is clamped
        /// to the axis limits, the side angles follow at -90 and +90 held within -90 to 90, then
        /// each side's maximum percentage pulls the main angle back if that side would turn too
        /// far.
        /// </summary>
        private void EnsureValidAngles(CubeAxes axis, ref double firstTargetAngle, double firstTargetMax, ref double midTargetAngle, ref double lastTargetAngle, double lastTargetMax)
        {
            double minRotation = 0d;
            double maxRotation = 0d;

            if (axis == CubeAxes.X)
            {
                minRotation = _minRotationX;
                maxRotation = _maxRotationX;

            }
            else
            {
                minRotation = _minRotationY;
                maxRotation = _maxRotationY;
            }

            if (midTargetAngle > maxRotation)
            {
                midTargetAngle = maxRotation;
            }

            if (midTargetAngle < minRotation)
            {
                midTargetAngle = minRotation;
            }

            firstTargetAngle = midTargetAngle - 90;
            lastTargetAngle = midTargetAngle + 90;

            if (firstTargetAngle < -90)
            {
                firstTargetAngle = -90;
            }

            if (lastTargetAngle > 90)
            {
                lastTargetAngle = 90;
            }

            // The first side's correction is added for X and subtracted for Y.
            int firstShiftSign = 1;
            if (axis == CubeAxes.Y)
            {
                firstShiftSign = -1;
            }


            // Example on X: main 80 gives first -10; with a limit of 0.6, 80 exceeds 54, so the
            // shift is 10 - 36 = -26, first becomes -36 and main 54, leaving that side exactly 0.6
            // of the way in.
            if (90d - Math.Abs(firstTargetAngle) > 90d * firstTargetMax)
            {

                double angleShift = Math.Abs(firstTargetAngle) - 90d * (1.0 - firstTargetMax);
                firstTargetAngle = firstTargetAngle + (angleShift * firstShiftSign);
                midTargetAngle = midTargetAngle + (angleShift * firstShiftSign);
            }

            // Same test for the last side, whose correction is always subtracted. Example: main
            // -80 gives last 10; with limit 0.6 the shift is -26, so main becomes -54 and last 36.
            if (90d - Math.Abs(lastTargetAngle) > 90d * lastTargetMax)
            {
                double angleShift = Math.Abs(lastTargetAngle) - 90d * (1.0 - lastTargetMax);
                midTargetAngle = midTargetAngle - angleShift;
                lastTargetAngle = lastTargetAngle - angleShift;
            }
        }

        private void RotateToFaceInternal(CubeFace targetFace, bool useAnimations, double rotationPercentage, bool forceFaceChange, RotationFinishedCallbackDelegate finishedCallback = null)
        {
            // Refused while a drag is in progress.
            if (_manipulationDirection != ManipulationDirection.None)
            {
                return;
            }

            CubeFace fromFace = _activeFace;

            // Asking for the face already active replays the turn from Front; when Front is
            // active, the turn starts from the side Front leans toward, and a Front with both
            // angles 0 needs nothing.
            if (_activeFace == targetFace)
            {
                if (targetFace != CubeFace.Front)
                {
                    fromFace = CubeFace.Front;
                }
                else
                {
                    // Turning to Bottom leaves Front's RotationX negative and turning to Top
                    // leaves it positive (see GetAnimationTargetValues), so that side is taken as
                    // the starting face; RotationX is checked before RotationY.
                    if (FrontProjection.RotationX < 0)
                    {
                        fromFace = CubeFace.Bottom;
                    }
                    else if (FrontProjection.RotationX > 0)
                    {
                        fromFace = CubeFace.Top;
                    }
                    else if (FrontProjection.RotationY < 0)
                    {
                        fromFace = CubeFace.Left;
                    }
                    else if (FrontProjection.RotationY > 0)
                    {
                        fromFace = CubeFace.Right;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Side-to-side changes, such as Left to Top, are never animated; only a forced change
            // calls SkipToFaceInternal and the callback, otherwise the request is dropped.
            if (fromFace != CubeFace.Front && targetFace != CubeFace.Front)
            {
                if (forceFaceChange)
                {
                    SkipToFaceInternal(targetFace);
                    if (finishedCallback != null)
                    {
                        finishedCallback();
                    }
                }
                return;
            }

            // The active face and its event are updated before the animation starts.
            var oldFace = _activeFace;
            _activeFace = targetFace;
            if (oldFace != targetFace)
            {
                RaiseActiveFaceChanged(oldFace, targetFace);
            }

            // A zero duration still goes through a storyboard, so completion reporting and the
            // callback happen in StoryboardCompleted just as for an animated turn.
            AnimateToFaceInternal(fromFace, targetFace, useAnimations ? GeneralAnimationDuration : TimeSpan.FromSeconds(0), GeneralAnimationEasing, rotationPercentage, finishedCallback);

        }

        private void SkipToFaceInternal(CubeFace targetFace)
        {
            ResetFaceRotations();
        }

        private void ResetFaceRotations()
        {
        }

        /// <summary>
        /// Sets CenterOfRotationZ from orientation and turn direction: in portrait, Left and Right
        /// turns use HorizontalRotationCenter while vertical turns and None use
        /// VerticalRotationCenter; landscape swaps the two. Uses _lastRotation when no rotation is
        /// current; null projections and unlisted directions are left untouched.
        /// </summary>
        private void AdjustRotationCenter(PlaneProjection projection)
        {
            if (projection == null)
            {
                return;
            }

            var rotation = _currentRotation;

            if (rotation == RotateDirection.None)
            {
                rotation = _lastRotation;
            }

            if (My3DBrowser.Core.OrientationLib.GetIsInLandscapeMode(_orientation))
            {
                switch (rotation)
                {
                    default:
                        return;

                    case RotateDirection.None:
                        projection.CenterOfRotationZ = HorizontalRotationCenter;
                        break;
                    case RotateDirection.Left:
                        projection.CenterOfRotationZ = VerticalRotationCenter;
                        break;
                    case RotateDirection.Right:
                        projection.CenterOfRotationZ = VerticalRotationCenter;
                        break;
                    case RotateDirection.Up:
                        projection.CenterOfRotationZ = HorizontalRotationCenter;
                        break;
                    case RotateDirection.Down:
                        projection.CenterOfRotationZ = HorizontalRotationCenter;
                        break;
                }
            }
            else
            {
                switch (rotation)
                {
                    default:
                        return;

                    case RotateDirection.None:
                        projection.CenterOfRotationZ = VerticalRotationCenter;
                        break;
                    case RotateDirection.Left:
                        projection.CenterOfRotationZ = HorizontalRotationCenter;
                        break;
                    case RotateDirection.Right:
                        projection.CenterOfRotationZ = HorizontalRotationCenter;
                        break;
                    case RotateDirection.Up:
                        projection.CenterOfRotationZ = VerticalRotationCenter;
                        break;
                    case RotateDirection.Down:
                        projection.CenterOfRotationZ = VerticalRotationCenter;
                        break;
                }
            }
        }

        /// <summary>
        /// From Front the direction names the target side; from a side face, moving toward Front
        /// reverses that side's direction and any other target keeps it. Example: Left to Front
        /// gives Right. Back, None and Front to Front give None.
        /// </summary>
        private RotateDirection GetRotationDirection(CubeFace fromFace, CubeFace toFace)
        {
            switch (fromFace)
            {
                case CubeFace.Front:
                    switch (toFace)
                    {
                        case CubeFace.Left:
                            return RotateDirection.Left;
                        case CubeFace.Right:
                            return RotateDirection.Right;
                        case CubeFace.Top:
                            return RotateDirection.Up;
                        case CubeFace.Bottom:
                            return RotateDirection.Down;
                    }
                    break;

                case CubeFace.Left:
                    if (toFace != CubeFace.Front)
                    {
                        return RotateDirection.Left;
                    }
                    else
                    {
                        return RotateDirection.Right;
                    }
                   

                case CubeFace.Right:
                    if (toFace != CubeFace.Front)
                    {
                        return RotateDirection.Right;
                    }
                    else
                    {
                        return RotateDirection.Left;
                    }

                case CubeFace.Top:
                    if (toFace != CubeFace.Front)
                    {
                        return RotateDirection.Up;
                    }
                    else
                    {
                        return RotateDirection.Down;
                    }

                case CubeFace.Bottom:
                    if (toFace != CubeFace.Front)
                    {
                        return RotateDirection.Down;
                    }
                    else
                    {
                        return RotateDirection.Up;
                    }

            }

            return RotateDirection.None;
        }

        /// <summary>
        /// Jumps every running storyboard to its end value; entries leave the two collections only
        /// through StoryboardCompleted.
        /// </summary>
        private void FinishAnimationsInternal()
        {
            foreach (Storyboard storyboard in _runningStoryboards)
            {
                storyboard.SkipToFill();
            }
        }

        /// <summary>
        /// Marks every tracked storyboard that turns the given face, so its completion skips events
        /// and callback.
        /// </summary>
        private void SupressAnimationFinishFor(CubeFace face)
        {
            foreach(StoryboardRotationData data in _storyboardData.Values)
            {
                if (data.AnimatingFace == face || data.OtherFace == face)
                {
                    data.IsFinishSupressed = true;
                }
            }
        }

        /// <summary>
        /// Starts one storyboard turning fromFace out and targetFace in, and marks targetFace
        /// active right away. A face without a projection, such as Back, contributes no animation.
        /// </summary>
        private void AnimateToFaceInternal(CubeFace fromFace, CubeFace targetFace, TimeSpan duration, IEasingFunction easing, double targetPercentage = 0, RotationFinishedCallbackDelegate finishedCallback = null, bool supressFaceChangeEvents = false)
        {
            if (fromFace == targetFace)
            {
                return;
            }

            PlaneProjection fromProjection = GetAnimationProjection(fromFace);
            PlaneProjection toProjection = GetAnimationProjection(targetFace);

            // if another animation is in progress, supress its "finish" action
            SupressAnimationFinishFor(fromFace);
            SupressAnimationFinishFor(targetFace);

            // Older storyboards involving either face are marked first and only then jumped to
            // their end, so their completion does not report a stale face or run an old callback.
            FinishAnimationsInternal();

            _nextPanelProjection = toProjection;
            _previousPanelProjection = fromProjection;
            // The previous direction is kept so AdjustRotationCenter still has one if this lookup
            // yields None.
            _lastRotation = _currentRotation;
            _currentRotation = GetRotationDirection(fromFace, targetFace);

            AdjustRotationCenter(fromProjection);
            AdjustRotationCenter(toProjection);



            // Zero means the target face's own maximum; Front and Back use the full turn of 1.
            if (targetPercentage == 0)
            {
                switch (targetFace)
                { 
                    case CubeFace.Left:
                        targetPercentage = LeftRotationMaxPercentage;
                        break;
                    case CubeFace.Right:
                        targetPercentage = RightRotationMaxPercentage;
                        break;
                    case CubeFace.Top:
                        targetPercentage = TopRotationMaxPercentage;
                        break;
                    case CubeFace.Bottom:
                        targetPercentage = BottomRotationMaxPercentage;
                        break;
                    default:
                        targetPercentage = 1;
                        break;
                        
                }
            }

            double nextPanelToAngle;
            double prevPanelToAngle;
            string animatingPropertyName;

            GetAnimationTargetValues(fromFace, targetFace, targetPercentage, out nextPanelToAngle, out prevPanelToAngle, out animatingPropertyName);

            // adjust next & previous projections according to the selected target face and animate their coresponding properties

            RotationFinishedCallbackDelegate realCallback = () =>
            {
                // FaceAnimationCompleted is raised before the caller's callback; both run only if
                // the storyboard completes without being suppressed.
                RaiseFaceAnimationCompleted(fromFace, targetFace);
                if (finishedCallback != null)
                {
                    finishedCallback();
                }
            };

            // animate the desired values
            AnimateInternal(toProjection, fromProjection, animatingPropertyName, nextPanelToAngle, prevPanelToAngle, 
                            TimeSpan.FromSeconds(0), duration, easing, realCallback, supressFaceChangeEvents);

            // Set after AnimateInternal, so even a snap-back makes its target, the starting face,
            // active again.
            _activeFace = targetFace;
        }

        /// <summary>
        /// Sends CubeFaceAnimationCompletedMessage through the MVVM Light messenger first, then
        /// invokes the public FaceAnimationCompleted delegate if one is assigned.
        /// </summary>
        private void RaiseFaceAnimationCompleted(CubeFace fromFace, CubeFace targetFace)
        {
            Messenger.Default.Send(new CubeFaceAnimationCompletedMessage() { NewFace = targetFace });
            if (FaceAnimationCompleted != null)
            {
                FaceAnimationCompleted(this, new CubeFaceChangeEventArgs() { OldFace = fromFace, NewFace = targetFace });
            }
        }


        /// <summary>
        /// Internal animation method. Animates two projections with a given easing function, duration and target values.
        /// </summary>
        /// <param name="nextProjection"></param>
        /// <param name="prevProjection"></param>
        /// <param name="propertyName"></param>
        /// <param name="nextPanelTo"></param>
        /// <param name="previousPanelTo"></param>
        /// <param name="delay"></param>
        /// <param name="duration"></param>
        /// <param name="easing"></param>
        /// <param name="sbFinishedCallback"></param>
        /// <param name="supressFaceChangeEvents"></param>
        private void AnimateInternal(PlaneProjection nextProjection, PlaneProjection prevProjection, string propertyName, double nextPanelTo, double previousPanelTo, TimeSpan delay, TimeSpan duration, IEasingFunction easing, RotationFinishedCallbackDelegate sbFinishedCallback = null, bool supressFaceChangeEvents = false)
        {
            // Only To is set on each animation, so each starts from the projection's current
            // value; both share begin time, duration and easing and finish together in one
            // storyboard.
            Storyboard animationStoryboard = null;
            if (nextProjection != null)
            {
                DoubleAnimation nextPanelAnimation = new DoubleAnimation
                {
                    BeginTime = delay,
                    Duration = duration,
                    EasingFunction = easing,
                    To = nextPanelTo,
                };
                Storyboard.SetTarget(nextPanelAnimation, nextProjection);
                Storyboard.SetTargetProperty(nextPanelAnimation, new PropertyPath(propertyName));

                animationStoryboard = new Storyboard();
                animationStoryboard.Children.Add(nextPanelAnimation);
                // Completed is attached exactly once, whichever projection creates the storyboard.
                animationStoryboard.Completed += StoryboardCompleted;
            }

            if (prevProjection != null)
            {
                DoubleAnimation prevPanelAnimation = new DoubleAnimation
                {
                    BeginTime = delay,
                    Duration = duration,
                    EasingFunction = easing,
                    To = previousPanelTo,
                };
                Storyboard.SetTarget(prevPanelAnimation, prevProjection);
                Storyboard.SetTargetProperty(prevPanelAnimation, new PropertyPath(propertyName));

                if (animationStoryboard == null)
                {
                    animationStoryboard = new Storyboard();
                    animationStoryboard.Completed += StoryboardCompleted;
                }

                animationStoryboard.Children.Add(prevPanelAnimation);
            }

            CubeFace nextFace = GetCubeFace(nextProjection);
            CubeFace prevFace = GetCubeFace(prevProjection);
            // If both projections are null nothing is tracked or begun, and the callback never
            // runs.
            if (animationStoryboard != null)
            {
                _runningStoryboards.Add(animationStoryboard);
                _storyboardData.Add(animationStoryboard, new StoryboardRotationData()
                {
                    AnimatingFace = nextFace,
                    OtherFace = prevFace,
                    AnimatingProjection = nextProjection,
                    OtherProjection = prevProjection,
                    Callback = sbFinishedCallback,
                    RotateDirection = _currentRotation,
                    IsCompleteEventSupressed = supressFaceChangeEvents
                });
            }

            // RotationStarted reports the outgoing face as old and the incoming face as new.
            if (!supressFaceChangeEvents)
            {
                RaiseRotationStarted(prevFace, nextFace);
            }

            // clear dispatcher queue and begin animation
            DispatcherHelper.UIDispatcher.BeginInvoke(() =>
            {

                // The storyboard is already tracked before the queued Begin runs, so
                // FinishAnimationsInternal and SupressAnimationFinishFor can reach it in between.
                if (animationStoryboard != null)
                {
                    animationStoryboard.Begin();
                }
            });
        }

        private void StoryboardCompleted(object sender, EventArgs e)
        {
            var storyboard = sender as Storyboard;
            if (storyboard == null)
            {
                return;
            }


            // Detaches itself so each storyboard object is handled only once.
            storyboard.Completed -= StoryboardCompleted;
            if (_runningStoryboards.Contains(storyboard))
            {
                _runningStoryboards.Remove(storyboard);
            }

            if (_storyboardData.ContainsKey(storyboard))
            {
                StoryboardRotationData data = _storyboardData[storyboard];
                _storyboardData.Remove(storyboard);

                // A suppressed storyboard was superseded: it drops its references and updates the
                // direction state, but raises no event and runs no callback.
                if (data.IsFinishSupressed)
                {
                    data.AnimatingProjection = null;
                    data.OtherProjection = null;
                    data.Callback = null; // this callback should never been called

                    _lastRotation = data.RotateDirection;
                    _currentRotation = RotateDirection.None;
                    return;
                }
                else
                {
                    if (!data.IsCompleteEventSupressed)
                    {
                        RaiseRotationEnded(data.OtherFace, data.AnimatingFace);
                    }
                }

                // The finished direction becomes the last one, so later recentering still knows
                // the axis.
                _lastRotation = data.RotateDirection;
                _currentRotation = RotateDirection.None;

                // Each face's final angle is read from RotationX if non-zero, else RotationY, else
                // 0. Example: Left finishing at RotationY 18 reports 18, and if Left is the active
                // face that also becomes ActiveFaceAngle.
                if (data.AnimatingProjection != null)
                {
                    double angle = 0;
                    if (data.AnimatingProjection.RotationX != 0)
                    {
                        RaiseCubeFaceAngleChanged(data.AnimatingFace, data.AnimatingProjection.RotationX);
                        angle = data.AnimatingProjection.RotationX;
                    }
                    else if (data.AnimatingProjection.RotationY != 0)
                    {
                        RaiseCubeFaceAngleChanged(data.AnimatingFace, data.AnimatingProjection.RotationY);
                        angle = data.AnimatingProjection.RotationY;
                    }
                    else
                    {
                        RaiseCubeFaceAngleChanged(data.AnimatingFace, 0);
                    }

                    if (_activeFace == data.AnimatingFace)
                    {
                        _activeFaceAngle = angle;
                    }
                }

                if (data.OtherProjection != null)
                {
                    double angle = 0;
                    if (data.OtherProjection.RotationX != 0)
                    {
                        RaiseCubeFaceAngleChanged(data.OtherFace, data.OtherProjection.RotationX);
                        angle = data.OtherProjection.RotationX;
                    }
                    else if (data.OtherProjection.RotationY != 0)
                    {
                        RaiseCubeFaceAngleChanged(data.OtherFace, data.OtherProjection.RotationY);
                        angle = data.OtherProjection.RotationY;
                    }
                    else
                    {
                        RaiseCubeFaceAngleChanged(data.OtherFace, 0);
                    }

                    if (_activeFace == data.OtherFace)
                    {
                        _activeFaceAngle = angle;
                    }
                }

                // The callback runs last, after every angle has been reported.
                if (data.Callback != null)
                {
                    data.Callback();
                }

                // References are cleared so the data object no longer holds the projections or the
                // callback.
                data.AnimatingProjection = null;
                data.OtherProjection = null;
                data.Callback = null;
            }
        }

        /// <summary>
        /// Gives the end angles of the incoming (next) and outgoing (previous) projections and the
        /// property to animate. From Front or Back the target side decides; from a side face only
        /// that side counts, since its only path is back to Front. Unmatched faces leave 0, 0 and
        /// an empty name.
        /// </summary>
        private void GetAnimationTargetValues(CubeFace fromFace, CubeFace toFace, double targetPercentage, out double nextPanelToAngle, out double prevPanelToAngle, out string animatingPropertyName)
        {
            nextPanelToAngle = 0;
            prevPanelToAngle = 0;
            animatingPropertyName = "";

            switch (fromFace)
            {
                case CubeFace.Front:
                case CubeFace.Back:

                    switch (toFace)
                    {
                        case CubeFace.Left:
                                // Example: Front to Left at 0.8 gives Left 90 - 72 = 18 and Front
                                // -72; at 1 Left ends at 0 and Front at -90.
                                nextPanelToAngle = 90 - 90 * (targetPercentage == 0 ? LeftRotationMaxPercentage : targetPercentage);
                                prevPanelToAngle = 0 - 90 * (targetPercentage == 0 ? LeftRotationMaxPercentage : targetPercentage);
                                animatingPropertyName = "RotationY";
                            break;
                        case CubeFace.Right:
                                nextPanelToAngle = -90 + 90 * (targetPercentage == 0 ? RightRotationMaxPercentage : targetPercentage);
                                prevPanelToAngle = 0 + 90 * (targetPercentage == 0 ? RightRotationMaxPercentage : targetPercentage);
                                animatingPropertyName = "RotationY";
                            break;
                        case CubeFace.Top:
                                nextPanelToAngle = -90 + 90 * (targetPercentage == 0 ? TopRotationMaxPercentage : targetPercentage);
                                prevPanelToAngle = 0 + 90 * (targetPercentage == 0 ? TopRotationMaxPercentage : targetPercentage);
                                animatingPropertyName = "RotationX";
                            break;
                        case CubeFace.Bottom:
                                nextPanelToAngle = 90 - 90 * (targetPercentage == 0 ? BottomRotationMaxPercentage : targetPercentage);
                                prevPanelToAngle = 0 - 90 * (targetPercentage == 0 ? BottomRotationMaxPercentage : targetPercentage);
                                animatingPropertyName = "RotationX";
                            break;
                    }

                    break;

                case CubeFace.Left:

                    // Example: Left back to Front at percentage 1 gives Front -90 + 90 = 0 and
                    // Left 90.
                    nextPanelToAngle = -90 + 90 * (targetPercentage == 0 ? LeftRotationMaxPercentage : targetPercentage);
                    prevPanelToAngle = 0 + 90 * (targetPercentage == 0 ? LeftRotationMaxPercentage : targetPercentage);
                    animatingPropertyName = "RotationY";
                    break;

                case CubeFace.Right:

                    nextPanelToAngle = 90 - 90 * (targetPercentage == 0 ? RightRotationMaxPercentage : targetPercentage);
                    prevPanelToAngle = 0 - 90 * (targetPercentage == 0 ? RightRotationMaxPercentage : targetPercentage);
                    animatingPropertyName = "RotationY";
                    break;

                case CubeFace.Top:

                    nextPanelToAngle = 90 - 90 * (targetPercentage == 0 ? TopRotationMaxPercentage : targetPercentage);
                    prevPanelToAngle = 0 - 90 * (targetPercentage == 0 ? TopRotationMaxPercentage : targetPercentage);
                    animatingPropertyName = "RotationX";
                    break;

                case CubeFace.Bottom:

                    nextPanelToAngle = -90 + 90 * (targetPercentage == 0 ? BottomRotationMaxPercentage : targetPercentage);
                    prevPanelToAngle = 0 + 90 * (targetPercentage == 0 ? BottomRotationMaxPercentage : targetPercentage);
                    animatingPropertyName = "RotationX";
                    break;
            }
        }

        /// <summary>
        /// Compares references in the order Top, Left, Right, Bottom, Front; anything else counts
        /// as Back.
        /// </summary>
        private CubeFace GetCubeFace(PlaneProjection projection)
        {
            if (projection == TopProjection)
            {
                return CubeFace.Top;
            }
            else if (projection == LeftProjection)
            {
                return CubeFace.Left;
            }
            else if (projection == RightProjection)
            {
                return CubeFace.Right;
            }
            else if (projection == BottomProjection)
            {
                return CubeFace.Bottom;
            }
            else if (projection == FrontProjection)
            {
                return CubeFace.Front;
            }

            return CubeFace.Back;
        }

        /// <summary>
        /// Back and None have no projection and give null, which AnimateInternal skips.
        /// </summary>
        private PlaneProjection GetAnimationProjection(CubeFace face)
        {
            switch (face)
            {
                case CubeFace.Front:
                    return FrontProjection;

                case CubeFace.Left:
                    return LeftProjection;

                case CubeFace.Right:
                    return RightProjection;

                case CubeFace.Top:
                    return TopProjection;

                case CubeFace.Bottom:
                    return BottomProjection;

            }
            return null;
        }

        #endregion
    }
}
