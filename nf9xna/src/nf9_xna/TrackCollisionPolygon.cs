/*
 * Stores a convex polygon as integer x, y, z vertices and tests it only in the XZ plane, ignoring
 * y. The constructor allocates zeroed vertices, the set overloads fill them, and the getters copy
 * them out. Both collision tests walk the edges, build a line for each and pass it to MathExt to
 * classify points. testIntersection tries every edge of both polygons as a separating axis, while
 * isPointWithin checks one point against this polygon's edges.
 */
using System.Linq;

namespace nf9_xna
{
    public class TrackCollisionPolygon
    {
		public const int INTERSECTTEST_NO            = 0;
		public const int INTERSECTTEST_PARALLEL      = 1;
		public const int INTERSECTTEST_YES           = 2;

        /// <summary>
        /// One int[3] per vertex in x, y, z order; the collision tests read only indexes 0 and 2.
        /// </summary>
        int[][] m_vertices;

        public TrackCollisionPolygon(int numVerts)
        {
            // Every vertex starts at 0, 0, 0 until set is called for it.
            m_vertices = new int[numVerts][];
            for (int i = 0; i < m_vertices.Length; i++)
            {
                m_vertices[i] = new int[3];
            }
        }

        public sbyte getVertexCount()
        {
            // The length is cast to sbyte, so the count is right only up to 127 vertices.
            return (sbyte)m_vertices.Length;
        }

        /** This is simply a retrieval of the vertices.*/

        public  void getVertex3D(int whichVert, ref int[] output3DVec) 
        {
            output3DVec[0] = m_vertices[whichVert][0];
            output3DVec[1] = m_vertices[whichVert][1];
            output3DVec[2] = m_vertices[whichVert][2];
        }

        public void getVertex2D(int whichVert, ref int[] output2DVec)
        {
            output2DVec[0] = m_vertices[whichVert][0];
            // Drops y: slot 0 gets x and slot 1 gets z, the plane the collision tests use.
            output2DVec[1] = m_vertices[whichVert][2];
        }
        
        public int getVertexX(int whichVertex)
        {
            return m_vertices[whichVertex][0];
        }

        public int getVertexY(int whichVertex)
        {
            return m_vertices[whichVertex][1];
        }

        public int getVertexZ(int whichVertex)
        {
            return m_vertices[whichVertex][2];
        }

		public int[][] getVertices()
		{
			// Returns the polygon's own array, so writes through it change the polygon.
			return m_vertices;
		}

        // temporary vectors used for XZ operations, so that allocations are not necessary
        //  every time a function is called.
        static int[] temp2DVec1 = new int[2];
        /// <summary>
        /// Shared static scratch vectors: each edge in testIntersection overwrites both, first with
        /// the edge vector and its clockwise normal, then with a point on the edge.
        /// </summary>
        static int[] temp2DVec2 = new int[2];
        
        public static bool testIntersection(TrackCollisionPolygon polyA, TrackCollisionPolygon polyB)
        {
            sbyte[] emptyList = null;
            // A null list makes the full overload record no parallel edges.
            return testIntersection(polyA, polyB, ref emptyList);
        }

        /** SAT test which returns whether or not polyA and polyB are intersecting. The
        *  optional polyAEdgeList parameter collects the indexes of all edges of polyA that
        *  are parallel to edges in polyB which is can be used to test for false positives.*/

        public static bool testIntersection(TrackCollisionPolygon polyA, TrackCollisionPolygon polyB, ref sbyte[] polyAEdgeList) 
        {
            int[][] verticesA = polyA.m_vertices;
            int[][] verticesB = polyB.m_vertices;

            int i = 0, j = 0, count = 0;
            // j trails i by one and starts at the last vertex, so the closing edge is included:
            // with four vertices the pairs are (0,3), (1,0), (2,1), (3,2).
            for (i = 0, j = verticesA.Length - 1; i < verticesA.Length; j = i++) 
            {
                int[] vertexA = verticesA[i];
                int[] vertexB = verticesA[j];
                
                temp2DVec1[0] = vertexA[0]-vertexB[0];
                temp2DVec1[1] = vertexA[2]-vertexB[2];
                
                MathExt.getLineNormal2DCW( temp2DVec1, temp2DVec2);
                
                // use starting point of line as point within line (doesn't really matter which line point,
                // just need one in there.
                temp2DVec1[0] = vertexA[0];
                temp2DVec1[1] = vertexA[2];
                
                
                // A result of 1 is taken to mean this edge separates the polygons, so the test
                // ends at once with false.
                int side = MathExt.classifyPointsWRTLine(verticesB, temp2DVec2,temp2DVec1);
                
                if (side == 1) 
                {                                 
                    return false;
                } 
                else if (side == 0 && polyAEdgeList != null) 
                {
                    // Records j and writes -1 after it as a terminator, so the list must have one
                    // slot more than the edges recorded; if no edge gives 0 the list is left
                    // unchanged.
                    polyAEdgeList[count++] = (sbyte)j;
                    polyAEdgeList[count] = -1;
                }                
            }
            
            // polyB's edges are checked against polyA's vertices in the same way, but nothing is
            // recorded for them.
            for (i = 0, j = verticesB.Length - 1; i < verticesB.Length; j = i++) 
            {
                int[] vertexA = verticesB[i];
                int[] vertexB = verticesB[j];

                temp2DVec1[0] = vertexA[0]-vertexB[0];
                temp2DVec1[1] = vertexA[2]-vertexB[2];
                
                MathExt.getLineNormal2DCW( temp2DVec1, temp2DVec2);
                
                // use starting point of line as point within line (doesn't really matter which line point,
                // just need one in there.
                temp2DVec1[0] = vertexA[0];
                temp2DVec1[1] = vertexA[2];
                
                if (MathExt.classifyPointsWRTLine(verticesA, temp2DVec2,temp2DVec1) == 1) 
                {                    
                    return false;
                }
            }
            
            // No edge of either polygon separated them, so they are reported as intersecting.
            return true;
        }

        /** Multivex tests whether a point is within this convex polygon by comparing
        it to the normals of the edges of this polygon. If a point is within all lines
        that make up this polygon then the point is within it.*/
        public bool isPointWithin(int x, int z)
        {
            // Allocated on each call rather than taken from the shared static vectors.
            int[] edgeVec = new int[2];
            int[] vertexVec = new int[2];

            for (int i = 0; i < m_vertices.Length; i++)
            {
                // p is the next vertex, wrapping from the last back to 0 to close the polygon.
                int p = i + 1;

                if (p == m_vertices.Length)
                {
                    p = 0;
                }

                // compute line-vec from edge
                edgeVec[0] = m_vertices[i][0] - m_vertices[p][0];
                // edgeVec holds the XZ edge vector from vertex p to vertex i, not a normal from
                // getLineNormal2DCW.
                edgeVec[1] = m_vertices[i][2] - m_vertices[p][2];

                // get any point of this edge
                vertexVec[0] = m_vertices[p][0];
                vertexVec[1] = m_vertices[p][2];

                // One edge giving 1 puts the point outside; the method returns true only if no
                // edge does.
                if (MathExt.classifyPointWRTLine(x, z, edgeVec, vertexVec) == 1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets y to 0.
        /// </summary>
        public void set(int whichVert, int x, int z)
        {
            set(whichVert, x, 0, z);
        }

        public void set(int whichVert, int x, int y, int z)
        {
            m_vertices[whichVert][0] = x;
            m_vertices[whichVert][1] = y;
            m_vertices[whichVert][2] = z;
        }

        public void set(int whichVert, ref int[] vertex)
        {
            set(whichVert, vertex[0], vertex[1], vertex[2]);
        }

    }
}
