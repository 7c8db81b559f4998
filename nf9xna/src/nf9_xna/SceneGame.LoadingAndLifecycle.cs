/*
 * Builds, runs and tears down the race scene. loadTrack reads a binary track file in a fixed
 * order: it places duplicated meshes for each section in the scene graph, feeds the transformed
 * spline nodes into m_trackRailSpline, and stores per-section bounds and parallel arrays of track
 * object references. loadCarModels must run after it, because it builds attacker models from
 * m_objectRefTypes. setCarParameters derives per-gear rev tables, and pause, resume and end handle
 * the lifecycle. update dispatches each frame by pending fade, then menu state, then game state,
 * and acts on the gamepad Back button when it is released.
 */
using System;
using common;
using m3g;
using midp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace nf9_xna
{
	public partial class SceneGame : Scene
	{
		/// <summary>
		/// Clears the rail spline first so it holds only this track's nodes. It then loads the
		/// environment's textures and M3G world, and parses the track stream strictly in sequence:
		/// section count, the section records with their mesh lists, then the object count and
		/// object records. Any change to the read order must match the file layout.
		/// </summary>
		private void loadTrack(int resID, int environmentID)
		{
			AppEngine appEngine = m_engine;
			ResourceManager resourceManager = appEngine.getResourceManager();

			m_trackRailSpline.clear();

			Image2D[] textures = null;
			// The environment ID picks one texture list from LOAD_TRACK_ARRAYS to pass to
			// loadM3GFile. Any ID not listed leaves textures null.
			switch (environmentID)
			{
			case 38:
				{
					textures = new Image2D[LOAD_TRACK_ARRAYS[0].Length];
					for (int i = 0; i < LOAD_TRACK_ARRAYS[0].Length; i++)
					{
						textures[i] = resourceManager.loadImage2D(LOAD_TRACK_ARRAYS[0][i], 0);
					}
					break;
				}
			case 42:
				{
					textures = new Image2D[LOAD_TRACK_ARRAYS[1].Length];
					for (int j = 0; j < LOAD_TRACK_ARRAYS[1].Length; j++)
					{
						textures[j] = resourceManager.loadImage2D(LOAD_TRACK_ARRAYS[1][j], 0);
					}
					break;
				}
			case 59:
				{
					textures = new Image2D[LOAD_TRACK_ARRAYS[2].Length];
					for (int k = 0; k < LOAD_TRACK_ARRAYS[2].Length; k++)
					{
						textures[k] = resourceManager.loadImage2D(LOAD_TRACK_ARRAYS[2][k], 0);
					}
					break;
				}
			case 60:
				{
					textures = new Image2D[LOAD_TRACK_ARRAYS[3].Length];
					for (int l = 0; l < LOAD_TRACK_ARRAYS[3].Length; l++)
					{
						textures[l] = resourceManager.loadImage2D(LOAD_TRACK_ARRAYS[3][l], 0);
					}
					break;
				}
			case 65:
				{
					textures = new Image2D[LOAD_TRACK_ARRAYS[4].Length];
					for (int m = 0; m < LOAD_TRACK_ARRAYS[4].Length; m++)
					{
						textures[m] = resourceManager.loadImage2D(LOAD_TRACK_ARRAYS[4][m], 0);
					}
					break;
				}
			}

			Object3D[] loadedObjects = resourceManager.loadM3GFile(environmentID, textures);
			textures = null;
			World world = null;
			// Takes the first loaded object that casts to a World. Section meshes are later looked
			// up as children of this world by index.
			if (loadedObjects != null)
			{
				for (int n = 0; n < loadedObjects.Length; n++)
				{
					world = World.m3g_cast(loadedObjects[n]);
					if (world != null)
					{
						break;
					}
				}
			}

			InputStream stream = ResourceManager.loadBinaryFile(resID);
			DataInputStream dataInputStream = new DataInputStream(stream);
			// These are shared static scratch buffers, reused for every section and object. Their
			// contents are overwritten on each use and must not be kept.
			int[] tempPoint = s_tempInt4_1;
			int[][] boxCorners = s_tempInt4x4;
			// The count is read as an unsigned byte, so a track has 0 to 255 sections.
			m_numTrackSections = (byte)dataInputStream.readUnsignedByte();
			m_trackGroup = new Group();
			m_trackSectionGroups = new Group[m_numTrackSections];
			m_world.addChild(m_trackGroup);
			m_trackBoundingBoxes = new BoundingRectangle[m_numTrackSections];
			Transform sectionTransform = SceneGame.s_tempTransform;
			for (int section = 0; section < m_numTrackSections; section++)
			{
				// Positions are 16.16 fixed-point values stored as floats; the debug print divides
				// by 65536 to show whole units.
				float sectionX = dataInputStream.readFloat();
				float sectionZ = dataInputStream.readFloat();
				int rotationDegrees = dataInputStream.readShort();
				int sectionFlags = dataInputStream.readShort();
				int lightingFlags = 0;
				// Bit 0 of sectionFlags marks a mirrored section. It negates the X scale below and
				// flips the sign of each corner rating.
				bool mirrored = (sectionFlags & 1) != 0;
				// The looked-up id selects this section's spline nodes and bounding box from
				// getSplineNodes and getSplineBoundingBox.
				int id = ResourceManager.TRACK_SECTION_LOOKUPS[dataInputStream.readUnsignedShort()];
				midp.System.println("section" + section + ": " + sectionX / 65536f + ", " + sectionZ / 65536f + " rot=" + rotationDegrees);
				// The same transform is applied to the section's mesh node, its spline nodes and
				// its bounding-box corners, so geometry, rail and bounds stay aligned.
				sectionTransform.setIdentity();
				sectionTransform.postTranslate(sectionX, 0f, sectionZ);
				if (mirrored)
				{
					// The scale arguments are 16.16 fixed point: 65601/65536 is about 1.001 on X
					// and Z, and 65536 is 1.0 on Y. The mirrored case negates X.
					AppEngine.postScalex(sectionTransform, -65601, 65536, 65601);
				}
				else
				{
					AppEngine.postScalex(sectionTransform, 65601, 65536, 65601);
				}
				// Whole degrees are shifted into 16.16 and negated; the axis (0, 65536, 0) is the
				// unit Y axis.
				AppEngine.postRotatex(sectionTransform, -(rotationDegrees << 16), 0, 65536, 0);
				Group node = new Group();
				node.setTransform(ref sectionTransform);
				// Each section node starts hidden.
				node.setRenderingEnable(false);
				// The unsigned-byte count gives how many (type, index) pairs follow; each pair
				// adds one mesh.
				for (int meshCount = dataInputStream.readUnsignedByte(); meshCount > 0; meshCount--)
				{
					int meshType = ResourceManager.TRACK_SECTION_LOOKUPS[dataInputStream.readShort()];
					int meshIndex = dataInputStream.readUnsignedShort();
					// Each mesh type ORs feature bits into lightingFlags. Those bits are stored on every
					// spline node of the section. Types not listed here add nothing.
					switch (meshType)
					{
						case 0:
							{
								lightingFlags |= 66560;
								break;
							}
						case 3:
							{
								lightingFlags |= 2048;
								break;
							}
						case 24:
							{
								lightingFlags |= 1025;
								break;
							}
						case 38:
							{
								lightingFlags |= 18432;
								break;
							}
						case 48:
							{
								lightingFlags |= 9216;
								break;
							}
						case 51:
							{
								lightingFlags |= 2048;
								break;
							}
						case 54:
							{
								lightingFlags |= 67584;
								break;
							}
						case 61:
							{
								lightingFlags |= 131072;
								break;
							}
						case 68:
							{
								lightingFlags |= 33792;
								break;
							}
						case 92:
						case 207:
						case 237:
						case 248:
						case 503:
						case 515:
						case 523:
							{
								lightingFlags |= 513;
								break;
							}
						case 106:
							{
								lightingFlags |= 69632;
								break;
							}
						case 112:
							{
								lightingFlags |= 136;
								break;
							}
						case 114:
							{
								lightingFlags |= 130;
								break;
							}
						case 116:
							{
								lightingFlags |= 128;
								break;
							}
						case 118:
							{
								lightingFlags |= 144;
								break;
							}
						case 143:
							{
								lightingFlags |= 132;
								break;
							}
						case 145:
							{
								lightingFlags |= 36864;
								break;
							}
						case 159:
							{
								lightingFlags |= 32;
								break;
							}
						case 389:
							{
								lightingFlags |= 264;
								break;
							}
						case 392:
							{
								lightingFlags |= 258;
								break;
							}
						case 394:
							{
								lightingFlags |= 256;
								break;
							}
						case 396:
							{
								lightingFlags |= 272;
								break;
							}
						case 536:
							{
								lightingFlags |= 72;
								break;
							}
						case 539:
							{
								lightingFlags |= 64;
								break;
							}
						case 541:
							{
								lightingFlags |= 80;
								break;
							}
					}
					// meshIndex is a child index into the loaded World. The mesh is duplicated, so the
					// same source mesh can be placed in several sections.
					Group group = (Group)world.getChild(meshIndex);
					// Only the first child of the world's group is duplicated.
					Mesh mesh = (Mesh)group.getChild(0).duplicate();
					Appearance appearance = mesh.getAppearance(0);
					CompositingMode compositingMode = appearance.getCompositingMode();
					// Meshes with blending 65 keep depth testing but stop writing depth and move
					// to layer 10; blending 64 moves to layer 4. Any other mode, or a null
					// compositing mode, keeps the mesh's layer.
					if (compositingMode != null)
					{
						if (compositingMode.getBlending() == 65)
						{
							compositingMode.setDepthTestEnable(true);
							compositingMode.setDepthWriteEnable(false);
							appearance.setLayer(10);
						}
						else if (compositingMode.getBlending() == 64)
						{
							appearance.setLayer(4);
						}
					}
					// 6553/65536 is about 0.1, so the mesh is scaled to a tenth in its section
					// node's space.
					AppEngine.setScalex(mesh, 6553, 6553, 6553);
					AppEngine.helperCommitMesh(mesh);
					node.addChild(mesh);
				}
				m_trackGroup.addChild(node);
				m_trackSectionGroups[section] = node;
				int extraFlags = 0;
				// Each spline node holds x, y, z in slots 0 to 2 and a corner rating in slot 3.
				// Only the position is copied, and w is set to 65536 (1.0) so the transform
				// applies its translation.
				int[][] splineNodes = appEngine.getSplineNodes(id);
				for (int nodeIndex = 0; nodeIndex < splineNodes.Length; nodeIndex++)
				{
					Array.Copy(splineNodes[nodeIndex], 0, tempPoint, 0, 3);
					tempPoint[3] = 65536;
					AppEngine.transformx(sectionTransform, tempPoint);
					int cornerRating = splineNodes[nodeIndex][3];
					// Mirroring swaps left and right, so the corner rating's sign is flipped to
					// match.
					if (mirrored)
					{
						cornerRating = -cornerRating;
					}
					m_trackRailSpline.addNode(tempPoint[0], tempPoint[1], tempPoint[2], cornerRating, sectionFlags | extraFlags, lightingFlags, section);
				}
				// The box holds two X values at [0] and [2] and two Z values at [1] and [3]. All
				// four corner combinations are built and transformed because, after rotation, any
				// corner can be the extreme one. The world rectangle is the min/max over the
				// transformed corners; for example, a 90° turn maps the local X extent onto world
				// Z.
				int[] splineBoundingBox = appEngine.getSplineBoundingBox(id);
				boxCorners[0] = new int[4];
				boxCorners[0][0] = splineBoundingBox[0];
				boxCorners[0][1] = 0;
				boxCorners[0][2] = splineBoundingBox[1];
				boxCorners[0][3] = 65536;
				boxCorners[1] = new int[4];
				boxCorners[1][0] = splineBoundingBox[0];
				boxCorners[1][1] = 0;
				boxCorners[1][2] = splineBoundingBox[3];
				boxCorners[1][3] = 65536;
				boxCorners[2] = new int[4];
				boxCorners[2][0] = splineBoundingBox[2];
				boxCorners[2][1] = 0;
				boxCorners[2][2] = splineBoundingBox[1];
				boxCorners[2][3] = 65536;
				boxCorners[3] = new int[4];
				boxCorners[3][0] = splineBoundingBox[2];
				boxCorners[3][1] = 0;
				boxCorners[3][2] = splineBoundingBox[3];
				boxCorners[3][3] = 65536;
				AppEngine.transformx(sectionTransform, boxCorners[0]);
				AppEngine.transformx(sectionTransform, boxCorners[1]);
				AppEngine.transformx(sectionTransform, boxCorners[2]);
				AppEngine.transformx(sectionTransform, boxCorners[3]);
				m_trackBoundingBoxes[section] = new BoundingRectangle();
				int minX = midp.Math.min(midp.Math.min(boxCorners[0][0], boxCorners[1][0]), midp.Math.min(boxCorners[2][0], boxCorners[3][0]));
				int minZ = midp.Math.min(midp.Math.min(boxCorners[0][2], boxCorners[1][2]), midp.Math.min(boxCorners[2][2], boxCorners[3][2]));
				int maxX = midp.Math.max(midp.Math.max(boxCorners[0][0], boxCorners[1][0]), midp.Math.max(boxCorners[2][0], boxCorners[3][0]));
				int maxZ = midp.Math.max(midp.Math.max(boxCorners[0][2], boxCorners[1][2]), midp.Math.max(boxCorners[2][2], boxCorners[3][2]));
				m_trackBoundingBoxes[section].set(minX, minZ, maxX, maxZ);
			}
			world = null;
			// The argument is true when bit 1 (value 2) of m_trackFlags is clear. The same bit
			// picks the start and finish lines below.
			m_trackRailSpline.buildSpline((m_trackFlags & 2) == 0);
			// The object count is a signed short, read after all sections.
			int objectCount = dataInputStream.readShort();
			tempPoint = s_tempInt4_1;
			int[] objectXs = new int[objectCount];
			int[] objectZs = new int[objectCount];
			byte[] objectTypes = new byte[objectCount];
			short[] objectRotations = new short[objectCount];
			short[] objectSections = new short[objectCount];
			bool[] objectSpawned = new bool[objectCount];
			for (int objectIndex = 0; objectIndex < objectCount; objectIndex++)
			{
				// Object positions are 16.16 world coordinates; the log shifts them right by 16
				// for whole units.
				int worldX = dataInputStream.readInt();
				int worldZ = dataInputStream.readInt();
				objectRotations[objectIndex] = dataInputStream.readShort();
				objectTypes[objectIndex] = (byte)ResourceManager.TRACK_SECTION_LOOKUPS[dataInputStream.readShort()];
				// A negative section means the point lies in no section's bounding box. The object
				// is logged but still kept, and that negative section is passed on to
				// coordWorldToSpline.
				int objectSection = determineObjectTrackSection(worldX, worldZ);
				objectSections[objectIndex] = (short)objectSection;
				if (objectSection < 0)
				{
					midp.System.println(string.Concat(new object[]
					{
						"object outside bounding box: index, refType, section, x, z: ",
						objectIndex,
						", ",
						objectTypes[objectIndex],
						", ",
						objectSection,
						", ",
						worldX >> 16,
						", ",
						worldZ >> 16
					}));
				}
				// World X and Z are converted to spline coordinates. The Z slot (tempPoint[1]) is
				// used later as a distance along the track.
				m_trackRailSpline.coordWorldToSpline(ref tempPoint, worldX, worldZ, objectSection);
				objectXs[objectIndex] = tempPoint[0];
				objectZs[objectIndex] = tempPoint[1];
				objectSpawned[objectIndex] = false;
			}
			// These arrays are parallel: index i in each describes the same object reference, and
			// each entry starts not spawned.
			m_objectRefXs = objectXs;
			m_objectRefZs = objectZs;
			m_objectRefRotations = objectRotations;
			m_objectRefSections = objectSections;
			m_objectRefTypes = objectTypes;
			m_objectRefSpawned = objectSpawned;
			// By default the race runs from distance 0 to the spline's maximum distance.
			int trackStartLineDistF = 0;
			int trackFinishLineDistF = m_trackRailSpline.getMaxDistance();
			if ((m_trackFlags & 2) != 0)
			{
				// With bit 1 set, the first object of type 45 gives the start distance and the
				// first of type 46 the finish, and the race is one lap. The track data must
				// contain both types.
				int lineObjectIndex = AppEngine.indexOf(45, m_objectRefTypes);
				trackStartLineDistF = m_objectRefZs[lineObjectIndex];
				lineObjectIndex = AppEngine.indexOf(46, m_objectRefTypes);
				trackFinishLineDistF = m_objectRefZs[lineObjectIndex];
				m_raceMaxLaps = 1;
			}
			m_trackStartLineDistF = trackStartLineDistF;
			m_trackFinishLineDistF = trackFinishLineDistF;
			// Counts object references whose type has object flag 4; loadCarModels builds one
			// attacker model for each of these. The counter is incremented here, not reset.
			for (int i = 0; i < m_objectRefTypes.Length; i++)
			{
				if ((m_engine.getObjectFlags(m_objectRefTypes[i]) & 4) != 0)
				{
					m_attackerCount++;
				}
			}
		}

		public int getNitroLevel()
		{
			return m_nitroLevel;
		}

		/// <summary>
		/// Reads m_objectRefTypes, so it must run after loadTrack. Shared meshes (nitro, brakes,
		/// headlights, health, markers) are loaded once and textured, then attached to each car
		/// model. Car models go into three lists: civilians, racers and attackers.
		/// </summary>
		private void loadCarModels()
		{
			AppEngine engine = m_engine;
			ResourceManager resourceManager = engine.getResourceManager();
			QuadEffectManager quadEffectManager = engine.getQuadEffectManager();
			Image2D masterTexture = resourceManager.cachedLoadM3GImage2D(111, 2);
			m_masterTexture = masterTexture;
			// All five nitro meshes get the master texture and object appearance and are
			// committed. Each racer later takes one at random.
			m_nitroMeshes = new Node[5];
			m_nitroMeshes[0] = resourceManager.cachedLoadMergedM3GNode(526);
			m_nitroMeshes[1] = resourceManager.cachedLoadMergedM3GNode(527);
			m_nitroMeshes[2] = resourceManager.cachedLoadMergedM3GNode(528);
			m_nitroMeshes[3] = resourceManager.cachedLoadMergedM3GNode(529);
			m_nitroMeshes[4] = resourceManager.cachedLoadMergedM3GNode(530);
			AppEngine.helperApplyTexture(m_nitroMeshes[0], masterTexture);
			AppEngine.helperApplyTexture(m_nitroMeshes[1], masterTexture);
			AppEngine.helperApplyTexture(m_nitroMeshes[2], masterTexture);
			AppEngine.helperApplyTexture(m_nitroMeshes[3], masterTexture);
			AppEngine.helperApplyTexture(m_nitroMeshes[4], masterTexture);
			AppEngine.helperApplyObjectAppearance(m_nitroMeshes[0]);
			AppEngine.helperApplyObjectAppearance(m_nitroMeshes[1]);
			AppEngine.helperApplyObjectAppearance(m_nitroMeshes[2]);
			AppEngine.helperApplyObjectAppearance(m_nitroMeshes[3]);
			AppEngine.helperApplyObjectAppearance(m_nitroMeshes[4]);
			AppEngine.helperCommitMesh(m_nitroMeshes[0]);
			AppEngine.helperCommitMesh(m_nitroMeshes[1]);
			AppEngine.helperCommitMesh(m_nitroMeshes[2]);
			AppEngine.helperCommitMesh(m_nitroMeshes[3]);
			AppEngine.helperCommitMesh(m_nitroMeshes[4]);
			quadEffectManager.setMeshVisible(29, true);
			m_brakesMesh = resourceManager.cachedLoadMergedM3GNode(512);
			AppEngine.helperApplyTexture(m_brakesMesh, masterTexture);
			AppEngine.helperApplyObjectAppearance(m_brakesMesh);
			AppEngine.helperCommitMesh(m_brakesMesh);
			m_headlightsMesh = resourceManager.cachedLoadMergedM3GNode(522);
			AppEngine.helperApplyTexture(m_headlightsMesh, masterTexture);
			AppEngine.helperApplyObjectAppearance(m_headlightsMesh);
			AppEngine.helperCommitMesh(m_headlightsMesh);
			// indicatorTexture is shared by the health bar and all car markers.
			Image2D indicatorTexture = resourceManager.loadImage2D(120, 0);
			m_healthMesh = resourceManager.cachedLoadMergedM3GNode(523);
			AppEngine.helperApplyTexture(m_healthMesh, indicatorTexture);
			AppEngine.helperApplyAppearance(m_healthMesh, GlobalConstants.APP_ADD_HEALTH);
			AppEngine.helperCommitMesh(m_healthMesh);
			short[] markerMeshIds = new short[]
			{
				513,
				514,
				515,
				516,
				517,
				518,
				519,
				520
			};
			// One marker node per entry in markerMeshIds. Each is scaled by 196608/65536 = 3.0,
			// added to the quad effect manager and starts hidden.
			m_carMarkers = new Node[markerMeshIds.Length];
			for (int i = 0; i < m_carMarkers.Length; i++)
			{
				Node node = resourceManager.cachedLoadMergedM3GNode(markerMeshIds[i]);
				AppEngine.helperApplyTexture(node, indicatorTexture);
				AppEngine.helperApplyAppearance(node, GlobalConstants.APP_ADD_HEALTH);
				m_carMarkers[i] = node;
				node.setScalex(196608, 196608, 196608);
				quadEffectManager.addRawChild(node);
				node.setRenderingEnable(false);
			}
			// civilianModelsPerType sets how many civilian models are made per civilian car type.
			// civilianCarFlag is the car flag that marks a civilian type.
			int civilianModelsPerType = 2;
			int civilianCarFlag = 8;
			int defaultCopCarType = 20;
			int defaultCopCount = 0;
			int minDefaultCops = 0;
			// These event types need at least two attackers of the default type
			// defaultCopCarType. Any missing are created in the padding loop below.
			if (m_eventType == EVENT_TYPE_BOUNTY || m_eventType == EVENT_TYPE_COP_TAKEOUT || m_eventType == EVENT_TYPE_HOT_CAR)
			{
				minDefaultCops = 2;
			}
			m_civyCarModels = new midp.Vector();
			m_racerCarModels = new midp.Vector();
			m_attackerCarModels = new midp.Vector();
			int[] opponentArray = engine.getCurrentEvent().opponentArray;
			int[] opponentColorArray = engine.getCurrentEvent().opponentColorArray;
			int numCars = engine.getNumCars();
			// Each civilian car type gets civilianModelsPerType models with headlights and brake
			// lights. Separately, every slot in opponentArray that names type j gets one racer
			// model.
			for (int j = 0; j < numCars; j++)
			{
				if (engine.getCarFlags(j, civilianCarFlag))
				{
					for (int k = 0; k < civilianModelsPerType; k++)
					{
						CarModel carModel = new CarModel();
						carModel.loadInGameCar(j);
						carModel.addHeadlights(m_headlightsMesh);
						carModel.addBrakeLights(m_brakesMesh);
						carModel.commit();
						m_civyCarModels.addElement(carModel);
					}
				}
				int opponentSlot = -1;
				// Each search starts one past the last match, so every occurrence is found. For
				// example, opponentArray {4, 7, 4} with j = 4 gives slots 0 and 2, so two models.
				while ((opponentSlot = AppEngine.indexOf(j, opponentArray, opponentSlot + 1)) != -1)
				{
					CarModel carModel = new CarModel();
					carModel.loadInGameCar(j);
					carModel.addBrakeLights(m_brakesMesh);
					carModel.addNitro(m_nitroMeshes[m_engine.rand(0, 3)]);
					carModel.addReflections(m_reflectionMap);
					if (m_eventType != EVENT_TYPE_HIGHWAY_BATTLE)
					{
						carModel.addCarMarkers(ref m_carMarkers);
					}
					// A colour of -1 for the slot keeps the car's default colour.
					if (opponentColorArray[opponentSlot] != -1)
					{
						carModel.setCarColor(opponentColorArray[opponentSlot]);
					}
					if (m_eventType == EVENT_TYPE_HIGHWAY_BATTLE)
					{
						carModel.addHealthbar(m_healthMesh);
					}
					carModel.commit();
					m_racerCarModels.addElement(carModel);
				}
			}
			// Builds one attacker model per object reference with object flag 4, matching the
			// count made in loadTrack. In hot car events no health bar is added; otherwise it is
			// added but starts hidden.
			for (int l = 0; l < m_objectRefTypes.Length; l++)
			{
				int refType = m_objectRefTypes[l];
				if ((engine.getObjectFlags(refType) & 4) != 0)
				{
					int objectCarType = engine.getObjectCarType(refType);
					CarModel attackerModel = new CarModel();
					attackerModel.loadInGameCar(objectCarType);
					attackerModel.addBrakeLights(m_brakesMesh);
					attackerModel.addReflections(m_reflectionMap);
					if (m_eventType != EVENT_TYPE_HOT_CAR)
					{
						attackerModel.addHealthbar(m_healthMesh);
						attackerModel.setVisibilityHealthbar(false);
					}
					int objectColor = m_engine.getObjectColor(refType);
					// A colour of -16777216 keeps the default colour; any other value is applied.
					if (objectColor != -16777216)
					{
						attackerModel.setCarColor(objectColor);
					}
					attackerModel.commit();
					m_attackerCarModels.addElement(attackerModel);
					if (objectCarType == defaultCopCarType)
					{
						defaultCopCount++;
					}
				}
			}
			// Tops up the attacker list with default-type models until minDefaultCops is met. For
			// example, a bounty event whose track has one type-20 attacker gets one more.
			for (; defaultCopCount < minDefaultCops; defaultCopCount++)
			{
				CarModel carModel = new CarModel();
				carModel.loadInGameCar(defaultCopCarType);
				carModel.addBrakeLights(m_brakesMesh);
				carModel.addReflections(m_reflectionMap);
				carModel.commit();
				m_attackerCarModels.addElement(carModel);
			}
			// The markers were built with APP_ADD_HEALTH appearance; once every car has taken
			// them, they are switched to APP_ADD_MARKERS and committed.
			for (int m = 0; m < m_carMarkers.Length; m++)
			{
				AppEngine.helperApplyAppearance(m_carMarkers[m], GlobalConstants.APP_ADD_MARKERS);
				AppEngine.helperCommitMesh(m_carMarkers[m]);
			}
		}

		public BoundingRectangle getTrackSectionBoundingRect(int trackSection)
		{
			return m_trackBoundingBoxes[trackSection];
		}

		/// <summary>
		/// Copies steering parameters and builds two per-gear tables. Low-rev speed for gear i is
		/// gear i-2's maximum speed, and 0 for gears 0 and 1. revDivs[j] passes 65536 (1.0) and the
		/// gear's speed span (its max speed minus its low-rev speed) to MathExt.Fdiv. For example,
		/// gear 2 has low-rev speed equal to gear 0's max speed. The car needs at least two gears,
		/// and each gear's span must be nonzero.
		/// </summary>
		private void setCarParameters()
		{
			m_playerCarSteeringIncF = m_engine.getCarNowRacingParamSteeringInc();
			m_playerCarSteeringMaxF = m_engine.getCarNowRacingParamSteeringMax();
			m_playerCarSteeringRecentreIncF = m_engine.getCarNowRacingParamSteeringRecentreInc();
			int[] lowRevSpeeds = new int[m_engine.getCarNumGears()];
			lowRevSpeeds[0] = 0;
			lowRevSpeeds[1] = 0;
			for (int i = 2; i < lowRevSpeeds.Length; i++)
			{
				lowRevSpeeds[i] = m_playerCar.getGearMaxSpeed(i - 2);
			}
			m_playerCarLowRevSpeedsF = lowRevSpeeds;
			int[] revDivs = new int[m_engine.getCarNumGears()];
			for (int j = 0; j < revDivs.Length; j++)
			{
				revDivs[j] = MathExt.Fdiv(65536, m_playerCar.getGearMaxSpeed(j) - m_playerCarLowRevSpeedsF[j]);
			}
			m_playerCarRevDivsF = revDivs;
		}

		/// <summary>
		/// Holds the loading thread in WAIT while loading, unless it is already quitting. Game
		/// sound is always turned off.
		/// </summary>
		public override void pause()
		{
			if (m_state == STATE_LOADING && m_loadingThreadState != LOADINGTHREAD_STATE_QUIT)
			{
				m_loadingThreadState = LOADINGTHREAD_STATE_WAIT;
			}
			setGameSoundEnabled(false);
		}

		/// <summary>
		/// Releases a waiting loading thread and redraws the whole HUD. If a menu is open, sound
		/// stays off. In the main, intro camera, success and fail states the main menu opens
		/// instead, so play does not resume on its own; other states turn sound back on.
		/// </summary>
		public override void resume()
		{
			if (m_state == STATE_LOADING && m_loadingThreadState == LOADINGTHREAD_STATE_WAIT)
			{
				m_loadingThreadState = LOADINGTHREAD_STATE_IDLE;
			}
			hudRedraw(HE_ALL);
			updateHUD(0);
			if (m_menuState != MENU_STATE_NONE)
			{
				return;
			}
			if (m_state != STATE_MAIN && m_state != STATE_INTROCAM && m_state != STATE_SUCCESS && m_state != STATE_FAIL)
			{
				setGameSoundEnabled(true);
				return;
			}
			menuStateTransition(MENU_STATE_MAIN);
		}

		/// <summary>
		/// Frees the scene's appearance library, car and temporary caches, images and sounds, and
		/// requests a GC. It also resets the steering tutorial animation and hides its three meshes
		/// so they do not show in the next scene.
		/// </summary>
		public override void end()
		{
			ResourceManager resourceManager = m_engine.getResourceManager();
			QuadEffectManager quadEffectManager = m_engine.getQuadEffectManager();
			m_engine.flushAppearanceLibrary();
			resourceManager.cacheClear(AppEngine.CACHE_GROUP_CAR_MODELS);
			resourceManager.cacheClear(AppEngine.CACHE_GROUP_CAR_TEXTURES);
			resourceManager.cacheClear(AppEngine.CACHE_GROUP_TEMPORARY);
			m_engine.unloadImages(18446744073709551609uL);
			m_engine.unloadSceneGame();
			unloadSounds();
			m_engine.requestGC(false);
			quadEffectManager.playAnim(QuadEffectManager.ANIM_TUTE_STEER, 0);
			quadEffectManager.setMeshVisible(QuadEffectManager.MESH_TUTE_STEER_1, false);
			quadEffectManager.setMeshVisible(QuadEffectManager.MESH_TUTE_STEER_2, false);
			quadEffectManager.setMeshVisible(QuadEffectManager.MESH_TUTE_STEER_3, false);
		}

		/// <summary>
		/// Per frame: the music timer, then any pending fade, which blocks everything else. After
		/// that, an open menu updates instead of gameplay. Otherwise the current game state
		/// updates, followed by the HUD and Back handling.
		/// </summary>
		public override void update(int timeStep)
		{
			QuadEffectManager quadEffectManager = m_engine.getQuadEffectManager();
			// When the countdown reaches zero, volume group 0 is set back to full.
			if (m_resetMusicTimer > 0)
			{
				m_resetMusicTimer -= timeStep;
				if (m_resetMusicTimer <= 0)
				{
					m_engine.getMediaManager().setGroupVolume(0, 1f);
				}
			}
			// m_afterFadeState is cleared before stateTransition runs, so a new fade target set
			// during that transition is not overwritten. A fade-in starts unless the scene is
			// about to change.
			if (m_afterFadeState != -1)
			{
				if (m_engine.fadeColourReached())
				{
					int afterFadeState = m_afterFadeState;
					m_afterFadeState = -1;
					if (afterFadeState != STATE_CHANGESCENE)
					{
						m_engine.startFadeIn();
					}
					stateTransition(afterFadeState);
				}
				return;
			}
			switch (m_menuState)
			{
			case MENU_STATE_MAIN:
				{
					updateMainMenu(timeStep);
					break;
				}
			case MENU_STATE_LEADERBOARDS:
				{
					updateLeaderboards();
					break;
				}
			case MENU_STATE_OPTIONS:
				{
					updateRotateMenu(ref m_menuOptions, timeStep);
					break;
				}
			case MENU_STATE_OPTIONS_SOUND:
				{
					updateVolumes(timeStep);
					if (!isVolumesRendering())
					{
						menuStateTransition(m_menuNextState);
					}
					break;
				}
			case MENU_STATE_HELP:
			case MENU_STATE_ABOUT:
				{
					m_engine.updateWindow(timeStep);
					m_engine.updateTitle(timeStep);
					quadEffectManager.updateAnim(QuadEffectManager.ANIM_TOUCH_FLASH, timeStep);
					if (!m_engine.isWindowEnabled() && !m_engine.titleVisible())
					{
						quadEffectManager.setGroupVisible(QuadEffectManager.GROUP_TOUCH_FLASH, false);
						menuStateTransition(MENU_STATE_MAIN);
					}
					break;
				}
			case MENU_STATE_CONFIRMRESTART:
				{
					// The fade-out starts only on the frame the window first reaches state 3 with
					// button 1. The race restarts once the window is closed and the screen is
					// faded out; button 2 returns to the main menu.
					int prevWindowState = m_engine.getWindowState();
					m_engine.updateWindow(timeStep);
					int windowState = m_engine.getWindowState();
					int windowButtonPressed = m_engine.getWindowButtonPressed();
					if (prevWindowState != 3 && windowState == 3 && windowButtonPressed == 1)
					{
						m_engine.startFadeOut();
					}
					switch (windowButtonPressed)
					{
					case 1:
						{
							if (!m_engine.isWindowEnabled() && m_engine.isFadedOut())
							{
								menuStateTransition(MENU_STATE_NONE);
								stateTransition(STATE_STARTRACE);
							}
							break;
						}
					case 2:
						{
							if (!m_engine.isWindowEnabled())
							{
								menuStateTransition(MENU_STATE_MAIN);
							}
							break;
						}
					}
					break;
				}
			// Button 2 with the window closed returns to the main menu. Button 1 with the window
			// in state 3 starts a fade to STATE_CHANGESCENE and clears the button. The menu is
			// then closed once the window closes or the fade colour is reached.
			case MENU_STATE_CONFIRMEXIT:
				{
					m_engine.updateWindow(timeStep);
					int windowState = m_engine.getWindowState();
					int windowButtonPressed = m_engine.getWindowButtonPressed();
					if (windowState == 0 && windowButtonPressed == 2)
					{
						menuStateTransition(MENU_STATE_MAIN);
					}
					else
					{
						if (windowState == 3 && windowButtonPressed == 1)
						{
							fadeStateTransition(STATE_CHANGESCENE);
							m_engine.clearWindowButtonPressed();
						}
						else
						{
							if (m_state == STATE_CHANGESCENE && windowState == 0)
							{
								menuStateTransition(MENU_STATE_NONE);
								m_engine.clearWindow(true);
							}
							else
							{
								if (m_state == STATE_CHANGESCENE && m_engine.fadeColourReached())
								{
									menuStateTransition(MENU_STATE_NONE);
								}
							}
						}
					}
					break;
				}
			}
			updateAccelerometer();
			// While a menu is open, game states are not updated; only the HUD and Back handling
			// run.
			if (m_menuState != MENU_STATE_NONE)
			{
				updateHUD(timeStep);
				// Back acts on release: backWasPressed records that Back was held last frame, and
				// the action runs when it now reads Released. For example, held on frame N,
				// released on frame N+1, the action runs once on N+1.
				if (backWasPressed)
				{
					GamePadState state = GamePad.GetState(PlayerIndex.One);
					GamePadButtons buttons = state.Buttons;
					if (buttons.Back == ButtonState.Released)
					{
						if (m_menuState == MENU_STATE_MAIN)
						{
							m_engine.getMediaManager().playMedia(1, 5, 100);
							// On the main menu, Back plays media and sets these fields; it does
							// not go through processMenuBack.
							scrollState = 2;
							itemToProcess = -1;
						}
						else if (achievementPopup)
						{
							achievementPopup = false;
							backWasPressed = false;
						}
						else
						{
							processMenuBack();
							switch (m_menuState)
							{
							case MENU_STATE_CONFIRMEXIT:
							case MENU_STATE_CONFIRMRESTART:
								{
									m_engine.confirmBackPressed();
									break;
								}
							}
						}
					}
				}
				GamePadState padState = GamePad.GetState(PlayerIndex.One);
				if (padState.Buttons.Back == ButtonState.Pressed)
				{
					backWasPressed = true;
					return;
				}
				backWasPressed = false;
				return;
			}
			switch (m_state)
			{
			case STATE_LOADING:
			case STATE_STATS:
				updateLoading(timeStep);
				m_engine.updateScrollers(timeStep);
				m_engine.updateLoading(timeStep);
				break;
			case STATE_STARTRACE:
				updateMain(timeStep);
				break;
			case STATE_INTROCAM:
				updatePointerDriving(timeStep);
				updateIntroObjects(timeStep);
				updateIntroReving(timeStep);
				if (m_cameraAnimating)
				{
					updateCameraAnim(timeStep);
				}
				updateCamera(timeStep);
				updateTrackVisibility();
				updateAmbient(timeStep);
				break;
			case STATE_INTROCUTSCENE:
			case STATE_CUTSCENE:
				updateIntroObjects(timeStep);
				updateIntroReving(timeStep);
				updateCutscene(timeStep);
				updateAmbient(timeStep);
				break;
			case STATE_STARTLIGHTS:
				updateIntroReving(timeStep);
				// The start lights wait while UDP.next_race is set and more than 3000 ms away; a
				// value of 0 lets them run at once.
				if (UDP.next_race == 0L || UDP.currentTimeMillis() > UDP.next_race - 3000L)
				{
					updateLightning(timeStep);
					updatePointerDriving(timeStep);
					updateMain(timeStep);
				}
				break;
			case STATE_MAIN:
				if (m_eventType == EVENT_TYPE_TUTORIAL)
				{
					updateTutorial(timeStep);
				}
				updatePointerDriving(timeStep);
				updateMain(timeStep);
				break;
			case STATE_SUCCESS:
			case STATE_FAIL:
			case STATE_BUSTED:
				updateIntroObjects(timeStep);
				if (m_cameraAnimating)
				{
					updateCameraAnim(timeStep);
				}
				updateCamera(timeStep);
				updateAllNodes();
				if (m_state == STATE_BUSTED)
				{
					// In the busted state, every initialised cop object with a car model animates
					// its lights. The state ends once the camera animation is holding.
					for (int i = m_trackObjects.Length - 1; i != -1; i--)
					{
						TrackObject trackObject = m_trackObjects[i];
						if (trackObject.isInitialised() && trackObject.getFlags(TrackObject.FLAG_COP) && trackObject.getCarModel() != null)
						{
							trackObject.getCarModel().animateLights(timeStep);
						}
					}
					if (m_cameraAnimationHolding)
					{
						endState();
					}
				}
				updatePostRace(timeStep);
				quadEffectManager.updateAnim(22, timeStep);
				break;
			case STATE_POST_RACE:
				updatePostRace(timeStep);
				if (m_postRaceScreenState == POST_RACE_STATE_FIN)
				{
					// An empty screen list ends the state. Otherwise the lowest set bit among the
					// 8 is shown next and cleared. For example, list 0b0110 picks screen 0b0010
					// and leaves 0b0100.
					if (m_postRaceScreenList == 0)
					{
						m_engine.setSoftKeys(0, 0);
						endState();
					}
					else
					{
						for (int j = 0; j != 8; j++)
						{
							m_postRaceScreen = 1 << j;
							if ((m_postRaceScreenList & m_postRaceScreen) != 0)
							{
								m_postRaceScreenList &= ~m_postRaceScreen;
								m_postRaceScreenState = POST_RACE_STATE_ENTER;
								break;
							}
						}
					}
					// Checked each frame the post-race screen is at FIN.
					if (m_engine.isGameFinished())
					{
						awardAchievement((int)Achievement.ACHIEVEMENT_GAME_FINISHED);
					}
				}
				break;
			// The next scene depends on whether the race is career, whether the boss is unlocked
			// (and then on the race's sector index), trial mode, and whether a tutorial has just
			// been completed and saved.
			case STATE_CHANGESCENE:
				m_engine.getMediaManager().setGroupVolume(0, 1f);
				if (m_engine.isCurrentRaceCareer())
				{
					if (m_bossUnlocked)
					{
						int currentRaceSectorIndex = m_engine.getCurrentRaceSectorIndex();
						if (currentRaceSectorIndex == 2)
						{
							m_engine.changeScene(0, 46);
						}
						else
						{
							if (currentRaceSectorIndex == 3)
							{
								m_engine.changeScene(0, 12);
							}
							else
							{
								m_engine.changeScene(0, 40);
							}
						}
					}
					else
					{
						if (Game1.IsTrialMode)
						{
							m_engine.changeScene(0, 49);
						}
						else
						{
							m_engine.changeScene(0, 37);
						}
					}
				}
				else
				{
					if (m_eventType == EVENT_TYPE_TUTORIAL)
					{
						m_engine.onTutorialFinished();
						m_engine.saveRMSGameData();
						if (m_engine.rmsGetActiveCarIndex() == -1)
						{
							m_engine.changeScene(0, 7);
						}
						else
						{
							m_engine.changeScene(0, 13);
						}
					}
					else
					{
						m_engine.changeScene(0, 13);
					}
				}
				break;
			case STATE_RETRY:
			{
				// Fade-out starts on the frame the window first reaches state 3. Once the window
				// is closed and the fade colour is reached, button 1 restarts the race and button
				// 2 leaves the scene.
				int prevWindowState = m_engine.getWindowState();
				m_engine.updateWindow(timeStep);
				int windowState = m_engine.getWindowState();
				if (prevWindowState != 3 && windowState == 3)
				{
					m_engine.clearWindow(false);
					m_engine.startFadeOut();
				}
				else if (windowState == 0 && m_engine.fadeColourReached())
				{
					int windowButtonPressed = m_engine.getWindowButtonPressed();
					if (windowButtonPressed == 1)
					{
						stateTransition(STATE_STARTRACE);
					}
					else if (windowButtonPressed == 2)
					{
						stateTransition(STATE_CHANGESCENE);
					}
				}
				break;
			}
			}
			// The lap display time counts down and can go below zero.
			if (m_lapDisplayTime > 0)
			{
				m_lapDisplayTime -= timeStep;
			}
			updateHUD(timeStep);
			// Same release-triggered Back handling as the menu path, chosen by game state. In any
			// state not listed, Back resets the pointer state and opens the main menu as a pause.
			if (backWasPressed)
			{
				GamePadState state = GamePad.GetState(PlayerIndex.One);
				GamePadButtons buttons = state.Buttons;
				if (buttons.Back == ButtonState.Released)
				{
					switch (m_state)
					{
					case STATE_LOADING:
						break;
					case STATE_RETRY:
						m_engine.confirmBackPressed();
						break;
					case STATE_INTROCUTSCENE:
					case STATE_CUTSCENE:
						if (m_engine.transitioningOut())
						{
							break;
						}
						m_smsDismissed = true;
						m_engine.nextPage();
						break;
					case STATE_SUCCESS:
					case STATE_FAIL:
					case STATE_BUSTED:
					case STATE_POST_RACE:
						processBackPostRace();
						break;
					default:
						pointerStateTransition(0);
						midp.System.println("pause!");
						menuStateTransition(MENU_STATE_MAIN);
						break;
					}
				}
			}
			if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
			{
				backWasPressed = true;
				return;
			}
			backWasPressed = false;
		}
	}
}
