/// <summary>
/// A panel that handles the back button (Escape on Android); AndroidInputHandler calls Back on the
/// current panel.
/// </summary>
public interface IInputHandler
{
    void Back();
}
