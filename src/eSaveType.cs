/// <summary>
/// Save format choices: vrx and webvr.
/// </summary>
public enum eSaveType
{
    vrx,
    webvr
}
