/// <summary>
/// Click event data: controller index, flags and touchpad X/Y, plus its handler delegate.
/// </summary>
public struct ClickedEventArgs
{
    public uint controllerIndex;
    public uint flags;
    public float padX;
    public float padY;
}

public delegate void ClickedEventHandler(object sender, ClickedEventArgs e);
