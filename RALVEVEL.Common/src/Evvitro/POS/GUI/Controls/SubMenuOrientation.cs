namespace Evvitro.POS.GUI.Controls
{
    /// <summary>
    /// Edge of the sub menu that shows its marker.
    /// </summary>
    public enum SubMenuOrientation
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
