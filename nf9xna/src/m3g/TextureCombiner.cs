/*
 * An M3G object that holds no data; its only behaviour is returning its class ID constant through
 * getM3GUniqueClassID.
 */
namespace m3g
{
    public class TextureCombiner : Object3D
    {

        /**
         * Unique ID in the M3G format for this object type.
         */
        public const int M3G_UNIQUE_CLASS_ID = 35;

        /**
         * Construct an empty TextureCombiner.
         */
        public TextureCombiner(){}

        /**
         * {@inheritDoc}
         */
        public override int getM3GUniqueClassID() { return M3G_UNIQUE_CLASS_ID; }
    }
}
