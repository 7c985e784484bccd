namespace Solrelix
{
    /// <summary>
    /// Interface for anything that reports its grid position as a GLib.Vector2i.
    /// </summary>
    public interface GridObject
    {
        GLib.Vector2i GetGridPosition();
    }
}
