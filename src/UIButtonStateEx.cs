/// <summary>
/// Button state whose Press is also read back.
/// </summary>
public class UIButtonStateEx : UIButtonState
{
}
