namespace pure.utils.input
{
    /// <summary>
    /// Marks an on-screen control that steers like a joystick.
    /// </summary>
    public interface IJoystick
    {
    }
}
