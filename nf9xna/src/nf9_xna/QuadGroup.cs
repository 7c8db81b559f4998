/*
 * Record for one group in a flat array that describes a scene hierarchy: a parent reference, a
 * visibility flag and start/count ranges for child groups and child meshes.
 */
using m3g;

namespace nf9_xna
{
    public class QuadGroup
    {
	    //indices of this group in the data array
	    //each group stores the IDs (NOT THE ARRAY INDICES)
	    //of its parent and children
	    public int parentIndex;

	    //visibility. Init Visible is most commonly used, (Set in 3DS max)
	    //InitInvisible is set for objects you only see in certin cases, such
	    //as a trark position blocker. That being said, the default should be visible
	    public bool initVisible; 
	    //the index in the data array of the Group's first child group
	    public int childGroupStart;
	    //the number of child groups
	    public int childGroupNum;

	    //the index in the data array of the Mesh's first child mesh
	    public int childMeshStart;	
	    //the number of child meshes
	    public int childMeshNum;

        /// <summary>
        /// The m3g Group this record describes; null until it is assigned.
        /// </summary>
        public Group group;

        public QuadGroup()
	    {
            group=null;
		    // -1 is the default until a parent is set.
		    parentIndex = -1;
		    initVisible = true;
		    // A start of 0 with a count of 0 gives an empty child range.
		    childGroupStart=0;
		    childGroupNum=0;
		    childMeshStart=0;
		    childMeshNum=0;
	    }
    };
}
