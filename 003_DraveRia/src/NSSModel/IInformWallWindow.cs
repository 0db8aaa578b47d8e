/*
 * Window contract that exposes an IInformWall, Show and Hide returning bool, and an active flag.
 */
using PeerMedia;

namespace NSSModel
{
    public interface IInformWallWindow
    {
        IInformWall GetIInformWall();
        bool Show();
        bool Hide();
        bool isActive { get; }
    }
}
