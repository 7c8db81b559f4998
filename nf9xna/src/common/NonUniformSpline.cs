/*
 * Builds a smooth curve through 16.16 fixed-point 3D points, which can be open or closed into a
 * loop. It lets callers place trackers on the curve by distance along it. addNode appends points
 * and adds up segment lengths, and buildSpline must run after the last node to compute each node's
 * direction and the closing length. A position query finds the segment by walking the lengths,
 * turns the leftover distance into a 0..1 parameter and evaluates a cubic Hermite. Trackers store
 * only a distance and recompute position and tangent when read. Several queries share scratch
 * vectors, so later calls overwrite earlier results.
 */
using System;
using midp;
namespace common
{
public class NonUniformSpline
{
	/// <summary>
	/// Number of tracker slots; startTracking hands them out in order and never reuses one.
	/// </summary>
	public const int MAX_TRACKING = 40;
	/// <summary>
	/// Node capacity; the position and velocity arrays hold three ints per node, hence 1500
	/// entries.
	/// </summary>
	private const int MAX_NODES = 500;
	private const int IDX_X = 0;
	private const int IDX_Y = 1;
	private const int IDX_Z = 2;
	private const int IDX_SIZE = 3;
	private const sbyte TRACKING_NEEDSUPDATE = 1;
	private const int H00 = 2;
	private const int H01 = -2;
	private const int H10 = -3;
	private const int H11 = 3;
	private const int H12 = -2;
	private const int HD10 = 6;
	private const int HD11 = -6;
	private const int HD12 = 3;
	private const int HD13 = 3;
	private const int HD20 = -6;
	private const int HD21 = 6;
	private const int HD22 = -4;
	private const int HD23 = -2;
	private int[] m_nodePositionF;
	private int[] m_nodeVelocityF;
	private int[] m_nodeScaledVelocityF;
	/// <summary>
	/// Length of the segment leaving each node. It is stored at the earlier node's index when the
	/// following node is added, and buildSpline fills the last node's entry only when the ends are
	/// joined.
	/// </summary>
	private int[] m_nodeDistanceF;
	/// <summary>
	/// Reciprocal of each segment length, with 65536 standing for one, used to turn a distance into
	/// the segment's 0..1 parameter; it is zero for a zero-length segment.
	/// </summary>
	private int[] m_nodeDistanceInvF;
	/// <summary>
	/// Distance along the curve from node 0 to each node, so node 0's entry is always 0.
	/// </summary>
	private int[] m_nodeFullDistanceF;
	private sbyte[] m_nodeCornerRating;
	private short[] m_nodeFlags;
	private int[] m_nodeLightingFlags;
	private sbyte[] m_nodeSection;
	/// <summary>
	/// Total curve length; it includes the closing segment only after buildSpline runs with
	/// joinEnds.
	/// </summary>
	private int m_maxDistanceF;
	private int m_maxDistanceInvF;
	private int m_nodeCount;
	/// <summary>
	/// Per-tracker state indexed by the id from startTracking; positions, tangents and flags are a
	/// cache derived from the distance.
	/// </summary>
	private int[] m_trackingNodes;
	private int[] m_trackingDistancesF;
	private int[][] m_trackingPositionsF;
	private int[][] m_trackingTangentsF;
	private int[][] m_trackingBiNormalsF;
	private sbyte[] m_trackingFlags;
	private int m_trackingCount;
	/// <summary>
	/// Scratch vectors shared by getPositionAndTangent and coordWorldToSpline; any call overwrites
	/// what an earlier one left in them.
	/// </summary>
	private int[] m_tempVec3_1;
	private int[] m_tempVec3_2;
	private int[] m_tempVec3_3;
	private int[] m_tempVec3_4;
	private int[] m_tempVec3_5;
	private int[] m_tempVec3_6;
	public NonUniformSpline()
	{
		m_nodePositionF = new int[1500];
		m_nodeVelocityF = new int[1500];
		m_nodeScaledVelocityF = new int[1500];
		m_nodeDistanceF = new int[MAX_NODES];
		m_nodeDistanceInvF = new int[MAX_NODES];
		m_nodeFullDistanceF = new int[MAX_NODES];
		m_nodeCornerRating = new sbyte[MAX_NODES];
		m_nodeFlags = new short[MAX_NODES];
		m_nodeLightingFlags = new int[MAX_NODES];
		m_nodeSection = new sbyte[MAX_NODES];
		m_maxDistanceF = 0;
		m_maxDistanceInvF = 0;
		m_nodeCount = 0;
		m_trackingNodes = new int[MAX_TRACKING];
		m_trackingDistancesF = new int[MAX_TRACKING];
		m_trackingPositionsF = new int[MAX_TRACKING][];
		var positionCount = m_trackingPositionsF.Length;
		for (var p = 0; p < positionCount; p++)
		{
			m_trackingPositionsF[p] = new int[3];
		}
		m_trackingTangentsF = new int[MAX_TRACKING][];
		var tangentCount = m_trackingTangentsF.Length;
		for (var t = 0; t < tangentCount; t++)
		{
			m_trackingTangentsF[t] = new int[3];
		}
		m_trackingBiNormalsF = new int[MAX_TRACKING][];
		var biNormalCount = m_trackingBiNormalsF.Length;
		for (var b = 0; b < biNormalCount; b++)
		{
			m_trackingBiNormalsF[b] = new int[3];
		}
		m_trackingFlags = new sbyte[MAX_TRACKING];
		m_trackingCount = 0;
		m_tempVec3_1 = new int[3];
		m_tempVec3_2 = new int[3];
		m_tempVec3_3 = new int[3];
		m_tempVec3_4 = new int[3];
		m_tempVec3_5 = new int[3];
		m_tempVec3_6 = new int[3];
	}
	public void clear()
	{
	}
	/// <summary>
	/// Appends a node and measures the gap from the previous node. That gap goes in the previous
	/// node's slot, so the new node's length stays unset until another node or buildSpline fills
	/// it. Example: nodes at x 0, 3 and 7 give lengths 3 and 4 and cumulative distances 0, 3 and 7.
	/// </summary>
	public void addNode(int x, int y, int z, int cornerRating, int flags, int lightingFlags, int section)
	{
		var nodePosition = m_nodePositionF;
		var nodeDistance = m_nodeDistanceF;
		var nodeDistanceInv = m_nodeDistanceInvF;
		// The first node starts the running total at zero; each later node adds the gap from its
		// predecessor.
		if (m_nodeCount == 0)
		{
			m_maxDistanceF = 0;
		}
		else
		{
			var i = m_nodeCount - 1;
			var i3 = i * 3;
			var offset = new int[3];
			offset[0] = nodePosition[i3] - x;
			offset[1] = nodePosition[i3 + 1] - y;
			offset[2] = nodePosition[i3 + 2] - z;
			var lengthF = MathExt.Fsqrt(MathExt.Fmag3Sqr(offset));
			nodeDistance[i] = lengthF;
			// A node that coincides with the previous one gives a zero-length segment, and its
			// inverse is set to zero instead of dividing by zero.
			nodeDistanceInv[i] = lengthF == 0 ? 0 : MathExt.Fdiv(G.FX_BASE_F, lengthF);
			m_maxDistanceF += lengthF;
		}
		var node = m_nodeCount;
		var node3 = node * 3;
		nodePosition[node3] = x;
		nodePosition[node3 + 1] = y;
		nodePosition[node3 + 2] = z;
		m_nodeCornerRating[node] = (sbyte)cornerRating;
		m_nodeFlags[node] = (short)flags;
		m_nodeLightingFlags[node] = lightingFlags;
		m_nodeSection[node] = (sbyte)section;
		m_nodeFullDistanceF[node] = m_maxDistanceF;
		m_nodeCount++;
	}
	/// <summary>
	/// Gives each node a direction: the normalised difference of the unit vectors towards its next
	/// and previous nodes. That direction is then scaled by the node's outgoing segment length to
	/// serve as a Hermite tangent. This must run once after all nodes are added and before any
	/// position query. It expects at least two nodes, since the loop stops only when the index
	/// wraps back to 1.
	/// </summary>
	public void buildSpline(bool joinEnds)
	{
		var nodePosition = m_nodePositionF;
		var nodeVelocity = m_nodeVelocityF;
		var nodeScaledVelocity = m_nodeScaledVelocityF;
		var toNext = new int[3];
		var toPrev = new int[3];
		var vel = new int[3];
		var start_i = 1;
		// The walk starts at node 1 and wraps, so node 0 is handled last and every node exactly
		// once.
		do
		{
			var next = (start_i + 1) % m_nodeCount;
			var prev = (start_i - 1 + m_nodeCount) % m_nodeCount;
			var s3 = start_i * 3;
			var n3 = next * 3;
			var p3 = prev * 3;
			// On an open curve the last node has no next neighbour and node 0 has no previous one.
			// The missing side counts as zero, so an end direction points straight along its
			// single segment.
			if (joinEnds || start_i != m_nodeCount - 1)
			{
				toNext[0] = nodePosition[n3] - nodePosition[s3];
				toNext[1] = nodePosition[n3 + 1] - nodePosition[s3 + 1];
				toNext[2] = nodePosition[n3 + 2] - nodePosition[s3 + 2];
				MathExt.normalise3(toNext);
			}
			else
			{
				toNext[0] = 0;
				toNext[1] = 0;
				toNext[2] = 0;
			}
			if (joinEnds || start_i != 0)
			{
				toPrev[0] = nodePosition[p3] - nodePosition[s3];
				toPrev[1] = nodePosition[p3 + 1] - nodePosition[s3 + 1];
				toPrev[2] = nodePosition[p3 + 2] - nodePosition[s3 + 2];
				MathExt.normalise3(toPrev);
			}
			else
			{
				toPrev[0] = 0;
				toPrev[1] = 0;
				toPrev[2] = 0;
			}
			// Subtracting the vector to the previous node from the vector to the next node gives a
			// direction across the corner. Example: next along +x and previous along -z gives
			// (1,0,1) before normalising.
			vel[0] = toNext[0] - toPrev[0];
			vel[1] = toNext[1] - toPrev[1];
			vel[2] = toNext[2] - toPrev[2];
			MathExt.normalise3(vel);
			Array.Copy(vel, 0, nodeVelocity, s3, 3);
			start_i = (start_i + 1) % m_nodeCount;
		}
		while (start_i != 1);
		// Joining adds the segment from the last node back to node 0, so both the curve and its
		// total length close the loop.
		if (joinEnds)
		{
			var i = m_nodeCount - 1;
			var i3 = i * 3;
			toNext[0] = nodePosition[0] - nodePosition[i3];
			toNext[1] = nodePosition[1] - nodePosition[i3 + 1];
			toNext[2] = nodePosition[2] - nodePosition[i3 + 2];
			var lengthF = MathExt.Fsqrt(MathExt.Fmag3Sqr(toNext));
			m_nodeDistanceF[i] = lengthF;
			m_nodeDistanceInvF[i] = lengthF == 0 ? 0 : MathExt.Fdiv(G.FX_BASE_F, lengthF);
			m_maxDistanceF += lengthF;
		}
		m_maxDistanceInvF = m_maxDistanceF == 0 ? 0 : MathExt.Fdiv(G.FX_BASE_F, m_maxDistanceF);
		for (var k = 0; k < m_nodeCount; k++)
		{
			var k3 = k * 3;
			// Unless the ends are joined, the last node's segment length is still zero, so its
			// scaled velocity is zero.
			var dist = m_nodeDistanceF[k];
			nodeScaledVelocity[k3] = MathExt.Fmul(nodeVelocity[k3], dist);
			nodeScaledVelocity[k3 + 1] = MathExt.Fmul(nodeVelocity[k3 + 1], dist);
			nodeScaledVelocity[k3 + 2] = MathExt.Fmul(nodeVelocity[k3 + 2], dist);
		}
	}
	public int getMaxDistance()
	{
		return m_maxDistanceF;
	}
	public int getMaxDistanceInv()
	{
		return m_maxDistanceInvF;
	}
	public int getNodeCount()
	{
		return m_nodeCount;
	}
	public int getDistanceAtNode(int node)
	{
		return m_nodeFullDistanceF[node];
	}
	/// <summary>
	/// Returns the cumulative distance of the first node tagged with the section, or 0 when no node
	/// is.
	/// </summary>
	public int getDistanceAtSection(int section)
	{
		var n = m_nodeCount;
		for (var i = 0; i < n; i++)
		{
			if (m_nodeSection[i] == section)
			{
				return m_nodeFullDistanceF[i];
			}
		}
		return 0;
	}
	/// <summary>
	/// Sums the outgoing segment lengths of all nodes in the section, so the section's span runs up
	/// to the first node of the following section.
	/// </summary>
	public int getDistanceOfSection(int section)
	{
		var result = 0;
		var n = m_nodeCount;
		for (var i = 0; i < n; i++)
		{
			if (m_nodeSection[i] == section)
			{
				result += m_nodeDistanceF[i];
			}
		}
		return result;
	}
	public int getNodeCornerRating(int node)
	{
		return m_nodeCornerRating[node];
	}
	public int getNodeFlags(int node)
	{
		return m_nodeFlags[node];
	}
	public int getNodeLightingFlags(int node)
	{
		return m_nodeLightingFlags[node];
	}
	public int getSectionAtNode(int node)
	{
		return m_nodeSection[node];
	}
	/// <summary>
	/// Takes the last node's section plus one, which relies on sections being numbered from 0 with
	/// the highest one on the last node.
	/// </summary>
	public int getNumSections()
	{
		return m_nodeSection[m_nodeCount - 1] + 1;
	}
	/// <summary>
	/// Hands out the next slot and zeroes it; marking it for update makes the first read compute
	/// the position at distance 0.
	/// </summary>
	public int startTracking()
	{
		var result = m_trackingCount++;
		m_trackingNodes[result] = 0;
		m_trackingDistancesF[result] = 0;
		m_trackingPositionsF[result][0] = 0;
		m_trackingPositionsF[result][1] = 0;
		m_trackingPositionsF[result][2] = 0;
		m_trackingTangentsF[result][0] = 0;
		m_trackingTangentsF[result][1] = 0;
		m_trackingTangentsF[result][2] = 0;
		m_trackingBiNormalsF[result][0] = 0;
		m_trackingBiNormalsF[result][1] = 0;
		m_trackingBiNormalsF[result][2] = 0;
		m_trackingFlags[result] = TRACKING_NEEDSUPDATE;
		return result;
	}
	public int getTrackingNode(int id)
	{
		cacheTracking(id);
		return m_trackingNodes[id];
	}
	/// <summary>
	/// Marks the cache stale only when the wrapped distance really changes, so repeated calls with
	/// the same value cost no curve evaluation.
	/// </summary>
	public void setTrackingDistance(int id, int distanceFConst)
	{
		var newDistF = normaliseDistance(distanceFConst);
		if (m_trackingDistancesF[id] != newDistF)
		{
			m_trackingDistancesF[id] = newDistF;
			m_trackingFlags[id] |= TRACKING_NEEDSUPDATE;
		}
	}
	/// <summary>
	/// Wraps by at most one lap. With a total of 1000, 1200 becomes 200, -100 becomes 900 and 2500
	/// comes out as 1500. A value equal to the total stays as it is.
	/// </summary>
	public int normaliseDistance(int distanceFConst)
	{
		var distanceF = distanceFConst;
		if (distanceF > m_maxDistanceF)
		{
			distanceF -= m_maxDistanceF;
		}
		if (distanceF < 0)
		{
			distanceF += m_maxDistanceF;
		}
		return distanceF;
	}
	public int getTrackingDistance(int id)
	{
		return m_trackingDistancesF[id];
	}
	public int[] getTrackingPosition(int id)
	{
		cacheTracking(id);
		return m_trackingPositionsF[id];
	}
	public int[] getTrackingTangent(int id)
	{
		cacheTracking(id);
		return m_trackingTangentsF[id];
	}
	public int[] getTrackingBiNormal(int id)
	{
		cacheTracking(id);
		return m_trackingBiNormalsF[id];
	}
	/// <summary>
	/// Signed gap from id1 forward to id2, taking the shorter way round. With a total of 1000, id1
	/// at 900 and id2 at 100 gives -800, which is below -500, so adding 1000 gives 200. Unary minus
	/// binds before the shift, so the lower bound is half the total, negated.
	/// </summary>
	public int getTrackingRelativeDistance(int id1, int id2)
	{
		var dist1 = m_trackingDistancesF[id1];
		var dist2 = m_trackingDistancesF[id2];
		var result = dist2 - dist1;
		if (result > m_maxDistanceF >> 1)
		{
			result -= m_maxDistanceF;
		}
		else
		{
			if (result < -m_maxDistanceF >> 1)
			{
				result += m_maxDistanceF;
			}
		}
		return result;
	}
	public void updateTracking(int id, int distanceDeltaF)
	{
		setTrackingDistance(id, m_trackingDistancesF[id] + distanceDeltaF);
	}
	/// <summary>
	/// Recomputes only when flagged. The tracker's own arrays are filled in place, so arrays
	/// returned earlier by the getters change along with them.
	/// </summary>
	private void cacheTracking(int id)
	{
		if ((m_trackingFlags[id] & TRACKING_NEEDSUPDATE) != 0)
		{
			int[] biNormal = null;
			m_trackingNodes[id] = getPositionAndTangent(m_trackingDistancesF[id], ref m_trackingPositionsF[id], ref m_trackingTangentsF[id], ref biNormal);
			m_trackingFlags[id] &= unchecked((sbyte)~TRACKING_NEEDSUPDATE);
		}
	}
	/// <summary>
	/// Maps a world XZ point near the given section to curve coordinates: result[1] gets the
	/// distance along the curve and result[0] the signed sideways distance in the XZ plane. The
	/// search covers the span from the section's first node to the next section's first node. When
	/// the next section starts at distance 0, as on the wrap back to section 0, the span ends at
	/// the full length.
	/// </summary>
	public void coordWorldToSpline(ref int[] result, int worldXF, int worldZF, int section)
	{
		var nextSection = section + 1;
		var numSec = getNumSections();
		if (nextSection >= numSec)
		{
			nextSection -= numSec;
		}
		var d1 = getDistanceAtSection(section);
		var d2 = getDistanceAtSection(nextSection);
		if (d2 == 0)
		{
			d2 = m_maxDistanceF;
		}
		var p1 = m_tempVec3_5;
		var p2 = m_tempVec3_6;
		int[] unused = null;
		int distSq1;
		int distSq2;
		int newD;
		// Each pass compares squared XZ distances, ignoring height, and moves whichever end is
		// farther from the point to the midpoint. It stops once the ends are within 655 units.
		do
		{
			getPositionAndTangent(d1, ref p1, ref unused, ref unused);
			getPositionAndTangent(d2, ref p2, ref unused, ref unused);
			distSq1 = MathExt.Fmag2Sqr(p1[0] - worldXF, p1[2] - worldZF);
			distSq2 = MathExt.Fmag2Sqr(p2[0] - worldXF, p2[2] - worldZF);
			newD = d2 + d1 >> 1;
			if (distSq1 < distSq2)
			{
				d2 = newD;
			}
			else
			{
				d1 = newD;
			}
		}
		while (midp.Math.abs(d1 - d2) > 655);
		var midDistance = d2 + d1 >> 1;
		result[1] = midDistance;
		// p2 is reused here to receive the tangent at the final distance.
		getPositionAndTangent(midDistance, ref p1, ref p2, ref unused);
		var worldOffsX = p1[0] - worldXF;
		var worldOffsZ = p1[2] - worldZF;
		var coordX = MathExt.Fmag2(worldOffsX, worldOffsZ);
		// 2D cross product of the offset (curve point minus world point) with the tangent in XZ.
		// Its sign gives the side of the curve the point lies on, and the sideways distance takes
		// that sign.
		var cross = MathExt.Fmul(worldOffsX, p2[2]) - MathExt.Fmul(worldOffsZ, p2[0]);
		if (cross < 0)
		{
			coordX = -coordX;
		}
		result[0] = coordX;
	}
	/// <summary>
	/// Walks the segments from node 0, wrapping, until the running total plus the next segment
	/// reaches the distance. With lengths 10, 20 and 30, a distance of 25 stops at node 1 because
	/// 10+20 is not below 25. A distance of exactly 10 stays at node 0 with the parameter at its
	/// end.
	/// </summary>
	public int getNodeAtDistance(int distanceF)
	{
		var nodeDistance = m_nodeDistanceF;
		var d1 = 0;
		var i = 0;
		while (d1 + nodeDistance[i] < distanceF)
		{
			d1 += nodeDistance[i];
			if (++i == m_nodeCount)
			{
				i = 0;
			}
		}
		return i;
	}
	public void getNodePosition(int node, ref int[] posOutputVec3)
	{
		var node3 = node * 3;
		Array.Copy(m_nodePositionF, node3, posOutputVec3, 0, 3);
	}
	/// <summary>
	/// Returns the segment's first node and fills whichever of the position and tangent outputs are
	/// non-null. The parameter is the distance into the segment times its inverse length. Example:
	/// 5 into a segment of length 20 gives 16384, a quarter.
	/// </summary>
	public int getPositionAndTangent(int distanceF, ref int[] posOutputVec3, ref int[] tangentOutputVec3, ref int[] biNormalOutputVec3)
	{
		var node = getNodeAtDistance(distanceF);
		var nextNode = node + 1 >= m_nodeCount ? 0 : node + 1;
		var node3 = node * 3;
		var nextNode3 = nextNode * 3;
		var time = distanceF - m_nodeFullDistanceF[node];
		time = MathExt.Fmul(time, m_nodeDistanceInvF[node]);
		var nodeVelocity = m_nodeVelocityF;
		var endVel = m_tempVec3_1;
		var startPos = m_tempVec3_2;
		var endPos = m_tempVec3_3;
		var startVel = m_tempVec3_4;
		var distFP = m_nodeDistanceF[node];
		// The next node's unit direction, scaled by this segment's length, becomes the cubic's end
		// tangent, endVel. The node's own scaled velocity, startVel, is the start tangent.
		endVel[0] = MathExt.Fmul(nodeVelocity[nextNode3], distFP);
		endVel[1] = MathExt.Fmul(nodeVelocity[nextNode3 + 1], distFP);
		endVel[2] = MathExt.Fmul(nodeVelocity[nextNode3 + 2], distFP);
		Array.Copy(m_nodePositionF, nextNode3, endPos, 0, 3);
		Array.Copy(m_nodePositionF, node3, startPos, 0, 3);
		Array.Copy(m_nodeScaledVelocityF, node3, startVel, 0, 3);
		if (posOutputVec3 != null)
		{
			getPositionOnCubic(ref startPos, ref startVel, ref endPos, ref endVel, time, ref posOutputVec3);
		}
		if (tangentOutputVec3 != null)
		{
			getTangentOnCubic(ref startPos, ref startVel, ref endPos, ref endVel, time, ref tangentOutputVec3);
		}
		return node;
	}
	/// <summary>
	/// Evaluates the Hermite cubic p0 + m0 t + (-3p0 + 3p1 - 2m0 - m1) t² + (2p0 - 2p1 + m0 + m1)
	/// t³ with t in 16.16. Products are taken as long and shifted right by 16 once, keeping the
	/// fraction without overflowing int. At t = 65536 the terms add up to p1 - p0, so the output
	/// lands on endPos.
	/// </summary>
	private void getPositionOnCubic(ref int[] startPos, ref int[] startVel, ref int[] endPos, ref int[] endVel, int time, ref int[] outputVec3)
	{
		var startPosX = startPos[0];
		var startPosY = startPos[1];
		var startPosZ = startPos[2];
		var startVelX = startVel[0];
		var startVelY = startVel[1];
		var startVelZ = startVel[2];
		var endPosX = endPos[0];
		var endPosY = endPos[1];
		var endPosZ = endPos[2];
		var endVelX = endVel[0];
		var endVelY = endVel[1];
		var endVelZ = endVel[2];
		var cubicX = 2 * startPosX + -2 * endPosX + startVelX + endVelX;
		var cubicY = 2 * startPosY + -2 * endPosY + startVelY + endVelY;
		var cubicZ = 2 * startPosZ + -2 * endPosZ + startVelZ + endVelZ;
		var squareX = -3 * startPosX + 3 * endPosX + -2 * startVelX - endVelX;
		var squareY = -3 * startPosY + 3 * endPosY + -2 * startVelY - endVelY;
		var squareZ = -3 * startPosZ + 3 * endPosZ + -2 * startVelZ - endVelZ;
		long time2 = MathExt.Fmul(time, time);
		long time3 = MathExt.Fmul(time, (int)time2);
		long time1 = time;
		outputVec3[0] = (int)(time3 * cubicX + time2 * squareX + time1 * startVelX >> 16) + startPosX;
		outputVec3[1] = (int)(time3 * cubicY + time2 * squareY + time1 * startVelY >> 16) + startPosY;
		outputVec3[2] = (int)(time3 * cubicZ + time2 * squareZ + time1 * startVelZ >> 16) + startPosZ;
	}
	/// <summary>
	/// Evaluates the derivative of the same cubic, 3a t² + 2b t + m0, with the factors 3 and 2
	/// folded into the coefficients. The result is not normalised and is scaled by the segment
	/// length; at t = 0 it equals the start tangent.
	/// </summary>
	private void getTangentOnCubic(ref int[] startPos, ref int[] startVel, ref int[] endPos, ref int[] endVel, int time, ref int[] outputVec3)
	{
		var startPosX = startPos[0];
		var startPosY = startPos[1];
		var startPosZ = startPos[2];
		var startVelX = startVel[0];
		var startVelY = startVel[1];
		var startVelZ = startVel[2];
		var endPosX = endPos[0];
		var endPosY = endPos[1];
		var endPosZ = endPos[2];
		var endVelX = endVel[0];
		var endVelY = endVel[1];
		var endVelZ = endVel[2];
		var squareX = 6 * startPosX + -6 * endPosX + 3 * startVelX + 3 * endVelX;
		var squareY = 6 * startPosY + -6 * endPosY + 3 * startVelY + 3 * endVelY;
		var squareZ = 6 * startPosZ + -6 * endPosZ + 3 * startVelZ + 3 * endVelZ;
		var linearX = -6 * startPosX + 6 * endPosX + -4 * startVelX + -2 * endVelX;
		var linearY = -6 * startPosY + 6 * endPosY + -4 * startVelY + -2 * endVelY;
		var linearZ = -6 * startPosZ + 6 * endPosZ + -4 * startVelZ + -2 * endVelZ;
		long time2 = MathExt.Fmul(time, time);
		long time1 = time;
		outputVec3[0] = (int)(time2 * squareX + time1 * linearX >> 16) + startVelX;
		outputVec3[1] = (int)(time2 * squareY + time1 * linearY >> 16) + startVelY;
		outputVec3[2] = (int)(time2 * squareZ + time1 * linearZ >> 16) + startVelZ;
	}
}
}
