/*
 * Standby window contract: Show and Hide return bool, and isActive reports the active state.
 */
namespace NSSModel
{
    public interface IStandbyWindow
    {
        bool Show();
        bool Hide();
        bool isActive { get; }
    }
}
