/*
 * Builds, re-dresses and drives one car's M3G scene graph, both for menu display and in game. A
 * load call first clears the previous car and records the car index and flag bits. loadCar then
 * fetches textures and the chassis locator tree, prepareNodes moves meshes out of that tree into
 * the fixed 42-slot table m_nodes, and wheels, spoiler, bodykit state, colours and level of detail
 * are applied on top. Nearly every other method reads or rewrites m_nodes slots by fixed index, so
 * it needs a loaded car: node 0 is the root handed out by getRenderGroup, node 1 the movable car
 * group, and node 4 the chassis group most attachments hang from. m_carFlags holds flip, lock,
 * menu, bodykit and marker state for later calls, and m_chassisLocators stays referenced so
 * locator positions and spare meshes can still be looked up after loading. Optional parts (lights,
 * nitro, healthbar, markers, smoke) are added later by the add methods, then toggled or animated
 * each frame.
 */
using Microsoft.Xna.Framework;

namespace nf9_xna
{
    /// <summary>
    /// Each load method starts with releaseCar, so one instance can be reused for successive cars.
    /// </summary>
    public class CarModel
    {
        /// <summary>
        /// Bits of m_carFlags. LOADED is set only at the end of loadCar. FLIPPED and LOCKED are
        /// fixed by the load call and steer textures, appearance ids and reflections. INMENU
        /// changes how updateHemisphereMap builds its transform. BODYKIT and CARMARKER record the
        /// last visibility requested, so later calls can consult it.
        /// </summary>
        private const int FLAG_LOADED = 0x1;
        private const int FLAG_INMENU = 0x2;
        private const int FLAG_LOCKED = 0x4;
        private const int FLAG_FLIPPED = 0x8;
        private const int FLAG_ACTIVE = 0x10;
        private const int FLAG_BODYKIT = 0x20;
        private const int FLAG_CARMARKER = 0x40;
        private const int FLAG_DO_YIELDS = 0x80;
        /// <summary>
        /// Slots of m_smokeAnimPlayers. Slot i drives node m_nodes[36 + i]; for example,
        /// SAP_TMARK_RIGHT (3) pairs with node 39. updateSmoke walks the slots from SAP_COUNT - 1
        /// down to 0.
        /// </summary>
        private const int SAP_SMOKE_LEFT = 0;
        private const int SAP_SMOKE_RIGHT = 1;
        private const int SAP_TMARK_LEFT = 2;
        private const int SAP_TMARK_RIGHT = 3;
        private const int SAP_DUST_LEFT = 4;
        private const int SAP_DUST_RIGHT = 5;
        private const int SAP_COUNT = 6;
        private const int VINYLS_TEX_NUM = 13;
        /// <summary>
        /// Column indexes of the vinyl texture table read by setVinyls: column 0 gives the texture
        /// resource id, and column 1 gives an offset that setVinyls divides by 512.
        /// </summary>
        private const int VINYLS_TEX_DATA_RESID = 0;
        private const int VINYLS_TEX_DATA_OFFSET = 1;
        private const int VINYLS_TEX_DATA_NUM = 2;

        private readonly int[,] VINYL_TEX_DATA = new int[VINYLS_TEX_NUM, VINYLS_TEX_DATA_NUM];
        /// <summary>
        /// -1 while nothing is loaded; releaseCar sets it back to -1.
        /// </summary>
        private int m_carIndex;
        private int m_wheelsIndex;         // current wheel mesh
        private int m_vinylIndex;          // current vinyl mesh
        private int m_carColor;
        private int m_modulateColor;
        /// <summary>
        /// Bit set built from the FLAG_ constants. Each load call overwrites it completely, and
        /// releaseCar clears it to 0.
        /// </summary>
        private int m_carFlags;
        /// <summary>
        /// Scratch transform shared by setCarDriftYawx, updateHemisphereMap and setSmokeAngles.
        /// Each resets it with setIdentity before use, and nothing relies on its contents between
        /// calls.
        /// </summary>
        private m3g.Transform tempTransform = new m3g.Transform();
        /// <summary>
        /// Slot table, 42 entries after a load and empty otherwise: 0 root, 1 car group, 2 metal
        /// LOD, 3 rig-driven car group, 4 chassis group, 5 yaw parent, 6 metal body, 7 windows, 8
        /// plastic, 9 plastic kit, 10 lights, 11 badging, 12 bodykit, 13 wheels group, 14-17
        /// wheels, 18 shadow, 19-21 nitro, 22-23 brakes, 24-25 headlights, 26-29 wheel pivots, 30
        /// spoiler, 31 vinyl, 32 body mesh, 33 bodykit LOD, 34 healthbar, 35 car marker, 36-41
        /// smoke effects. Optional slots stay null.
        /// </summary>
        private m3g.Node[] m_nodes;
        /// <summary>
        /// Per-car tree loaded by loadCar. prepareNodes moves meshes out of it, but locator
        /// positions and the spoiler and vinyl source meshes are still looked up in it afterwards,
        /// so it must stay set while the car is loaded.
        /// </summary>
        private m3g.Node m_chassisLocators;
        /// <summary>
        /// Hidden clones made by addCarMarkers; setCarMarker shows one of them at a time through
        /// slot 35.
        /// </summary>
        private m3g.Node[] m_carMarkers;
        /// <summary>
        /// Chassis height derived from the chassis locator at load time. m_chassisYF holds the
        /// value last passed to setChassisYF, which setTempChassisYF leaves untouched.
        /// </summary>
        private int m_defaultChassisYF;
        private int m_chassisYF;
        /// <summary>
        /// Null when no reflections are applied; addReflections never sets it for locked cars.
        /// </summary>
        private m3g.Texture2D m_hemisphereMap;
        private AnimPlayer3D m_animRigAnimPlayer3D;
        private AnimPlayer3D m_lightsAnimPlayer3D;
        /// <summary>
        /// Layout {xMin, zMin, xMax, zMax}. The plain box comes from collision group 37; the
        /// bodykit box comes from group 238 when the car has one.
        /// </summary>
        private int[] m_boundingBox;
        private int[] m_boundingBoxBodyKit;
        /// <summary>
        /// One player per smoke, tyre-mark or dust node, filled by addSmoke. The tyre-mark slots
        /// stay null when addSmoke gets no tyre mark.
        /// </summary>
        private AnimPlayer3D[] m_smokeAnimPlayers;

        /// <summary>
        /// Starts unloaded with an empty m_nodes, so releaseCar and applyReflections, which test
        /// its length, can run before any load has happened.
        /// </summary>
        public CarModel() : base()
        {
            m_carIndex = -1;
            m_wheelsIndex = -1;
            m_vinylIndex = 0;
            m_carColor = -1;
            m_modulateColor = -1;
            m_carFlags = 0;
            m_nodes = new m3g.Node[0];
            m_chassisLocators = null;
            m_carMarkers = null;
            m_defaultChassisYF = 0;
            m_chassisYF = 0;
            m_hemisphereMap = null;
            m_animRigAnimPlayer3D = null;
            m_lightsAnimPlayer3D = null;
            m_boundingBox = new int[4];
            m_boundingBoxBodyKit = new int[4];
            m_smokeAnimPlayers = new AnimPlayer3D[SAP_COUNT];
        }
        /// <summary>
        /// Only drops references through releaseCar; nothing else is freed here.
        /// </summary>
        public void Dispose()
        {
            releaseCar();
        }

        // -------------------------------------------------------------------------
        // basic functions
        // -------------------------------------------------------------------------
        public bool isLoaded()
        {
            // True only once loadCar has run through to its last step.
            return (m_carFlags & FLAG_LOADED) != 0;
        }

        public int getCarIndex()
        {
            return m_carIndex;
        }

        public bool isFlipped()
        {
            return (m_carFlags & FLAG_FLIPPED) != 0;
        }

        public bool isActive()
        {
            return (m_carFlags & FLAG_ACTIVE) != 0;
        }

        public bool hasBodykit()
        {
            return (m_carFlags & FLAG_BODYKIT) != 0;
        }

        /// <summary>
        /// Only flips the bit; within this class, isActive is the only reader.
        /// </summary>
        public void setActive(bool value)
        {
            if (value)
            {
                m_carFlags |= FLAG_ACTIVE;
            }
            else
            {
                m_carFlags &= ~FLAG_ACTIVE;
            }
        }

        public void @yield()
        {
        }

        // -------------------------------------------------------------------------
        // loads the car data encapsulated into a single unit
        // -------------------------------------------------------------------------
        public void loadMenuCar(int carIndex, bool flipped, bool doYields)
        {
            // releaseCar runs first because it clears m_carFlags and m_carIndex. The new values
            // are then set before loadCar reads them.
            releaseCar();
            m_carIndex = carIndex;
            m_wheelsIndex = 0;
            // Flags must be set before loading, because loadCar and prepareNodes pick the shadow,
            // appearance ids and textures from FLIPPED.
            m_carFlags = ((flipped) ? FLAG_FLIPPED : 0) | ((doYields) ? FLAG_DO_YIELDS : 0);
            loadMenuCar();
        }

        /// <summary>
        /// Same as loadMenuCar, plus FLAG_LOCKED. With that bit, loadCar, prepareNodes, loadSpoiler
        /// and loadWheels use texture resource 163 in place of the normal textures, setCarColor
        /// draws white, and addReflections returns without a map.
        /// </summary>
        public void loadMenuLockedCar(int carIndex, bool flipped, bool doYields)
        {
            releaseCar();
            m_carIndex = carIndex;
            m_wheelsIndex = 0;
            m_carFlags = FLAG_LOCKED | ((flipped) ? FLAG_FLIPPED : 0) | ((doYields) ? FLAG_DO_YIELDS : 0);
            loadMenuCar();
        }

        public void loadMenuCar()
        {
            // INMENU is added to the flags chosen by the caller before loadCar runs. It stays set,
            // and later makes updateHemisphereMap use the camera transform as is.
            m_carFlags |= FLAG_INMENU;
            loadCar();
            // Overrides the scale prepareNodes gave node 1 with setScaleSafex.
            AppEngine.setScalex(m_nodes[1], 65536, 65536, 65536);
        }

        public void loadInGameCar(int carIndex)
        {
            releaseCar();
            m_carIndex = carIndex;
            m_wheelsIndex = 0;
            // Flags are cleared: not flipped, so the shadow is loaded; not locked; and not in the
            // menu, so updateHemisphereMap computes a car-relative transform.
            m_carFlags = 0;
            loadCar();
        }

        /// <summary>
        /// Order matters. The locator tree must be stored, and bounding boxes read from it, before
        /// prepareNodes fills m_nodes. Wheels and spoiler need the pivots and body slot it creates.
        /// setVisibilityBodykit places the wheel pivots and sets the bodykit flag that setLOD
        /// reads. FLAG_LOADED goes on last.
        /// </summary>
        private void loadCar()
        {
            // First yield, before allocations.
            AppEngine canvas = AppEngine.getCanvas();
            ResourceManager resourceManager = canvas.getResourceManager();
            @yield();

            // Load the background texture.
            m3g.Image2D BGtexture = resourceManager.cachedLoadM3GImage2D(111, 2);
            @yield();

            // Load the shadow.
            m3g.Node shadow = null;
            // Only unflipped cars get a shadow, so slot 18 stays null for flipped cars.
            if (!isFlipped())
            {
                shadow = resourceManager.cachedLoadMergedM3GNode(532);
                AppEngine.helperApplyAppearance(shadow, 1);
                AppEngine.helperApplyTexture(shadow, BGtexture);
                AppEngine.helperCommitMesh(shadow);
                @yield();
            }

            int carTextureResID = canvas.getCarTextureResID(m_carIndex);
            if ((m_carFlags & FLAG_LOCKED) != 0)
            {
                carTextureResID = 163;
            }
            // Cars that have the locked bit at this point use resource 163 as their texture.
            m3g.Image2D texture = resourceManager.cachedLoadM3GImage2D(carTextureResID, 0);
            @yield();

            m3g.Node locators = resourceManager.loadM3GNode(canvas.getCarMeshChassisResID(m_carIndex));
            @yield();
            // The whole locator tree gets the chassis appearance and car texture before
            // prepareNodes detaches its meshes. Plastic, badging and bodykit meshes get their own
            // appearance calls later.
            int locatorsAppID = (isFlipped()) ? 21 : 29;
            AppEngine.helperApplyCarAppearance(locators, locatorsAppID, m_carIndex);
            AppEngine.helperApplyTexture(locators, texture);
            m_chassisLocators = locators;
            // Reads collision groups 37 and 238 from m_chassisLocators, so it must follow the
            // assignment above.
            extractBoundingBoxes();

            // Prepare the node tree of the car. Allocate one placeholder for every
            // node that will be used in the tree. Doing this now reduces the memory
            // needed for now, plus allows easier synchronization between the code and
            // node indexes.

            prepareNodes(shadow);

            // Second yield, after the node tree is prepared.
            @yield();

            // Load the wheel assets.
            loadWheels(m_wheelsIndex);
            // Spoiler index 0 keeps the appearance the locator mesh was loaded with. At this point
            // m_hemisphereMap is null after releaseCar, so no reflection is applied to it.
            loadSpoiler(0);

            // Besides setting the bodykit state, this is where all four wheel pivots first get
            // their positions, from locators 32 and 34.
            setVisibilityBodykit(false);
            // setModulationColor(-1) calls setCarColor with the previous m_carColor; the next line
            // then stores and applies the car's default colour under that modulation.
            setModulationColor(-1);
            setCarColor(canvas.getCarDefaultColor(m_carIndex));

            // Third yield, after the car mesh is assembled.
            @yield();

            // animation rig
            m_animRigAnimPlayer3D = canvas.getAnimationManager3D().createAnimPlayer3D();
            // The rig animates body mesh slot 32, which contains both the yaw parent and the
            // shadow parent. animRigReset leaves it stopped at time 0.
            m_animRigAnimPlayer3D.setNode(m_nodes[32]);
            animRigReset();

            // add marker lights
            if (canvas.getCarFlags(m_carIndex, 4))
            {
                int markerLightResID = 521;
                m3g.Node meshMarkers = resourceManager.cachedLoadMergedM3GNode(markerLightResID);
                // The chassis gets a duplicate of the loaded node, not the node itself.
                m3g.Node markers = (m3g.Node)meshMarkers.duplicate();
                AppEngine.setScaleSafeByJSR184_CAR_SCALE(markers);
                AppEngine.helperApplyObjectAppearance(markers);
                AppEngine.helperApplyTexture(markers, BGtexture);
                AppEngine.helperCommitMesh(markers);
                addEffectChassis(markers);

                // This player is only advanced by animateLights; cars without flag 4 keep
                // m_lightsAnimPlayer3D null.
                m_lightsAnimPlayer3D = canvas.getAnimationManager3D().createAnimPlayer3D();
                m_lightsAnimPlayer3D.setNode(markers);
                m_lightsAnimPlayer3D.startAnim(0, true, true);
            }

            // Runs after setVisibilityBodykit, so the bodykit block inside setLOD sees the flag
            // already cleared and hides every kit node.
            setLOD(0);
            m_carFlags |= FLAG_LOADED;
        }

        /// <summary>
        /// Builds root(0) → car(1) → body mesh(32). Inside the body mesh, the yaw parent (5)
        /// receives car3D(3) → chassis(4), which holds the chassis meshes. The shadow parent
        /// receives the shadow, and the yaw parent's own parent receives the wheels group (13).
        /// </summary>
        private void prepareNodes(m3g.Node shadowMesh)
        {
            AppEngine canvas = AppEngine.getCanvas();
            // 42 slots, because the highest index used anywhere is 41 (right dust).
            m_nodes = new m3g.Node[42];

            m3g.Node locators = m_chassisLocators;
            int[] posXYZF = new int[3];

            m3g.Group root = new m3g.Group();
            m_nodes[0] = root;

            // The chassis locator (36) must exist, as must metal mesh 22, metal LOD mesh 127 and
            // collision group 37. These are used without null checks.
            m3g.Node chassisLocator = (m3g.Node)locators.find(36);
            chassisLocator.getTranslationx(posXYZF);
            int chassisLocatorWorldSpacePosYF = MathExt.Fmul(posXYZF[1], 6553);

            // Apply mirror to the whole rendering group in a single matrix application.
            if (isFlipped())
            {
                // Negating the Y scale of the root mirrors every descendant with this one node;
                // flipped cars also pick their own appearance ids throughout.
                root.setScalex(65536, -65536, 65536);
            }

            m3g.Group car = new m3g.Group();
            m_nodes[1] = car;
            root.addChild(car);

            m3g.Group car3D = new m3g.Group();
            m_nodes[3] = car3D;

            // car mesh
            m3g.Node bodyMesh = null;
            m3g.Group bodyMeshParent = null;
            m3g.Group shadowParent = null;
            m3g.Group yawParent = null;

            bodyMesh = canvas.getResourceManager().cachedLoadM3GNode(5);
            m_nodes[32] = bodyMesh;
            // Groups 12 and 13 must exist inside body mesh 5 and be Groups, since both casts and
            // later calls use them unchecked.
            yawParent = (m3g.Group)bodyMesh.find(12);
            shadowParent = (m3g.Group)bodyMesh.find(13);
            bodyMeshParent = (m3g.Group)yawParent.getParent();

            car.addChild(bodyMesh);
            AppEngine.setScalex(bodyMesh, 8388);

            // Placing car3D under the yaw parent makes the rig's rotations carry the whole chassis
            // with them.
            yawParent.addChild(car3D);
            AppEngine.setScalex(car3D, 511999);

            // Remove the translation animation track from the yaw parent.
            int animationTrackCount, i;
            // setChassisYF writes this node's translation, and a translation track would overwrite
            // it whenever the rig animates. The count is read once and the loop stops after the
            // first removal; removal shifts the later tracks down, so only one matching track is
            // removed.
            for (i = 0, animationTrackCount = yawParent.getAnimationTrackCount();
                 i < animationTrackCount;
                 i++)
            {
                m3g.AnimationTrack track = yawParent.getAnimationTrack(i);
                if (track.getTargetProperty() == 275)
                {
                    yawParent.removeAnimationTrack(track);
                    break;
                }
            }
            // Slot 5 must be filled before setChassisYF below, which writes m_nodes[5].
            m_nodes[5] = yawParent;

            m_defaultChassisYF = MathExt.Fmul(chassisLocatorWorldSpacePosYF, 72089);
            setChassisYF(m_defaultChassisYF);

            m3g.Group chassisParent = new m3g.Group();
            car3D.addChild(chassisParent);
            m_nodes[4] = chassisParent;

            // An M3G node can have only one parent, so each mesh is detached from the locator tree
            // before being added to the chassis group.
            m3g.Node metalMesh = (m3g.Node)locators.find(22);
            AppEngine.helperOrphan(metalMesh);
            chassisParent.addChild(metalMesh);
            m_nodes[6] = metalMesh;

            m3g.Node windowsMesh = (m3g.Node)locators.find(24);
            if (windowsMesh != null)
            {
                AppEngine.helperOrphan(windowsMesh);
                chassisParent.addChild(windowsMesh);
                m_nodes[7] = windowsMesh;
            }

            m3g.Node plasticMesh = (m3g.Node)locators.find(23);
            if (plasticMesh != null)
            {
                AppEngine.helperOrphan(plasticMesh);
                // Locked cars keep whatever appearance the locator tree gave this mesh.
                if ((m_carFlags & FLAG_LOCKED) == 0)
                {
                    int appID = (isFlipped()) ? 22 : 30;
                    AppEngine.helperApplyCarAppearance(plasticMesh, appID, m_carIndex);
                }
                chassisParent.addChild(plasticMesh);
                m_nodes[8] = plasticMesh;
                AppEngine.helperCommitMesh(plasticMesh);
            }

            // Mesh 129 is the plastic variant shown when the bodykit is on; setVisibilityBodykit
            // and setLOD swap it with slot 8.
            m3g.Node plasticKitMesh = (m3g.Node)locators.find(129);
            if (plasticKitMesh != null)
            {
                AppEngine.helperOrphan(plasticKitMesh);
                if ((m_carFlags & FLAG_LOCKED) == 0)
                {
                    int appID = (isFlipped()) ? 22 : 30;
                    AppEngine.helperApplyCarAppearance(plasticKitMesh, appID, m_carIndex);
                }
                chassisParent.addChild(plasticKitMesh);
                m_nodes[9] = plasticKitMesh;
                AppEngine.helperCommitMesh(plasticKitMesh);
            }

            m3g.Node lightsMesh = (m3g.Node)locators.find(21);
            if (lightsMesh != null)
            {
                AppEngine.helperOrphan(lightsMesh);
                chassisParent.addChild(lightsMesh);
                m_nodes[10] = lightsMesh;
            }

            m3g.Node badgingMesh = (m3g.Node)locators.find(20);
            if (badgingMesh != null)
            {
                AppEngine.helperOrphan(badgingMesh);
                if ((m_carFlags & FLAG_LOCKED) == 0)
                {
                    int appID = (isFlipped()) ? 23 : 31;
                    AppEngine.helperApplyCarAppearance(badgingMesh, appID, m_carIndex);
                }
                chassisParent.addChild(badgingMesh);
                m_nodes[11] = badgingMesh;
                AppEngine.helperCommitMesh(badgingMesh);
            }

            // low detail mesh
            m3g.Node metalLodMesh = (m3g.Node)locators.find(127);
            AppEngine.helperOrphan(metalLodMesh);
            chassisParent.addChild(metalLodMesh);
            m_nodes[2] = metalLodMesh;
            AppEngine.helperCommitMesh(metalLodMesh);

            // low detail mesh with bodykit
            m3g.Node bodyKitLodMesh = (m3g.Node)locators.find(126);
            if (bodyKitLodMesh != null)
            {
                AppEngine.helperOrphan(bodyKitLodMesh);
                chassisParent.addChild(bodyKitLodMesh);
                m_nodes[33] = bodyKitLodMesh;
                AppEngine.helperCommitMesh(bodyKitLodMesh);
            }

            // Bodykit setup
            m3g.Node bodyKitMesh = (m3g.Node)locators.find(25);
            if (bodyKitMesh != null)
            {
                AppEngine.helperOrphan(bodyKitMesh);

                // The bodykit always gets its appearance; only its texture switches to resource
                // 163 for locked cars.
                int resID = canvas.getCarTextureBodykitResID(m_carIndex);
                if ((m_carFlags & FLAG_LOCKED) != 0)
                {
                    resID = 163;
                }
                int appID = (isFlipped()) ? 24 : 32;
                AppEngine.helperApplyCarAppearance(bodyKitMesh, appID, m_carIndex);
                m3g.Image2D bodyKitTexture = canvas.getResourceManager().cachedLoadM3GImage2D(resID, 0);
                AppEngine.helperApplyTexture(bodyKitMesh, bodyKitTexture);
                chassisParent.addChild(bodyKitMesh);
                m_nodes[12] = bodyKitMesh;
            }

            // The wheels group holds the wheel pivots and also the smoke nodes, so it must exist
            // before any of them are added.
            m3g.Group wheelsParent = new m3g.Group();
            // The wheels group hangs under the yaw parent's parent, as a sibling of the yaw
            // parent. The chassis height written to slot 5 therefore does not move the wheels.
            // Without that parent, the group goes under car3D with no extra scale.
            if (bodyMeshParent == null)
            {
                car3D.addChild(wheelsParent);
            }
            else
            {
                bodyMeshParent.addChild(wheelsParent);
                AppEngine.setScalex(wheelsParent, 511999);
            }
            m_nodes[13] = wheelsParent;

            // wheel pivots: front pair, then rear pair
            m3g.Group frontWheelParent = new m3g.Group();
            // Pivots 29 (front) and 27 (rear) keep angle 0, while 28 and 26 are turned by 11796480
            // about Y. setVisibilityBodykit gives 29 and 27 +X positions and 28 and 26 mirrored -X
            // positions.
            AppEngine.setOrientationx(frontWheelParent, 0, 0, 65536, 0);
            m_nodes[29] = frontWheelParent;
            wheelsParent.addChild(frontWheelParent);

            frontWheelParent = new m3g.Group();
            AppEngine.setOrientationx(frontWheelParent, 11796480, 0, 65536, 0);
            m_nodes[28] = frontWheelParent;
            wheelsParent.addChild(frontWheelParent);

            m3g.Group rearWheelParent = new m3g.Group();
            AppEngine.setOrientationx(rearWheelParent, 0, 0, 65536, 0);
            m_nodes[27] = rearWheelParent;
            wheelsParent.addChild(rearWheelParent);

            rearWheelParent = new m3g.Group();
            AppEngine.setOrientationx(rearWheelParent, 11796480, 0, 65536, 0);
            m_nodes[26] = rearWheelParent;
            wheelsParent.addChild(rearWheelParent);

            // shadow
            // Do not use cached versions so each model has a unique shadow so
            // it can be animated individually.
            if (shadowMesh != null)
            {
                m3g.Node shadow = (m3g.Node)shadowMesh.duplicate();
                m_nodes[18] = shadow;
                AppEngine.helperCommitMesh(shadow);
                shadowParent.addChild(shadow);
                AppEngine.setScalex(shadow, MathExt.Fmul(6553, 511999));

            }

            // apply locator scales
            AppEngine.setScaleSafex(m_nodes[1], 8388);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[6]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[7]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[8]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[9]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[10]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[11]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[2]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[33]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[12]);
        }

        /// <summary>
        /// Swaps the mesh in slot wheelIndex: the old one is detached, and the new one goes under
        /// pivot parentIndex and takes the slot. On a first load the old slot is still null.
        /// </summary>
        private void addWheel(int parentIndex, int wheelIndex, m3g.Node wheelMesh)
        {
            m3g.Node toBeReplaced = m_nodes[wheelIndex];
            AppEngine.helperOrphan(toBeReplaced);
            m3g.Group parent = (m3g.Group)m_nodes[parentIndex];
            parent.addChild(wheelMesh);
            m_nodes[wheelIndex] = wheelMesh;
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(wheelMesh);
        }

        /// <summary>
        /// Replaces slot 30. A duplicate of the locator-tree mesh is attached, so the tree keeps
        /// its original for later calls with other indexes. If the tree has no mesh with this id,
        /// the old spoiler is still detached and slot 30 becomes null.
        /// </summary>
        public void loadSpoiler(int spoilerIndex)
        {
            AppEngine canvas = AppEngine.getCanvas();
            ResourceManager resourceManager = canvas.getResourceManager();

            // spoiler
            int spoilerResID = canvas.getTunershopItem(1, 2, spoilerIndex).meshId;
            m3g.Node oldMesh = m_nodes[30];
            if (oldMesh != null)
            {
                AppEngine.helperOrphan(oldMesh);
            }
            m3g.Node spoiler = (m3g.Node)m_chassisLocators.find(spoilerResID);
            if (spoiler != null)
            {
                spoiler = (m3g.Node)spoiler.duplicate();
                // Index 0 keeps the locator mesh's own appearance; any other index gets a spoiler
                // appearance and texture 297, or 163 when locked.
                if (spoilerIndex != 0)
                {
                    int resID = 163;
                    if ((m_carFlags & FLAG_LOCKED) == 0)
                    {
                        resID = 297;
                    }
                    m3g.Image2D texture = resourceManager.cachedLoadM3GImage2D(resID, 0);
                    int appID = (isFlipped()) ? 20 : 27;
                    AppEngine.helperApplyAppearance(spoiler, appID);
                    AppEngine.helperApplyTexture(spoiler, texture);
                }

                // As a child of the metal body, the spoiler is hidden whenever setLOD disables
                // slot 6.
                m3g.Group body = (m3g.Group)m_nodes[6];
                body.addChild(spoiler);

                // The new node received none of the earlier reflection or colour calls, so both
                // are applied again here.
                if (m_hemisphereMap != null)
                {
                    AppEngine.helperApplyHemisphereMappedTexture(spoiler, m_hemisphereMap);
                }
                AppEngine.helperApplyColor(spoiler, modulate(m_carColor, m_modulateColor));
            }
            m_nodes[30] = spoiler;
        }

        /// <summary>
        /// Slot 31 is always cleared first; a meshId of -1 leaves the car with no vinyl. The source
        /// locator is picked from the current bodykit flag: 128 without a kit, 130 with one.
        /// </summary>
        public void setVinyls(int vinylIndex)
        {
            AppEngine canvas = AppEngine.getCanvas();
            ResourceManager resourceManager = canvas.getResourceManager();

            // Remember vinyl setting so bodykit switches can apply the correct transform
            m_vinylIndex = vinylIndex;

            // Load vinyl
            int vinylMeshResID = canvas.getTunershopItem(1, 4, vinylIndex).meshId;
            if (m_nodes[31] != null)
            {
                AppEngine.helperOrphan(m_nodes[31]);
                m_nodes[31] = null;
            }
            if (vinylMeshResID != -1)
            {
                // normal body
                int locatorsID = 128;
                if (hasBodykit())
                {
                    // bodykit
                    locatorsID = 130;
                }
                m3g.Node locatorsMesh = (m3g.Node)(m_chassisLocators.find(locatorsID));
                m3g.Node vinylMesh = (m3g.Node)(locatorsMesh.duplicate());
                m3g.Group chassisParent = (m3g.Group)m_nodes[4];
                chassisParent.addChild(vinylMesh);
                m_nodes[31] = vinylMesh;

                // appearance and texture
                int vinylTexResID = GlobalMembersCarModel.VINYL_TEX_DATA[vinylMeshResID, VINYLS_TEX_DATA_RESID];
                int vinylTexOffset = GlobalMembersCarModel.VINYL_TEX_DATA[vinylMeshResID, VINYLS_TEX_DATA_OFFSET];
                m3g.Image2D vinylTexture = resourceManager.cachedLoadM3GImage2D(vinylTexResID, 0);
                int appID = (isFlipped()) ? 19 : 28;
                AppEngine.helperApplyUniqueAppearance(vinylMesh, appID);

                // texture & texture offset
                AppEngine.helperApplyTexture(vinylMesh, vinylTexture);
                // The offset is taken in units of 1/512; for example, a stored 256 shifts the
                // coordinates by 0.5.
                AppEngine.helperAdjustTextureCoords(vinylMesh, vinylTexOffset / 512f);
                AppEngine.setScaleSafeByJSR184_CAR_SCALE(vinylMesh);
            }
        }

        // -------------------------------------------------------------------------
        // add reflections
        // -------------------------------------------------------------------------
        public void addReflections(m3g.Image2D reflectImage)
        {
            // Any previous map is removed first, so locked cars end up with none.
            releaseReflections();

            // locked models get no reflections
            if ((m_carFlags & FLAG_LOCKED) != 0)
            {
                return;
            }

            m_hemisphereMap = new m3g.Texture2D(reflectImage);
            // Additive blending lays the reflection over the car colour. setFiltering takes the
            // level filter first (nearest) and the image filter second (linear).
            m_hemisphereMap.setBlending(m3g.Texture2D.FUNC_ADD);
            m_hemisphereMap.setFiltering(m3g.Texture2D.FILTER_NEAREST, m3g.Texture2D.FILTER_LINEAR);
            applyReflections(m_hemisphereMap);
        }

        /// <summary>
        /// Passing null clears the map from the same five slots: body, windows, lights, bodykit and
        /// spoiler. The guard skips an unloaded car and locked cars.
        /// </summary>
        private void applyReflections(m3g.Texture2D map)
        {
            if ((m_nodes != null) && (m_nodes.Length > 0) && ((m_carFlags & FLAG_LOCKED) == 0))
            {
                AppEngine.helperApplyHemisphereMappedTexture(m_nodes[6], map);
                AppEngine.helperApplyHemisphereMappedTexture(m_nodes[7], map);
                AppEngine.helperApplyHemisphereMappedTexture(m_nodes[10], map);
                AppEngine.helperApplyHemisphereMappedTexture(m_nodes[12], map);
                AppEngine.helperApplyHemisphereMappedTexture(m_nodes[30], map);
            }
        }

        /// <summary>
        /// Commits the same five slots that applyReflections touches.
        /// </summary>
        public void commit()
        {
            AppEngine.helperCommitMesh(m_nodes[6]);
            AppEngine.helperCommitMesh(m_nodes[7]);
            AppEngine.helperCommitMesh(m_nodes[10]);
            AppEngine.helperCommitMesh(m_nodes[12]);
            AppEngine.helperCommitMesh(m_nodes[30]);
        }

        public void releaseCar()
        {
            // Reflections are cleared first, because applyReflections still needs the filled slot
            // table, which is emptied below.
            releaseReflections();
            m_chassisLocators = null;
            m_animRigAnimPlayer3D = null;
            m_lightsAnimPlayer3D = null;


            m_carMarkers = new m3g.Node[0];
            for (int i = 0; i < m_smokeAnimPlayers.Length; i++)
            {
                m_smokeAnimPlayers[i] = null;
            }
            if (m_nodes.Length > 0)
            {
                // After this, methods that index m_nodes need a new load before use.
                m_nodes = new m3g.Node[0];
            }
            m_carIndex = -1;
            m_carFlags = 0;
        }

        private void releaseReflections()
        {
            applyReflections(null);
            m_hemisphereMap = null;
        }

        /// <summary>
        /// Scales each coordinate by 6553 through Fmul into result[0..2]. Returns false and leaves
        /// result untouched when the locator id is absent; callers in this class ignore the return
        /// value, so a fresh array stays zeros.
        /// </summary>
        public bool getLocatorTranslation(ref int[] result, int locatorId)
        {
            m3g.Node locator = (m3g.Node)(m_chassisLocators.find(locatorId));
            if (locator == null)
            {
                return false;
            }
            int[] values = new int[3];
            locator.getTranslationx(values);
            result[0] = MathExt.Fmul(values[0], 6553);
            result[1] = MathExt.Fmul(values[1], 6553);
            result[2] = MathExt.Fmul(values[2], 6553);
            return true;
        }

        /// <summary>
        /// Two copies go into slots 22 and 23 at locator 27's position, the second with X negated.
        /// The second copy is duplicated from the first, and its translation is then overwritten.
        /// </summary>
        public void addBrakeLights(m3g.Node brakesMesh)
        {
            int[] locatorsXYZF = new int[3];
            getLocatorTranslation(ref locatorsXYZF, 27);

            int locatorX = locatorsXYZF[0];
            int locatorY = locatorsXYZF[1];
            int locatorZ = locatorsXYZF[2];
            m3g.Group chassisParent = (m3g.Group)m_nodes[4];

            brakesMesh = (m3g.Node)brakesMesh.duplicate();
            m_nodes[22] = brakesMesh;
            chassisParent.addChild(brakesMesh);
            AppEngine.setTranslationx(brakesMesh, locatorX, locatorY, locatorZ);

            brakesMesh = (m3g.Node)brakesMesh.duplicate();
            m_nodes[23] = brakesMesh;
            chassisParent.addChild(brakesMesh);
            AppEngine.setTranslationx(brakesMesh, -locatorX, locatorY, locatorZ);

            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[22]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[23]);
        }

        /// <summary>
        /// Same pattern as addBrakeLights, using locator 29 and slots 24 and 25.
        /// </summary>
        public void addHeadlights(m3g.Node headlightsMesh)
        {
            int[] locatorsXYZF = new int[3];
            getLocatorTranslation(ref locatorsXYZF, 29);

            int locatorX = locatorsXYZF[0];
            int locatorY = locatorsXYZF[1];
            int locatorZ = locatorsXYZF[2];
            m3g.Group chassisParent = (m3g.Group)m_nodes[4];

            headlightsMesh = (m3g.Node)headlightsMesh.duplicate();
            m_nodes[24] = headlightsMesh;
            chassisParent.addChild(headlightsMesh);
            AppEngine.setTranslationx(headlightsMesh, locatorX, locatorY, locatorZ);

            headlightsMesh = (m3g.Node)headlightsMesh.duplicate();
            m_nodes[25] = headlightsMesh;
            chassisParent.addChild(headlightsMesh);
            AppEngine.setTranslationx(headlightsMesh, -locatorX, locatorY, locatorZ);

            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[24]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[25]);
        }

        /// <summary>
        /// Both nitro meshes hang under the slot 19 group, so setVisibilityNitro toggles them
        /// together. Locator 31 is optional, so slot 21 may stay null.
        /// </summary>
        public void addNitro(m3g.Node nitroMesh)
        {
            int[] locatorsXYZF = new int[3];
            m3g.Group chassisParent = (m3g.Group)m_nodes[4];

            getLocatorTranslation(ref locatorsXYZF, 30);

            m3g.Group nitroTransform = new m3g.Group();
            chassisParent.addChild(nitroTransform);
            m_nodes[19] = nitroTransform;

            nitroMesh = (m3g.Node)nitroMesh.duplicate();
            nitroTransform.addChild(nitroMesh);
            m_nodes[20] = nitroMesh;
            AppEngine.setTranslationx(nitroMesh, locatorsXYZF[0], locatorsXYZF[1], locatorsXYZF[2]);
            AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[20]);

            // check if a second nitro locator exists
            m3g.Node secondNitroLocator = (m3g.Node)(m_chassisLocators.find(31));
            if (secondNitroLocator != null)
            {
                getLocatorTranslation(ref locatorsXYZF, 31);
                nitroMesh = (m3g.Node)nitroMesh.duplicate();
                nitroTransform.addChild(nitroMesh);
                m_nodes[21] = nitroMesh;
                AppEngine.setTranslationx(nitroMesh, locatorsXYZF[0], locatorsXYZF[1], locatorsXYZF[2]);
                AppEngine.setScaleSafeByJSR184_CAR_SCALE(m_nodes[21]);
            }
        }

        /// <summary>
        /// Attached to the car group rather than the chassis, so chassis and rig transforms do not
        /// move it. setHealthLevel(100) sets animation time 0.
        /// </summary>
        public void addHealthbar(m3g.Node healthMesh)
        {
            healthMesh = (m3g.Node)healthMesh.duplicate();
            m3g.Group car = (m3g.Group)m_nodes[1];
            car.addChild(healthMesh);
            AppEngine.setScalex(healthMesh, 6553);
            healthMesh.setTranslationx(0, 163840, 0);
            m_nodes[34] = healthMesh;
            setHealthLevel(100);
        }

        /// <summary>
        /// Shares slot 34 with addHealthbar and differs only in its translation.
        /// </summary>
        public void addPlayerHealthbar(m3g.Node healthMesh)
        {
            healthMesh = (m3g.Node)healthMesh.duplicate();
            m3g.Group car = (m3g.Group)m_nodes[1];
            car.addChild(healthMesh);
            AppEngine.setScalex(healthMesh, 6553);

            healthMesh.setTranslationx(0, 114688, -196608);
            m_nodes[34] = healthMesh;
            setHealthLevel(100);
        }

        /// <summary>
        /// Replaces the marker array with hidden clones. None is attached until setCarMarker picks
        /// one.
        /// </summary>
        public void addCarMarkers(ref m3g.Node[] markers)
        {
            m_carMarkers = new m3g.Node[markers.Length];
            for (int i = 0; i < markers.Length; i++)
            {
                m3g.Node cloned = (m3g.Node)markers[i].duplicate();
                m_carMarkers[i] = cloned;

                cloned.setScalex(6553, 6553, 6553);
                cloned.setRenderingEnable(false);
                AppEngine.helperCommitMesh(cloned);
            }
        }

        // -------------------------------------------------------------------------
        // effect functions
        // -------------------------------------------------------------------------
        public void addEffectOrigin(m3g.Node node)
        {
            m3g.Group car = (m3g.Group)m_nodes[1];
            car.addChild(node);
        }

        /// <summary>
        /// Chassis children move with setCarChassisTransform and with the rig-driven yaw parent
        /// above it.
        /// </summary>
        public void addEffectChassis(m3g.Node node)
        {
            m3g.Group chassis = (m3g.Group)m_nodes[4];
            chassis.addChild(node);
        }

        public void addEffectWheels(m3g.Node node)
        {
            m3g.Group wheels = (m3g.Group)m_nodes[13];
            wheels.addChild(node);
        }

        /// <summary>
        /// All positions come from locator 34, the locator setVisibilityBodykit uses for the rear
        /// pivots without a kit. Left copies take negated X, and tyre marks sit lower than smoke
        /// and dust. Every node starts hidden, with its own player in the matching SAP slot.
        /// </summary>
        public void addSmoke(m3g.Node smoke, m3g.Node tyreMark, m3g.Node dust)
        {
            AnimationManager3D animationManager3D = AppEngine.getCanvas().getAnimationManager3D();

            // smoke particles - left/right
            int[] posXYZF = new int[3];
            getLocatorTranslation(ref posXYZF, 34);
            int locXL = -posXYZF[0];
            int locXR = posXYZF[0];
            int locY = 16384;
            int locYM = 6553;
            int locZ = posXYZF[2];
            m3g.Group wheelsParent = (m3g.Group)m_nodes[13];

            m3g.Node node = (m3g.Node)smoke.duplicate();
            m_nodes[36] = node;
            wheelsParent.addChild(node);
            node.setTranslationx(locXL, locY, locZ);
            node.setRenderingEnable(false);
            m_smokeAnimPlayers[SAP_SMOKE_LEFT] = animationManager3D.createAnimPlayer3D();
            m_smokeAnimPlayers[SAP_SMOKE_LEFT].setNode(node);

            node = (m3g.Node)smoke.duplicate();
            m_nodes[37] = node;
            wheelsParent.addChild(node);
            node.setTranslationx(locXR, locY, locZ);
            node.setRenderingEnable(false);
            m_smokeAnimPlayers[SAP_SMOKE_RIGHT] = animationManager3D.createAnimPlayer3D();
            m_smokeAnimPlayers[SAP_SMOKE_RIGHT].setNode(node);

            // tyre mark
            if (tyreMark != null)
            {
                node = (m3g.Node)tyreMark.duplicate();
                m_nodes[38] = node;
                wheelsParent.addChild(node);
                node.setTranslationx(locXL, locYM, locZ);
                node.setRenderingEnable(false);
                m_smokeAnimPlayers[SAP_TMARK_LEFT] = animationManager3D.createAnimPlayer3D();
                m_smokeAnimPlayers[SAP_TMARK_LEFT].setNode(node);

                node = (m3g.Node)tyreMark.duplicate();
                m_nodes[39] = node;
                wheelsParent.addChild(node);
                node.setTranslationx(locXR, locYM, locZ);
                node.setRenderingEnable(false);
                m_smokeAnimPlayers[SAP_TMARK_RIGHT] = animationManager3D.createAnimPlayer3D();
                m_smokeAnimPlayers[SAP_TMARK_RIGHT].setNode(node);
            }

            // dust
            node = (m3g.Node)dust.duplicate();
            m_nodes[40] = node;
            wheelsParent.addChild(node);
            node.setTranslationx(locXL, locY, locZ);
            node.setRenderingEnable(false);
            m_smokeAnimPlayers[SAP_DUST_LEFT] = animationManager3D.createAnimPlayer3D();
            m_smokeAnimPlayers[SAP_DUST_LEFT].setNode(node);

            node = (m3g.Node)dust.duplicate();
            m_nodes[41] = node;
            wheelsParent.addChild(node);
            node.setTranslationx(locXR, locY, locZ);
            node.setRenderingEnable(false);
            m_smokeAnimPlayers[SAP_DUST_RIGHT] = animationManager3D.createAnimPlayer3D();
            m_smokeAnimPlayers[SAP_DUST_RIGHT].setNode(node);
        }
        
        /// <summary>
        /// Collision group 37 is required; group 238 is optional, and each group's first child must
        /// cast to a Mesh.
        /// </summary>
        private void extractBoundingBoxes()
        {
            // Car NOBB
            m3g.Group collisionRect = (m3g.Group)m_chassisLocators.find(37);
            m3g.Mesh rectMesh = m3g.Mesh.m3g_cast(collisionRect.getChild(0));
            getBoundingBoxFromMesh(rectMesh, ref m_boundingBox);

            // Bodykit NOBB
            m3g.Group collisionRectBodyKit = (m3g.Group)m_chassisLocators.find(238);
            if (collisionRectBodyKit != null)
            {
                m3g.Mesh rectMeshBodyKit = m3g.Mesh.m3g_cast(collisionRectBodyKit.getChild(0));
                getBoundingBoxFromMesh(rectMeshBodyKit, ref m_boundingBoxBodyKit);
            }
        }

        /// <summary>
        /// Fills boxArray with {xMin, zMin, xMax, zMax} taken over every vertex of the mesh, scaled
        /// by 6553 × 0.128 and truncated to int.
        /// </summary>
        private void getBoundingBoxFromMesh(m3g.Mesh rectMesh, ref int[] boxArray)
        {
            // Retrieve the vertex positions of the colliding
            // rectangle, ignore Y axis
            m3g.VertexBuffer vb = rectMesh.getVertexBuffer();
            int vertexCount = vb.getVertexCount();
            float[] scaleBias = new float[4];
            // The M3G positions query returns one scale in scaleBias[0] and the x, y, z biases in
            // [1] to [3]; y is not needed here.
            m3g.VertexArray positions = vb.getPositions(ref scaleBias);
            int componentCount = positions.getComponentCount();
            // For collision purposes, we need the big rectangle
            float xMin = 0;
            float xMax = 0;
            float zMin = 0;
            float zMax = 0;
            float[] vertices = new float[vertexCount * componentCount];
            positions.@get(0, vertexCount, ref vertices);

            float scaleF = scaleBias[0];
            float biasX = scaleBias[1];
            float biasZ = scaleBias[3];

            // Reading X at offset 0 and Z at offset 2 needs at least three components per vertex.
            for (int i = 0; i < vertexCount; i++)
            {
                float x = scaleF * vertices[(i * componentCount) + 0] + biasX;
                float z = scaleF * vertices[(i * componentCount) + 2] + biasZ;

                // The i == 0 test seeds each bound from the first vertex, so the 0 start values do
                // not count. Example: x values -2 and 3 with scale 0.5 and bias 1 give 0 and 2.5,
                // so xMin is 0 and xMax 2.5. With no vertices, all four stay 0.
                if ((x < xMin) || (i == 0)) xMin = x;
                if ((x > xMax) || (i == 0)) xMax = x;
                if ((z < zMin) || (i == 0)) zMin = z;
                if ((z > zMax) || (i == 0)) zMax = z;
            }

            // Example: 10 × 6553 × 0.128 = 8387.84, which the cast truncates toward zero to 8387;
            // -10 gives -8387.
            boxArray[0] = (int)(xMin * 6553f * 0.128);   // xMin
            boxArray[1] = (int)(zMin * 6553f * 0.128);   // zMin
            boxArray[2] = (int)(xMax * 6553f * 0.128);   // xMax
            boxArray[3] = (int)(zMax * 6553f * 0.128);   // zMax
        }

        // -------------------------------------------------------------------------
        // poser functions
        // -------------------------------------------------------------------------
        public void setTempChassisYF(int chassisYF)
        {
            m_nodes[5].setTranslationx(0, MathExt.Fmul(chassisYF, 511999), 0);
        }

        public void resetChassisYF()
        {
             m_nodes[5].setTranslationx(0, MathExt.Fmul(m_chassisYF, 511999), 0);
        }

        public int getDefaultChassisYF()
        {
            return m_defaultChassisYF;
        }

        public int getChassisYF()
        {
            return m_chassisYF;
        }

        // -------------------------------------------------------------------------
        // returns an int[4] array representing the AABB (Axis-Aligned Bounding Box)
        // the array is stored in the order {xMin, zMin, xMax, zMax}
        // -------------------------------------------------------------------------
        public int[] getBoundingBox()
        {
            if (m_nodes[12] == null)
            {
                return m_boundingBox;
            }

            // If the bodykit exists, use it only if it's enabled.
            if (m_nodes[12].isRenderingEnabled())
            {
                return m_boundingBoxBodyKit;
            }
            else
            {
                return m_boundingBox;
            }
        }

        // -------------------------------------------------------------------------
        // returns the width and height from the boundingBox, either the normal one
        // or the bodykit one if enabled.
        // -------------------------------------------------------------------------
        public int getBoundingWidth()
        {
            if (m_nodes[12] == null)
            {
                return m_boundingBox[2] - m_boundingBox[0];
            }

            // If the bodykit exists, use it only if it's enabled.
            if (m_nodes[12].isRenderingEnabled())
            {
                return m_boundingBoxBodyKit[2] - m_boundingBoxBodyKit[0];
            }
            else
            {
                return m_boundingBox[2] - m_boundingBox[0];
            }
        }
        /// <summary>
        /// zMax - zMin, chosen between the two boxes the same way as in getBoundingWidth.
        /// </summary>
        public int getBoundingHeight()
        {
            if (m_nodes[12] == null)
            {
                return m_boundingBox[3] - m_boundingBox[1];
            }

            // If the bodykit exists, use it only if it's enabled.
            if (m_nodes[12].isRenderingEnabled())
            {
                return m_boundingBoxBodyKit[3] - m_boundingBoxBodyKit[1];
            }
            else
            {
                return m_boundingBox[3] - m_boundingBox[1];
            }
        }

        /// <summary>
        /// Disabling the root hides every descendant, including markers, healthbar and effects.
        /// </summary>
        public void setVisibilityAll(bool visible)
        {
            m_nodes[0].setRenderingEnable(visible);
        }

        public bool getVisibilityAll()
        {
            return m_nodes[0].isRenderingEnabled();
        }

        public void setVisibilityCar(bool visible)
        {
            m_nodes[1].setRenderingEnable(visible);
        }

        /// <summary>
        /// When a bodykit mesh exists, slots 8 and 9 are used unchecked, so such a car needs both
        /// plastic meshes. This call enables kit nodes regardless of level, so calling setLOD
        /// afterwards restores the level's hiding.
        /// </summary>
        public void setVisibilityBodykit(bool visible)
        {
            m3g.Node bodyKit = m_nodes[12];
            if (bodyKit != null)
            {
                bodyKit.setRenderingEnable(visible);
                
                m_nodes[8].setRenderingEnable(!visible);
                m_nodes[9].setRenderingEnable(visible);
            }

            // These wheel locators fix the wheel pivot positions. The bodykit uses its own locators
            // (132 and 134) because its wheel placement differs.
            int frontWheelLocator = 32;
            int rearWheelLocator = 34;

            // The vinyls must be reapplied when the bodykit state changes,
            // since the bodykit / vinyl mesh transforms differ.
            bool reapplyVinyls = (m_vinylIndex > 0) && (hasBodykit() != visible);

            if (visible)
            {
                m_carFlags |= FLAG_BODYKIT;
                frontWheelLocator = 132;
                rearWheelLocator = 134;
            }
            else
            {
                m_carFlags &= ~FLAG_BODYKIT;
            }

            // reapplyVinyls is computed before the flag change because hasBodykit must report the
            // old state. setVinyls runs after the change because it picks locator 128 or 130 from
            // the new state.
            if (reapplyVinyls)
            {
                setVinyls(m_vinylIndex);
            }

            // Each pivot is placed at its locator position times car3DScale plus the fixed (tX,
            // tY, tZ). The -X pivot of each pair gets the negated locator X; for example, locator
            // X 10 gives Fmul(6553, 10) on pivot 29 and Fmul(6553, -10) on pivot 28.
            int car3DScale = 6553;
            int tX = 0;
            int tY = MathExt.Fmul(340787, 6553); //5.2
            int tZ = MathExt.Fmul(MathExt.Fmul(-98304, 8388), 6553);
            m3g.Node locator = (m3g.Node)m_chassisLocators.find(frontWheelLocator);
            int[] locatorXYZ = new int[3];
            locator.getTranslationx(locatorXYZ);

            AppEngine.setTranslationx(m_nodes[29], 
                                      MathExt.Fmul(car3DScale, locatorXYZ[0]) + tX,
                                      MathExt.Fmul(car3DScale, locatorXYZ[1]) + tY,
                                      MathExt.Fmul(car3DScale, locatorXYZ[2]) + tZ);
            AppEngine.setTranslationx(m_nodes[28],
                                      MathExt.Fmul(car3DScale, -locatorXYZ[0]) + tX,
                                      MathExt.Fmul(car3DScale, locatorXYZ[1]) + tY,
                                      MathExt.Fmul(car3DScale, locatorXYZ[2]) + tZ);

            locator = (m3g.Node)m_chassisLocators.find(rearWheelLocator);
            locator.getTranslationx(locatorXYZ);
            AppEngine.setTranslationx(m_nodes[27],
                                      MathExt.Fmul(car3DScale, locatorXYZ[0]) + tX,
                                      MathExt.Fmul(car3DScale, locatorXYZ[1]) + tY,
                                      MathExt.Fmul(car3DScale, locatorXYZ[2]) + tZ);
            AppEngine.setTranslationx(m_nodes[26],
                                      MathExt.Fmul(car3DScale, -locatorXYZ[0]) + tX,
                                      MathExt.Fmul(car3DScale, locatorXYZ[1]) + tY,
                                      MathExt.Fmul(car3DScale, locatorXYZ[2]) + tZ);
        }

        /// <summary>
        /// Slot 25 is assumed whenever slot 24 is set, since addHeadlights fills both.
        /// </summary>
        public void setVisibilityHeadlights(bool visible)
        {
            if (m_nodes[24] != null)
            {
                m_nodes[24].setRenderingEnable(visible);
                m_nodes[25].setRenderingEnable(visible);
            }
        }

        public void setVisibilityBrakes(bool visible)
        {
            if (m_nodes[22] != null)
            {
                m_nodes[22].setRenderingEnable(visible);
                m_nodes[23].setRenderingEnable(visible);
            }
        }

        public void setVisibilityNitro(bool visible)
        {
            if (m_nodes[19] != null)
            {
                m_nodes[19].setRenderingEnable(visible);
            }
        }

        public void setVisibilityShadow(bool visible)
        {
            if (m_nodes[18] != null)
            {
                m_nodes[18].setRenderingEnable(visible);
            }
        }

        public void setVisibilityHealthbar(bool visible)
        {
            if (m_nodes[34] != null)
            {
                m_nodes[34].setRenderingEnable(visible);
            }
        }

        public void setHealthbarAlpha(int alphaF)
        {
            if (m_nodes[34] != null)
            {
                AppEngine.helperApplyAlphax(m_nodes[34], alphaF);
            }
        }

        /// <summary>
        /// Maps health to an animation time: level 100 gives 0, level 50 gives 1000, level 0 gives
        /// 2000.
        /// </summary>
        public void setHealthLevel(int level)
        {
            if (m_nodes[34] != null)
            {
                int animationTargetTime = 2000 - (level * 20);
                m_nodes[34].animate(animationTargetTime);
            }
        }

        /// <summary>
        /// number must be a valid index into m_carMarkers. The marker is moved only when it differs
        /// from the current one. The stored marker flag is then applied, because clones come from
        /// addCarMarkers hidden.
        /// </summary>
        public void setCarMarker(int number)
        {
            if ((m_carMarkers != null) && (m_carMarkers.Length > 0))
            {
                m3g.Node markerMesh = m_carMarkers[number];
                if (m_nodes[35] != markerMesh)
                {
                    AppEngine.helperOrphan(m_nodes[35]);
                    m3g.Group car = (m3g.Group)m_nodes[1];
                    car.addChild(markerMesh);
                    m_nodes[35] = markerMesh;
                    markerMesh.setTranslationx(0, 163840, -32768);
                }

                setVisibilityCarMarker((m_carFlags & FLAG_CARMARKER) != 0);
            }
        }

        /// <summary>
        /// The flag is kept even with no marker attached, so a later setCarMarker honours it.
        /// </summary>
        public void setVisibilityCarMarker(bool visible)
        {
            if (m_nodes[35] != null)
            {
                m_nodes[35].setRenderingEnable(visible);
            }
            if (visible)
            {
                m_carFlags |= FLAG_CARMARKER;
            }
            else
            {
                m_carFlags &= ~FLAG_CARMARKER;
            }
        }

        // -------------------------------------------------------------------------
        // color functions
        // -------------------------------------------------------------------------
        
        private int modulate(int color1, int color2)
        {
            // The alpha mask is a long, so the top byte comes out as 0 to 255 rather than
            // sign-extended.
            int a = (int)((((color1 & 0xFF000000L) >> 24) *
                            ((color2 & 0xFF000000L) >> 24)) >> 8);
            int r = (((color1 & 0x00FF0000) >> 16) *
                     ((color2 & 0x00FF0000) >> 16)) >> 8;
            int g = (((color1 & 0x0000FF00) >> 8) *
                     ((color2 & 0x0000FF00) >> 8)) >> 8;
            int b = ((color1 & 0x000000FF) *
                     (color2 & 0x000000FF)) >> 8;

            // An alpha of 128 or more lands in the sign bit of the int result.
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        /// <summary>
        /// m_carColor keeps the requested colour even for locked cars, which are drawn with white
        /// modulated instead. The result goes to body, bodykit, spoiler and both LOD bodies.
        /// </summary>
        public void setCarColor(int color)
        {
            // save car color
            m_carColor = color;

            // overwrite color for locked cars
            if ((m_carFlags & FLAG_LOCKED) != 0)
            {
                color = unchecked((int)0xFFFFFFFF);
            }

            // modulate with modulation color
            color = modulate(color, m_modulateColor);

            // modify objects' colors
            AppEngine.helperApplyColor(m_nodes[6], color);
            AppEngine.helperApplyColor(m_nodes[12], color);
            AppEngine.helperApplyColor(m_nodes[30], color);
            AppEngine.helperApplyColor(m_nodes[2], color);
            AppEngine.helperApplyColor(m_nodes[33], color);
        }

        public int getCarColor()
        {
            return m_carColor;
        }

        /// <summary>
        /// The body parts get their colour through setCarColor, modulated; wheels, vinyl, plastic,
        /// badging, windows and lights get the modulation colour itself.
        /// </summary>
        public void setModulationColor(int color)
        {
            m_modulateColor = color;

            // modify car color
            setCarColor(m_carColor);

            // modify remaining appearance colors
            AppEngine.helperApplyColor(m_nodes[14], color);
            AppEngine.helperApplyColor(m_nodes[15], color);
            AppEngine.helperApplyColor(m_nodes[17], color);
            AppEngine.helperApplyColor(m_nodes[16], color);

            AppEngine.helperApplyColor(m_nodes[31], color);
            AppEngine.helperApplyColor(m_nodes[8] , color);
            AppEngine.helperApplyColor(m_nodes[9] , color);
            AppEngine.helperApplyColor(m_nodes[11], color);
            AppEngine.helperApplyColor(m_nodes[7] , color);
            AppEngine.helperApplyColor(m_nodes[10], color);
        }

        public int getModulationColor()
        {
            return m_modulateColor;
        }

        /// <summary>
        /// Both scales pass through Fmul with 6553 and replace the nodes' scale. The second node of
        /// each pair is assumed whenever the first exists.
        /// </summary>
        public void setLightScales(int headlightScaleF, int brakelightScaleF)
        {
            headlightScaleF = MathExt.Fmul(headlightScaleF, 6553);
            brakelightScaleF = MathExt.Fmul(brakelightScaleF, 6553);

            m3g.Node headlight0 = m_nodes[24];
            if (headlight0 != null)
            {
                m3g.Node headlight1 = m_nodes[25];
                AppEngine.setScalex(headlight0, headlightScaleF);
                AppEngine.setScalex(headlight1, headlightScaleF);
            }

            m3g.Node brake0 = m_nodes[22];
            if (brake0 != null)
            {
                m3g.Node brake1 = m_nodes[23];
                AppEngine.setScalex(brake0, brakelightScaleF);
                AppEngine.setScalex(brake1, brakelightScaleF);
            }
        }

        /// <summary>
        /// The vertical offset uses scaleF - 65536, which is 0 at scaleF 65536, times factor added
        /// to 65536, then applied to the base height 163840. The healthbar's translation is
        /// rewritten with Z 0, and the marker's with Z -32768, the same Z setCarMarker uses.
        /// </summary>
        public void setMarkerScales(int scaleF)
        {
            int scale = MathExt.Fmul(scaleF, 6553);

            // apply marker scale
            m3g.Node healthbar = m_nodes[34];
            if (healthbar != null)
            {
                healthbar.setScalex(scale, scale, scale);

                int factor = 13107;
                int offsetY = MathExt.Fmul(163840, 65536 + MathExt.Fmul(scaleF - 65536, factor));
                healthbar.setTranslationx(0, offsetY, 0);
            }
            m3g.Node carmarker = m_nodes[35];
            if (carmarker != null)
            {
                carmarker.setScalex(scale, scale, scale);

                int factor = 13107;
                int offsetY = MathExt.Fmul(163840, 65536 + MathExt.Fmul(scaleF - 65536, factor));
                carmarker.setTranslationx(0, offsetY, -32768);
            }
        }

        public void setWheelCamber(int camberDegF)
        {
            // A fresh transform per call is applied to all four wheel meshes (slots 14 to 17) as a
            // rotation about Z.
            m3g.Transform trans = new m3g.Transform();
            trans.setIdentity();
            // negative because we are rotating in right-handed coordinates
            trans.postRotatex(-camberDegF, 0, 0, 65536);
            m_nodes[16].setTransform(ref trans);
            m_nodes[15].setTransform(ref trans);
            m_nodes[17].setTransform(ref trans);
            m_nodes[14].setTransform(ref trans);
        }

        /// <summary>
        /// Wheels 17 and 14 sit under the -X pivots 28 and 26, which are turned about Y, so they
        /// get the negated angle.
        /// </summary>
        public void setWheelRotation(int rotationDegF)
        {
            AppEngine.setOrientationx(m_nodes[17], -rotationDegF, 65536, 0, 0);
            AppEngine.setOrientationx(m_nodes[16], rotationDegF, 65536, 0, 0);
            AppEngine.setOrientationx(m_nodes[14], -rotationDegF, 65536, 0, 0);
            AppEngine.setOrientationx(m_nodes[15], rotationDegF, 65536, 0, 0);
        }

        /// <summary>
        /// Only the front pivots steer; pivot 28 keeps the same base angle prepareNodes gave it.
        /// </summary>
        public void setWheelSteeringAngle(int rotationDegF)
        {
            AppEngine.setOrientationx(m_nodes[28], 11796480 + rotationDegF, 0, 65536, 0);
            AppEngine.setOrientationx(m_nodes[29], rotationDegF, 0, 65536, 0);
        }

        /// <summary>
        /// Level 0 shows the full body, plastic parts, shadow and wheels. Level 1 swaps in the LOD
        /// body and keeps windows and lights. Level 2 keeps only the LOD body and shadow. Level 3
        /// keeps the LOD body alone. Level 4 hides all of these. Other values leave them as they
        /// were, though the bodykit block still runs. Slots 2, 6 and 13 are required, and windows,
        /// badging and lights must exist whenever plastic does.
        /// </summary>
        public void setLOD(int level)
        {
            m3g.Node carNode = m_nodes[6];
            m3g.Node bodyKitNode = m_nodes[12];
            m3g.Node plasticNode = m_nodes[8];
            m3g.Node plasticKitNode = m_nodes[9];
            m3g.Node windowsNode = m_nodes[7];
            m3g.Node badgingNode = m_nodes[11];
            m3g.Node lightsNode = m_nodes[10];
            m3g.Node shadowNode = m_nodes[18];
            m3g.Node wheelsNode = m_nodes[13];
            m3g.Node lodNode = m_nodes[2];
            m3g.Node lodNodeBK = m_nodes[33];

            switch (level)
            {
                case 0:
                    lodNode.setRenderingEnable(false);
                    carNode.setRenderingEnable(true);
                    if (plasticNode != null)
                    {
                        plasticNode.setRenderingEnable(true);
                        windowsNode.setRenderingEnable(true);
                        badgingNode.setRenderingEnable(true);
                        lightsNode.setRenderingEnable(true);
                    }
                    if (shadowNode != null)
                    {
                        shadowNode.setRenderingEnable(true);
                    }
                    wheelsNode.setRenderingEnable(true);
                    break;
                case 1:
                    lodNode.setRenderingEnable(true);
                    carNode.setRenderingEnable(false);
                    if (plasticNode != null)
                    {
                        plasticNode.setRenderingEnable(false);
                        windowsNode.setRenderingEnable(true);
                        badgingNode.setRenderingEnable(false);
                        lightsNode.setRenderingEnable(true);
                    }
                    if (shadowNode != null)
                    {
                        shadowNode.setRenderingEnable(true);
                    }
                    wheelsNode.setRenderingEnable(false);
                    break;
                case 2:
                    lodNode.setRenderingEnable(true);
                    carNode.setRenderingEnable(false);
                    if (plasticNode != null)
                    {
                        plasticNode.setRenderingEnable(false);
                        windowsNode.setRenderingEnable(false);
                        badgingNode.setRenderingEnable(false);
                        lightsNode.setRenderingEnable(false);
                    }
                    if (shadowNode != null)
                    {
                        shadowNode.setRenderingEnable(true);
                    }
                    wheelsNode.setRenderingEnable(false);
                    break;
                case 3:
                    lodNode.setRenderingEnable(true);
                    carNode.setRenderingEnable(false);
                    if (plasticNode != null)
                    {
                        plasticNode.setRenderingEnable(false);
                        windowsNode.setRenderingEnable(false);
                        badgingNode.setRenderingEnable(false);
                        lightsNode.setRenderingEnable(false);
                    }
                    if (shadowNode != null)
                    {
                        shadowNode.setRenderingEnable(false);
                    }
                    wheelsNode.setRenderingEnable(false);
                    break;
                case 4:
                    lodNode.setRenderingEnable(false);
                    carNode.setRenderingEnable(false);
                    if (plasticNode != null)
                    {
                        plasticNode.setRenderingEnable(false);
                        windowsNode.setRenderingEnable(false);
                        badgingNode.setRenderingEnable(false);
                        lightsNode.setRenderingEnable(false);
                    }
                    if (shadowNode != null)
                    {
                        shadowNode.setRenderingEnable(false);
                    }
                    wheelsNode.setRenderingEnable(false);
                    break;
            }

            // Bodykit LOD management
            if (hasBodykit())
            {
                if (bodyKitNode != null)
                {
                    bodyKitNode.setRenderingEnable(carNode.isRenderingEnabled());
                }
                if (lodNodeBK != null)
                {
                    lodNodeBK.setRenderingEnable(lodNode.isRenderingEnabled());
                }
                if (plasticKitNode != null)
                {
                    plasticKitNode.setRenderingEnable(plasticNode.isRenderingEnabled());
                    // When a bodykit plastic mesh exists it takes over, so the plain one is always
                    // hidden here whatever level was chosen.
                    plasticNode.setRenderingEnable(false);
                }
            }
            else
            {
                if (bodyKitNode != null)
                {
                    bodyKitNode.setRenderingEnable(false);
                }
                if (lodNodeBK != null)
                {
                    lodNodeBK.setRenderingEnable(false);
                }
                if (plasticKitNode != null)
                {
                    plasticKitNode.setRenderingEnable(false);
                }
            }
        }

        /// <summary>
        /// Moves node 1, carrying the whole car and everything attached through addEffectOrigin.
        /// </summary>
        public void setCarTranslationx(int xF, int yF, int zF)
        {
            AppEngine.setTranslationx(m_nodes[1], xF, yF, zF);
        }

        public void setCarYawx(int yawDegF)
        {
            AppEngine.setOrientationx(m_nodes[1], yawDegF, 0, 65536, 0);
        }

        public int getCarYawF()
        {
            return 0;
        }

        /// <summary>
        /// Needs shadow slot 18, which only unflipped cars have, and the rig player created by
        /// loadCar.
        /// </summary>
        public int getAnimatedShadowYawF()
        {
            // Compute car's shadow rotation in degrees by using animation rig
            // quaternion yaw rotation.

            m3g.Node shadowParent = m_nodes[18].getParent();
            int numTracks = shadowParent.getAnimationTrackCount();
            float[] quaternion = null;
            m3g.AnimationTrack yawTrack = null;

            for (int i = 0; i < numTracks; i++)
            {
                if (shadowParent.getAnimationTrack(i).getTargetProperty() == m3g.AnimationTrack.ORIENTATION)
                {
                    yawTrack = shadowParent.getAnimationTrack(i);
                    break;
                }
            }

            quaternion = yawTrack.getSampleValue(m_animRigAnimPlayer3D.getAnimTime());
            // For a yaw-only quaternion, w = cos(angle/2), so the angle is twice acos(w). This
            // assumes the yaw track (property 268) exists on the shadow parent, because yawTrack
            // is used without a null check.
            return 2 * MathExt.Facos((int)(65536f * quaternion[3]));

        }

        public void setCarDriftYawx(int yawDegF)
        {
            // Composing T(0,0,+98304)·R·T(0,0,-98304) rotates node 1 about the point z = 98304
            // rather than its own origin. setTransform writes the general matrix of node 1, while
            // setCarTranslationx and setCarYawx go through other AppEngine calls.
            tempTransform.setIdentity();
            tempTransform.postTranslatex(0, 0, 98304);
            tempTransform.postRotatex(yawDegF, 0, 65536, 0);
            tempTransform.postTranslatex(0, 0, -98304);
            m_nodes[1].setTransform(ref tempTransform);
        }
        
        /// <summary>
        /// Replaces the general matrix of chassis group 4, which sits under the rig-driven yaw
        /// parent.
        /// </summary>
        public void setCarChassisTransform(m3g.Transform trans)
        {
            m_nodes[4].setTransform(ref trans);
        }

        /// <summary>
        /// Replaces the general matrix of car3D (3), which every chassis child inherits.
        /// </summary>
        public void setCarTransform(m3g.Transform trans)
        {
            m_nodes[3].setTransform(ref trans);
        }

        public void updateHemisphereMap(m3g.Transform camera)
        {
            // Nothing to update when no reflections were added or the car is locked.
            if (m_hemisphereMap == null) return;

            if ((m_carFlags & FLAG_INMENU) == 0)
            {
                // If we're in the game, compute the transform that points towards the car.
                tempTransform.setIdentity();
                // In game, the map gets the metal body's transform relative to the root, scaled by
                // 78.125 and then multiplied by the camera transform.
                m_nodes[6].getTransformTo(m_nodes[0], tempTransform);
                tempTransform.postScale(78.125f, 78.125f, 78.125f);
                tempTransform.postMultiply(ref camera);
                AppEngine.helperTransformHemisphereMap(m_hemisphereMap, tempTransform);
            }
            else
            {
                // Otherwise, apply the world transform as-is.
                AppEngine.helperTransformHemisphereMap(m_hemisphereMap, camera);
            }
        }

        /// <summary>
        /// worldTime is passed straight to animate on both nitro meshes; slot 21 exists only when
        /// locator 31 did.
        /// </summary>
        public void animateNitro(int worldTime)
        {
            if (m_nodes[20] != null)
            {
                m_nodes[20].animate(worldTime);
            }
            if (m_nodes[21] != null)
            {
                m_nodes[21].animate(worldTime);
            }
        }

        /// <summary>
        /// timeStep advances the marker-light loop; cars without marker lights have no player, so
        /// this does nothing for them.
        /// </summary>
        public void animateLights(int timeStep)
        {
            if (m_lightsAnimPlayer3D != null)
            {
                m_lightsAnimPlayer3D.updateAnim(timeStep);
            }
        }

        public void updateSmoke(int timeStep, bool leftWheelSmoke, bool rightWheelSmoke,
                                bool leftWheelDust, bool rightWheelDust)
        {
            // Slot 36 is null until addSmoke runs, so nothing happens before that.
            if (m_nodes[36] == null)
            {
                return;
            }

            // The loop runs downwards so the dust slots (5, 4) are handled first. Active dust
            // clears that side's smoke flag, so both the tyre marks (3, 2) and the smoke (1, 0)
            // stay idle on that wheel.
            for (int i = SAP_COUNT - 1; i >= 0; i--)
            {
                bool mustUpdateSmoke = false;
                AnimPlayer3D animPlayer3D = null;

                short animSmoke = 0;
                short animSmokeOneShot = 0;
                short animSmokeToIdle = 0;
                m3g.Node node = null;

                switch (i)
                {
                    // Smoke during Screech
                    case SAP_SMOKE_LEFT:
                    case SAP_SMOKE_RIGHT:
                        animSmoke = 2;
                        animSmokeOneShot = 1;
                        animSmokeToIdle = 3;
                        if (i == SAP_SMOKE_RIGHT)
                        {
                            mustUpdateSmoke = rightWheelSmoke;
                            animPlayer3D = m_smokeAnimPlayers[SAP_SMOKE_RIGHT];
                            node = m_nodes[37];
                        }
                        else
                        {
                            mustUpdateSmoke = leftWheelSmoke;
                            animPlayer3D = m_smokeAnimPlayers[SAP_SMOKE_LEFT];
                            node = m_nodes[36];
                        }
                        break;

                    // Tire marks (stay on ground) during Screech
                    case SAP_TMARK_LEFT:
                    case SAP_TMARK_RIGHT:
                        animSmoke = 47;
                        animSmokeOneShot = 48;
                        animSmokeToIdle = 49;
                        if (i == SAP_TMARK_RIGHT)
                        {
                            node = m_nodes[39];
                            animPlayer3D = m_smokeAnimPlayers[SAP_TMARK_RIGHT];
                            mustUpdateSmoke = rightWheelSmoke && (node != null);
                        }
                        else
                        {
                            node = m_nodes[38];
                            animPlayer3D = m_smokeAnimPlayers[SAP_TMARK_LEFT];
                            mustUpdateSmoke = leftWheelSmoke && (node != null);
                        }
                        break;

                    // Dust clouds during grass drift
                    case SAP_DUST_LEFT:
                    case SAP_DUST_RIGHT:
                        animSmoke = 5;
                        animSmokeOneShot = 4;
                        animSmokeToIdle = 6;
                        if (i == SAP_DUST_RIGHT)
                        {
                            mustUpdateSmoke = rightWheelDust;
                            animPlayer3D = m_smokeAnimPlayers[SAP_DUST_RIGHT];
                            node = m_nodes[41];
                            rightWheelSmoke = rightWheelSmoke & !rightWheelDust;
                        }
                        else
                        {
                            mustUpdateSmoke = leftWheelDust;
                            animPlayer3D = m_smokeAnimPlayers[SAP_DUST_LEFT];
                            node = m_nodes[40];
                            leftWheelSmoke = leftWheelSmoke & !leftWheelDust;
                        }
                        break;
                }

                if (animPlayer3D != null)
                {
                    int animID = animPlayer3D.getAnimID();
                    bool isAnimating = animPlayer3D.isAnimating();

                    // While requested and idle: a player whose last animation was animSmoke starts
                    // animSmokeOneShot, and any other starts animSmoke. When no longer requested
                    // but still animating, it switches once to animSmokeToIdle.
                    if (mustUpdateSmoke)
                    {
                        if (!isAnimating)
                        {
                            if (animID == animSmoke)
                            {
                                animPlayer3D.startAnim(animSmokeOneShot, true, true);
                            }
                            else
                            {
                                animPlayer3D.startAnim(animSmoke, true, false);
                            }
                        }
                    }
                    else if (isAnimating)
                    {
                        if (animID != animSmokeToIdle)
                        {
                            animPlayer3D.startAnim(animSmokeToIdle, true, false);
                        }
                    }
                    // Every present player advances each call, even when nothing changed, so
                    // running animations finish on their own.
                    animPlayer3D.updateAnim(timeStep);
                }

                // Each node is shown only while its player reports it is animating.
                if (node != null)
                {
                    node.setRenderingEnable(animPlayer3D.isAnimating());
                }
            }
        }

        /// <summary>
        /// Hides every effect node and stops every player that exists, without advancing them.
        /// </summary>
        public void hideSmoke()
        {
            if (m_nodes[36] != null)
            {
                m_nodes[36].setRenderingEnable(false);
                m_nodes[37].setRenderingEnable(false);
                if (m_nodes[38] != null)
                {
                    m_nodes[38].setRenderingEnable(false);
                    m_nodes[39].setRenderingEnable(false);
                }
                m_nodes[40].setRenderingEnable(false);
                m_nodes[41].setRenderingEnable(false);

                for (int i = 0; i != SAP_COUNT; i++)
                {
                    // The tyre mark players are made only when addSmoke is given a tyre mark.
                    if (m_smokeAnimPlayers[i] != null)
                        m_smokeAnimPlayers[i].setAnimating(false);
                }
            }
        }

        public void setSmokeAngles(int angleDegF, int pitchDegF)
        {
            if (m_nodes[36] != null)
            {
                // Yaw about Y is applied first, then pitch about X. The same transform goes to all
                // six nodes, replacing any earlier one.
                tempTransform.setIdentity();
                AppEngine.postRotatex(tempTransform, angleDegF, 0, 65536, 0);
                AppEngine.postRotatex(tempTransform, pitchDegF, 65536, 0, 0);
                m_nodes[36].setTransform(ref tempTransform);
                m_nodes[37].setTransform(ref tempTransform);
                if (m_nodes[38] != null)
                {
                    m_nodes[38].setTransform(ref tempTransform);
                    m_nodes[39].setTransform(ref tempTransform);
                }
                m_nodes[40].setTransform(ref tempTransform);
                m_nodes[41].setTransform(ref tempTransform);
            }
        }

        /// <summary>
        /// Needs a loaded car, since m_animRigAnimPlayer3D is created in loadCar and cleared by
        /// releaseCar; the same holds for animRigUpdate and isAnimRigAnimating.
        /// </summary>
        public void animRigStart(int animId, int speed)
        {
            m_animRigAnimPlayer3D.setPlaybackSpeed(speed);
            m_animRigAnimPlayer3D.startAnim(animId, true, false);
        }

        public void animRigUpdate(int timeStep)
        {
            m_animRigAnimPlayer3D.updateAnim(timeStep);
        }

        public bool isAnimRigAnimating()
        {
            return m_animRigAnimPlayer3D.isAnimating();
        }

        /// <summary>
        /// The null check allows this call on an unloaded car; loadCar calls it right after
        /// creating the player.
        /// </summary>
        public void animRigReset()
        {
            if (m_animRigAnimPlayer3D != null)
            {
                m_animRigAnimPlayer3D.setAnimating(false);
                m_animRigAnimPlayer3D.setAnimWorldTime(0);
            }
        }

        public AnimPlayer3D getAnimRigAnimPlayer()
        {
            return m_animRigAnimPlayer3D;
        }

        public int getAnimRigYaw()
        {
            // The point (0, 0, 65536) with fourth component 65536 is taken from car3D's space into
            // node 1's space, and the yaw of the result is returned.
            int[] result = new int[4];
            result[0] = 0;
            result[1] = 0;
            result[2] = 65536;
            result[3] = 65536;
            AppEngine.getTransformedPointx(m_nodes[3], m_nodes[1], ref result);
            int yawDeg = MathExt.getVectorYawDeg(result[0], result[1], result[2]);
            return yawDeg;
        }

        /// <summary>
        /// The root holding the whole car; callers add it to their scene to draw the car.
        /// </summary>
        public m3g.Group getRenderGroup()
        {
            return (m3g.Group)(m_nodes[0]);
        }

        public m3g.Texture2D getHemisphereMap()
        {
            return m_hemisphereMap;
        }

        // -------------------------------------------------------------------------
        // other functions
        // -------------------------------------------------------------------------

        public void setChassisYF(int chassisYF)
        {
            m_chassisYF = chassisYF;
            m_nodes[5].setTranslationx(0, MathExt.Fmul(chassisYF, 511999), 0);
        }

        /// <summary>
        /// Picks the wheel mesh from the tuner shop item. Cars with flag 12 always use mesh 54 with
        /// texture 326 and appearance 25. When the item has no mesh, the car's default wheels use
        /// texture 327 and appearance 26. Locked cars take texture 163, and flipped cars appearance
        /// 18.
        /// </summary>
        public void loadWheels(int index)
        {
            AppEngine canvas = AppEngine.getCanvas();
            ResourceManager resourceManager = canvas.getResourceManager();

            m_wheelsIndex = index;

            // Override default wheels with this set
            int wheelResID = canvas.getTunershopItem(1, 5, index).meshId;
            int textureResID = 326;
            int wheelAppID = 25;
            // Special wheel set for flagged cars
            if (canvas.getCarFlags(m_carIndex, 12))
            {
                wheelResID = 54;
            }
            else if (wheelResID == -1)
            {
                // If no wheels set, use standard set for given body
                wheelResID = canvas.getCarDefaultWheelMeshId(m_carIndex);
                textureResID = 327;
                wheelAppID = 26;
            }
            // Locked texture override
            if ((m_carFlags & FLAG_LOCKED) != 0)
            {
                textureResID = 163;
            }

            // Load new set
            m3g.Image2D wheelTexture = resourceManager.cachedLoadM3GImage2D(textureResID, 0);
            m3g.Node allModels = resourceManager.cachedLoadM3GNode(341);
            m3g.Node wheelLocatorMesh = (m3g.Node)allModels.find(wheelResID);
            AppEngine.helperOrphan(wheelLocatorMesh);
            AppEngine.helperApplyTexture(wheelLocatorMesh, wheelTexture);
            int appID = (isFlipped()) ? 18 : wheelAppID;
            AppEngine.helperApplyAppearance(wheelLocatorMesh, appID);
            AppEngine.helperCommitMesh(wheelLocatorMesh);

            // Assign new set to model
            addWheel(28, 17, (m3g.Node)wheelLocatorMesh.duplicate());
            addWheel(29, 16, (m3g.Node)wheelLocatorMesh.duplicate());
            addWheel(26, 14, (m3g.Node)wheelLocatorMesh.duplicate());
            addWheel(27, 15, (m3g.Node)wheelLocatorMesh.duplicate());

            // Apply modulation color
            setModulationColor(m_modulateColor);
        }
    }
}
