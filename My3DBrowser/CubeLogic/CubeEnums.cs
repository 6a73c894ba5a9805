namespace My3DBrowser.CubeLogic
{
    /// <summary>
    /// The faces of the cube; None means no face. Back has no panel: it is only the target of a
    /// swipe that is not allowed. The names reach the visual states CurrentFace_* and analytics.
    /// Front comes first: the fields that start at the default value (the page's and the view
    /// model's current face) start on the front, where the cube starts.
    /// </summary>
    public enum CubeFace
    {
        Front,
        None,
        Back,
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// X turns to Top/Bottom, Y to Left/Right; Z stands for no joystick axis chosen yet. The names
    /// match Common.RotateAxis.
    /// </summary>
    public enum CubeAxes
    {
        X,
        Y,
        Z
    }

    public enum RotateDirection
    {
        None,
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// The edge swipe in progress, from the face shown to the face it turns to.
    /// </summary>
    public enum ManipulationDirection
    {
        None,
        FrontToTop,
        FrontToBottom,
        FrontToLeft,
        FrontToRight,
        BottomToFront,
        BottomToBack,
        BottomToLeft,
        BottomToRight,
        TopToFront,
        TopToBack,
        TopToLeft,
        TopToRight,
        LeftToFront,
        LeftToBack,
        LeftToTop,
        LeftToBottom,
        RightToFront,
        RightToBack,
        RightToTop,
        RightToBottom
    }

    /// <summary>
    /// Runs once when a rotation's storyboard has finished.
    /// </summary>
    public delegate void RotationFinishedCallbackDelegate();
}
