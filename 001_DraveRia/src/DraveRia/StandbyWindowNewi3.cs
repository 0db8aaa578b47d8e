namespace DraveRia
{
    /// <summary>
    /// The standby window InitWindow opens when Functions.ini sets [Functions] Newi3Standby=1.
    /// It is the StandbyWindow with its layout; the callers use only what StandbyWindow has, and
    /// the static address and router it shows are shared with it.
    /// </summary>
    public class StandbyWindowNewi3 : StandbyWindow
    {
    }
}
