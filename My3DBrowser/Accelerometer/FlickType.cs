namespace My3DBrowser.Accelerometer
{
    /// <summary>
    /// State of the flick detector: Idle while the device is still, else the flick's direction.
    /// </summary>
    public enum FlickType
    {
        Idle,
        Up,
        Down,
        Left,
        Right,
        Undefined
    }
}
