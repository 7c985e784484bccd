// Stand-in for the engine's Canvas: its scale factor is kept, nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Canvas()
        {
            scaleFactor = 1f;
        }

        public float scaleFactor { get; set; }
    }
}
