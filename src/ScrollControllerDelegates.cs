/// <summary>
/// Scroll-controller hooks that convert between float values and text through out parameters and
/// report success as a bool. Others validate characters or text, handle entering and leaving with
/// the text passed by ref, and report value changes. IsValidDelegate can also change the cursor
/// position by ref.
/// </summary>
public delegate bool ConvertToScrollTextDelegate(float scrollValue, out string scrollText);

public delegate bool ConvertToScrollValueDelegate(string scrollText, out float scrollValue);

public delegate bool EnterControllerDelegate(ref string scrollText);

public delegate bool IsCharValidDelegate(char addedChar, string scrollText);

public delegate bool IsValidDelegate(ref string scrollText, ref int corsurPosition);

public delegate bool LeaveControllerDelegate(ref string scrollText);

public delegate bool LeaveScrollControllerDelegate(ref string scrollText);

public delegate void ScrollValueCallbackDelegate(float scrollValue);

public delegate void ValueChangedDelegate(string scrollText);
