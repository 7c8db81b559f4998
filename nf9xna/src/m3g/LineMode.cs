/*
 * An empty Object3D subclass with only a default constructor.
 */
namespace m3g
{
    public class LineMode : Object3D
    {
        public LineMode()
        {
        }
    }
}
