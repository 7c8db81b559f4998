/*
 * The race scene's life: construction, the loading phases, the scene states from the start grid to
 * the post-race screens, and the race itself. updateMain moves the player from the controls
 * (keys, touch, no tilt sensor) and every other car by the same rules of TrackObject, counts laps,
 * orders the positions and ends the race as the event type asks: state 8 success, 9 fail, 10
 * busted. The car accelerates by itself, as on the touch phone: the controls steer, brake, boost
 * (nitro) and speedbreak.
 */
using System;
using common;
using m3g;
using midp;
using Microsoft.Xna.Framework.Content;

namespace nf9_xna
{
	public partial class SceneGame : Scene
	{
		// event types (Event.type), the order of AppEngine's record rules
		public const int EVENT_TYPE_CIRCUIT = 0;
		public const int EVENT_TYPE_SPRINT = 1;
		public const int EVENT_TYPE_LAP_KO = 2;
		public const int EVENT_TYPE_COP_TAKEOUT = 3;
		public const int EVENT_TYPE_HIGHWAY_BATTLE = 4;
		public const int EVENT_TYPE_HOT_CAR = 5;
		public const int EVENT_TYPE_BOUNTY = 6;
		public const int EVENT_TYPE_SPEEDTRAP = 7;
		public const int EVENT_TYPE_DRIFT = 8;
		public const int EVENT_TYPE_TUTORIAL = 9;

		// the pause menu (icon menu) and its screens
		/// <summary>
		/// Icon images and labels of the pause menu, indexed by MENU_ICON_*. No art ships: every icon
		/// is the blank image.
		/// </summary>
		public static readonly string[] MAIN_MENU_ICONS = { "menu_button_icon_restart", "menu_button_icon_exit", "menu_button_icon_options", "menu_button_icon_help", "menu_button_icon_achievements", "menu_button_icon_leaderboards" };
		public static readonly int[] MAIN_MENU_STRINGS = { IStringConstants.STRING_RESTART, IStringConstants.STRING_EXIT, IStringConstants.STRING_OPTIONS, IStringConstants.STRING_HELP, IStringConstants.STRING_ACHIEVEMENTS, IStringConstants.STRING_LEADERBOARDS };

		public bool achievementPopup;
		public int itemSelected = -1;
		public int itemToProcess = -1;

		const int RACE_GRID_ROW_SPACING = (int)((2f) * G.FX_BASE_F);
		const int START_LIGHTS_TIME = 3000;
		const int INTRO_CAMERA_TIME = 2000;
		const int POST_RACE_SCREEN_TIME = 300;
		const int END_STATE_TIME = 2000;
		const int NITRO_BOOST_F = (int)((2f) * G.FX_BASE_F);
		const int SPEEDBREAK_DEPLETE_RATE = (int)((25f) * G.FX_BASE_F);
		const int SPEEDBREAK_RESTORE_RATE = (int)((5f) * G.FX_BASE_F);
		const int TAP_TIME = 200;
		const int POINTER_STEER_DEADZONE = 10;
		const int COLLISION_LAT_RANGE = (int)((0.8f) * G.FX_BASE_F);
		const int COLLISION_LONG_RANGE = (int)((1.2f) * G.FX_BASE_F);
		const int BUSTED_RANGE = (int)((1.5f) * G.FX_BASE_F);
		const int STEERING_TUTORIAL_SPEED = (int)((1f) * G.FX_BASE_F);
		const int FOV_NORMAL_DEG = 60;

		// game sound events (indexes of ResourceManager.MEDIA_DATA_SETS)
		const int SOUND_ENGINE = 10;
		const int SOUND_NITRO = 11;
		const int SOUND_CRASH = 12;
		const int SOUND_SKID = 13;
		static readonly int[][] GAME_SOUNDS = {
			new int[] { AppEngine.SOUND_GROUP_ENGINE, SOUND_ENGINE },
			new int[] { AppEngine.SOUND_GROUP_FX, SOUND_NITRO },
			new int[] { AppEngine.SOUND_GROUP_COLLISIONS, SOUND_CRASH },
			new int[] { AppEngine.SOUND_GROUP_ROAD, SOUND_SKID }
		};

		/// <summary>
		/// Achievements awarded. There is no LIVE service here, so the award stays in this mask.
		/// </summary>
		public static int s_achievementsAwarded;

		AnimationManager3D m_animationManager3D;
		int m_trackLengthF;
		int m_raceLengthF;
		int m_keysDown;
		bool m_keyBoost;
		bool m_pointerBoostTap;
		int m_pointerDownTime;
		int m_lapStartTime;
		int m_playerLap;
		int m_playerPosition;
		int m_koLap;
		int m_numRacers;
		int m_playerSection;
		int m_volumesTimer;
		int m_menuKeyBuffer;
		int m_postRaceTimer;
		int m_oldRecord;
		bool m_newRecord;
		int m_carsUnlockedBefore;

		public SceneGame(AppEngine engine, AnimationManager3D animationManager3D) : base(engine)
		{
			m_animationManager3D = animationManager3D;
			m_trackRailSpline = new NonUniformSpline();
			s_tempInt4x4 = new int[4][];
			m_afterFadeState = -1;
			m_tutorialMessage = -1;
			m_tutorialMessageNext = -1;
			m_trackObjects = new TrackObject[0];
			m_carsRaceOrder = new TrackObject[0];
			m_fovFilter = new SignalFilter(8, FOV_NORMAL_DEG);
			m_introRevSpeedFilter = new SignalFilter(8, 0);
			m_driftRandomInfluenceFilter = new SignalFilter(8, 0);
			m_chopperVolumeLevel = new SignalFilter(8, 0);
			m_cameraShakeOffset = new int[3];
			m_prevLookFromXYZF = new int[3];
			// The track image names per environment are the game's use of the XLSLoader library.
			if (LOAD_TRACK_ARRAYS == null)
			{
				ContentManager content = new ContentManager(JavaLib.ServiceProvider, "Content");
				LOAD_TRACK_ARRAYS = content.Load<XLSLoader.Data>("res/trackimages").Grid;
			}
		}

		public override void start(int initialState)
		{
			m_menuState = MENU_STATE_NONE;
			stateTransition(STATE_LOADING);
		}

		//////////////////////////////////////
		// Loading
		//////////////////////////////////////

		/// <summary>
		/// One loading phase per step, in the order of the LOADING_* constants; the last one shows
		/// the event's stats.
		/// </summary>
		private void updateLoading(int timeStep)
		{
			if (m_state == STATE_STATS)
			{
				m_endTimer += timeStep;
				if (m_endTimer >= AppEngine.MAX_LOADING_TUTE_TIME)
				{
					stateTransition(STATE_STARTRACE);
				}
				return;
			}
			ResourceManager resourceManager = m_engine.getResourceManager();
			common.Event currentEvent = m_engine.getCurrentEvent();
			switch (m_loadingState)
			{
				case LOADING_INIT:
					m_eventType = currentEvent.type;
					m_raceMaxLaps = m_engine.getNextRaceNumLaps();
					m_trackFlags = (byte)m_engine.getCurrentTrackFlags();
					m_trafficFlags = currentEvent.trafficFlags;
					m_trafficMax = currentEvent.trafficMax;
					break;
				case LOADING_INIT_3D:
					m_world = new World();
					m_trackCamera = new Camera();
					m_trackCameraTransform = new Transform();
					m_trackCameraPreRotateTransform = new Transform();
					m_world.addChild(m_trackCamera);
					m_world.setActiveCamera(m_trackCamera);
					m_currentCameraFOV = FOV_NORMAL_DEG << 16;
					AppEngine.setPerspectivex(m_trackCamera, m_currentCameraFOV, MathExt.Fdiv(m_engine.getWidth() << 16, m_engine.getHeight() << 16), TRACKCAM_NEARCLIP, TRACKCAM_FARCLIP);
					m_trackFog = new Fog();
					break;
				case LOADING_TRACK:
					loadTrack(m_engine.getCurrentTrackResID(), m_engine.getCurrentEnvironmentResID());
					m_trackLengthF = m_trackRailSpline.getMaxDistance();
					break;
				case LOADING_OBJECTS:
					m_engine.getQuadEffectManager().loadQuads(QuadEffectManager.GROUP_HUD);
					break;
				case LOADING_CARS:
					loadCarModels();
					m_playerCarModel = new CarModel();
					m_playerCarModel.loadInGameCar(m_engine.rmsGetActiveCarIndex());
					m_playerCarModel.addBrakeLights(m_brakesMesh);
					m_playerCarModel.addHeadlights(m_headlightsMesh);
					m_playerCarModel.addNitro(m_nitroMeshes[0]);
					m_playerCarModel.setCarColor(m_engine.rmsGetCurrentCarColor());
					m_playerCarModel.commit();
					break;
				case LOADING_SKYDOME:
					int skyDomeID = m_engine.getCurrentSkyDomeMeshResID();
					if (skyDomeID >= 0)
					{
						m_skyDomeNode = resourceManager.cachedLoadMergedM3GNode(skyDomeID);
						m_world.addChild(m_skyDomeNode);
					}
					break;
				case LOADING_SETUP:
					setupRace();
					break;
				case LOADING_SOUND:
					MediaManager mediaManager = m_engine.getMediaManager();
					for (int i = 0; i < GAME_SOUNDS.Length; i++)
					{
						mediaManager.loadMedia(GAME_SOUNDS[i][0], GAME_SOUNDS[i][1], 0);
					}
					break;
				case LOADING_FINISHED:
					stateTransition(STATE_STATS);
					return;
			}
			m_loadingState++;
		}

		/// <summary>
		/// Makes the race's objects once the track and the car models are loaded: the player, one
		/// opponent per car of the event, the event's cops and the traffic pool.
		/// </summary>
		private void setupRace()
		{
			common.Event currentEvent = m_engine.getCurrentEvent();
			m_playerCar = new TrackObject(this, m_trackRailSpline, (int)GameObjectType.PLAYER_CAR, m_engine.rmsGetActiveCarIndex(), m_playerCarModel);
			setCarParameters();
			m_trackObjects = new TrackObject[] { m_playerCar };
			for (int i = 0; i < m_racerCarModels.size(); i++)
			{
				CarModel model = (CarModel)m_racerCarModels.elementAt(i);
				createObject((int)GameObjectType.OPPONENT_CAR, model.getCarIndex(), 0, 0);
			}
			if (m_eventType == EVENT_TYPE_COP_TAKEOUT || m_eventType == EVENT_TYPE_HOT_CAR || m_eventType == EVENT_TYPE_BOUNTY)
			{
				for (int i = 0; i < m_attackerCarModels.size(); i++)
				{
					CarModel model = (CarModel)m_attackerCarModels.elementAt(i);
					createObject((i & 1) == 0 ? (int)GameObjectType.LEFT_COP : (int)GameObjectType.RIGHT_COP, model.getCarIndex(), 0, 0);
				}
			}
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				if (m_trackObjects[i].getCarModel() != null)
				{
					m_world.addChild(m_trackObjects[i].getCarModel().getRenderGroup());
				}
			}
			m_numRacers = 1 + m_racerCarModels.size();
			resetRace();
		}

		/// <summary>
		/// Puts every racer on the start grid behind the start line, two abreast, the player last,
		/// and the cops behind them, and clears the race's counters.
		/// </summary>
		private void resetRace()
		{
			common.Event currentEvent = m_engine.getCurrentEvent();
			m_raceLengthF = ((m_trackFlags & 2) != 0) ? m_trackFinishLineDistF - m_trackStartLineDistF : m_trackLengthF * m_raceMaxLaps;
			if (m_eventType == EVENT_TYPE_TUTORIAL)
			{
				m_raceLengthF = int.MaxValue; // the tutorial has no race end: no car finishes
			}
			int racer = 0;
			int cop = 0;
			for (int i = m_trackObjects.Length - 1; i >= 0; i--)
			{
				TrackObject obj = m_trackObjects[i];
				int type = obj.getObjectType();
				if (type == (int)GameObjectType.PLAYER_CAR || type == (int)GameObjectType.OPPONENT_CAR)
				{
					int row = racer >> 1;
					int lat = RACEGRID_LATPOS_START - (racer & 1) * RACEGRID_LATPOS_SPACING * 3;
					int back = (row + 1) * RACE_GRID_ROW_SPACING;
					obj.init(m_trackStartLineDistF - back, -back, lat, type == (int)GameObjectType.PLAYER_CAR ? TrackObject.FLAG_PLAYER : TrackObject.FLAG_RACER);
					obj.setTargetLateralPos(lat);
					if (type == (int)GameObjectType.OPPONENT_CAR)
					{
						// opponents are spread over the event's difficulty range
						int numOpponents = midp.Math.max(1, m_numRacers - 1);
						obj.setTopSpeedScale(currentEvent.diffMinF + (currentEvent.diffMaxF - currentEvent.diffMinF) * (racer % numOpponents) / numOpponents);
					}
					racer++;
				}
				else if (type == (int)GameObjectType.LEFT_COP || type == (int)GameObjectType.RIGHT_COP)
				{
					int back = ((racer >> 1) + 2 + cop) * RACE_GRID_ROW_SPACING;
					obj.init(m_trackStartLineDistF - back, -back, type == (int)GameObjectType.LEFT_COP ? -RACEGRID_LATPOS_START : RACEGRID_LATPOS_START, TrackObject.FLAG_COP);
					obj.setTopSpeedScale(currentEvent.attackerDiffF);
					cop++;
				}
				else
				{
					obj.setInitialised(false);
				}
			}
			m_carsRaceOrder = new TrackObject[m_numRacers];
			m_raceTimer = 0;
			m_lapStartTime = 0;
			m_playerLap = 0;
			m_koLap = 0;
			m_playerPosition = m_numRacers;
			m_bestLapTime = 0;
			m_lastLapTime = 0;
			m_boostGaugeLevelF = BOOST_GAUGE_MAX;
			m_speedBreakLevelF = SPEEDBREAKER_GAUGE_MAX;
			m_playerIsBoosting = false;
			m_speedBreakActivated = false;
			m_numObjectsDestroyed = 0;
			m_costToState = 0;
			m_bustedTimer = 0;
			m_stylePoints = 0;
			m_driftScoreThisRace = 0;
			m_speedCamerasPassed = 0;
			m_civilianCount = 0;
			m_eventResult = EVENT_RESULT_NONE;
			m_tutorialState = TUTORIAL_STATE_NONE;
			m_tutorialGoalsReached = 0;
			m_steeringFlags = 0;
			m_playerSection = -1;
			orderRacePositions();
			updateAllNodes();
		}

		/// <summary>
		/// The track section whose bounding box holds the world point, or -1 outside every section.
		/// </summary>
		private int determineObjectTrackSection(int x, int z)
		{
			for (int i = 0; i < m_trackBoundingBoxes.Length; i++)
			{
				if (m_trackBoundingBoxes[i].isPointWithin(x, z))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Puts a car of the given type on the track, on the player's lap. Its model comes from the
		/// loaded pool of the type (racers, cops or traffic) for that car, unless every one of them
		/// is already driving.
		/// </summary>
		private TrackObject createObject(int objectType, int carType, int splineDistanceF, int lateralPosF)
		{
			midp.Vector pool = m_civyCarModels;
			int flags = TrackObject.FLAG_CIVILIAN;
			if (objectType == (int)GameObjectType.OPPONENT_CAR)
			{
				pool = m_racerCarModels;
				flags = TrackObject.FLAG_RACER;
			}
			else if (objectType == (int)GameObjectType.LEFT_COP || objectType == (int)GameObjectType.RIGHT_COP)
			{
				pool = m_attackerCarModels;
				flags = TrackObject.FLAG_COP;
			}
			CarModel model = null;
			for (int i = 0; i < pool.size() && model == null; i++)
			{
				CarModel candidate = (CarModel)pool.elementAt(i);
				if (candidate.getCarIndex() == carType && !isModelDriving(candidate))
				{
					model = candidate;
				}
			}
			TrackObject obj = new TrackObject(this, m_trackRailSpline, objectType, carType, model);
			obj.init(splineDistanceF, m_playerCar.getRaceDistanceF() + (splineDistanceF - m_playerCar.getSplineDistance()), lateralPosF, flags);
			TrackObject[] objects = new TrackObject[m_trackObjects.Length + 1];
			Array.Copy(m_trackObjects, objects, m_trackObjects.Length);
			objects[m_trackObjects.Length] = obj;
			m_trackObjects = objects;
			return obj;
		}

		private bool isModelDriving(CarModel model)
		{
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				if (m_trackObjects[i].getCarModel() == model && m_trackObjects[i].isInitialised())
				{
					return true;
				}
			}
			return false;
		}

		//////////////////////////////////////
		// States
		//////////////////////////////////////

		private void stateTransition(int afterFadeState)
		{
			int prevState = m_state;
			m_state = afterFadeState;
			m_endTimer = 0;
			switch (afterFadeState)
			{
				case STATE_LOADING:
					m_loadingState = LOADING_INIT;
					break;
				case STATE_STARTRACE:
					if (prevState == STATE_RETRY || prevState == STATE_MAIN || prevState == STATE_STARTLIGHTS)
					{
						resetRace();
						m_engine.startFadeIn();
					}
					break;
				case STATE_INTROCAM:
					m_cameraAnimating = true;
					m_cameraAnimationHolding = false;
					m_camAdjustTime = 0;
					m_camAdjustTimeTotal = INTRO_CAMERA_TIME;
					m_introRevingTimer = 0;
					break;
				case STATE_STARTLIGHTS:
					m_raceTimer = -START_LIGHTS_TIME;
					m_cameraAnimating = false;
					break;
				case STATE_MAIN:
					m_raceTimer = 0;
					hudRedraw(HE_ALL);
					setGameSoundEnabled(true);
					if (m_eventType == EVENT_TYPE_TUTORIAL && m_tutorialState == TUTORIAL_STATE_NONE)
					{
						m_tutorialState = TUTORIAL_STATE_INITIAL_PAUSE;
						m_tutorialStateTimer = TUTORIAL_FIRST_MESSAGE_DELAY;
						m_tutorialMessage = -1;
						m_tutorialMessageNext = -1;
					}
					break;
				case STATE_SUCCESS:
				case STATE_FAIL:
				case STATE_BUSTED:
					m_eventResult = afterFadeState == STATE_SUCCESS ? EVENT_RESULT_SUCCESS : EVENT_RESULT_FAIL;
					m_cameraAnimating = true;
					m_cameraAnimationHolding = false;
					m_camAdjustTime = 0;
					m_camAdjustTimeTotal = END_STATE_TIME;
					setGameSoundEnabled(false);
					recordResult();
					break;
				case STATE_POST_RACE:
					m_postRaceScreen = POST_RACE_NONE;
					m_postRaceScreenState = POST_RACE_STATE_FIN;
					break;
				case STATE_RETRY:
					m_engine.initWindowConfirm(IStringConstants.STRING_CONFIRM_RESTART_RACE, 64, m_engine.getHeight() - 64 - 55);
					break;
				case STATE_CHANGESCENE:
					if (m_engine.isCurrentRaceCareer())
					{
						m_engine.rmsSetRaceInProgress(false);
						m_engine.saveRMSGameData();
					}
					break;
			}
		}

		private void fadeStateTransition(int afterFadeState)
		{
			m_engine.startFadeOut();
			m_afterFadeState = afterFadeState;
		}

		/// <summary>
		/// Ends the current state: the tutorial's end and the end of the race go to the result
		/// state, a result state to the post-race screens, and those to the scene change (a won
		/// event or the tutorial) or to the retry window.
		/// </summary>
		private void endState()
		{
			switch (m_state)
			{
				case STATE_MAIN:
					stateTransition(m_eventResult == EVENT_RESULT_SUCCESS ? STATE_SUCCESS : STATE_FAIL);
					break;
				case STATE_SUCCESS:
				case STATE_FAIL:
				case STATE_BUSTED:
					stateTransition(STATE_POST_RACE);
					break;
				case STATE_POST_RACE:
					if (m_eventResult == EVENT_RESULT_SUCCESS || m_eventType == EVENT_TYPE_TUTORIAL)
					{
						fadeStateTransition(STATE_CHANGESCENE);
					}
					else
					{
						stateTransition(STATE_RETRY);
					}
					break;
			}
		}

		/// <summary>
		/// The event's result goes into the career: a won event is marked cleared and pays its purse
		/// (a quarter of it when already cleared) and the cash of the style points; the record and
		/// the biggest style points are kept when beaten; all is saved. It also sets the post-race
		/// screens to show.
		/// </summary>
		private void recordResult()
		{
			common.Event currentEvent = m_engine.getCurrentEvent();
			int sectorIndex = m_engine.getCurrentRaceSectorIndex();
			int eventIndex = m_engine.getCurrentRaceEventIndex();
			bool success = m_eventResult == EVENT_RESULT_SUCCESS;
			m_postRaceScreenList = POST_RACE_STATS;
			m_resultReward = 0;
			m_newRecord = false;
			if (m_eventType == EVENT_TYPE_TUTORIAL)
			{
				return;
			}
			int record = m_raceTimer;
			if (m_eventType == EVENT_TYPE_DRIFT)
			{
				record = m_driftScoreThisRace;
			}
			else if (m_eventType == EVENT_TYPE_BOUNTY)
			{
				record = m_costToState;
			}
			m_oldRecord = m_engine.getRecordForEvent(sectorIndex, eventIndex);
			int carsUnlockedBefore = countUnlockedCars();
			if (success)
			{
				bool alreadyCleared = m_engine.getEventClearedStatus(sectorIndex, eventIndex);
				m_resultReward = alreadyCleared ? MathExt.Fmul(currentEvent.purse, AppEngine.ALREADY_CLEARED_SCALE_F) : currentEvent.purse;
				m_resultReward += StylePointStats.getCashBonus(m_stylePoints);
				m_engine.rmsSetCareerMoney(m_engine.rmsGetCareerMoney() + m_resultReward);
				m_engine.rmsSetCareerStylepoints(m_engine.rmsGetCareerStylepoints() + m_stylePoints);
				if (m_engine.isCurrentRaceCareer() && !alreadyCleared && eventIndex == m_engine.getCurrentSector().eventArray.Length - 1)
				{
					m_bossUnlocked = true;
					m_firstTimeBossBeaten = true;
				}
				if (m_engine.isCurrentRaceCareer())
				{
					m_engine.setEventCleared(sectorIndex, eventIndex);
				}
				if (m_oldRecord < 0 || AppEngine.isRecordBeaten(m_eventType, m_oldRecord, record))
				{
					m_newRecord = m_oldRecord >= 0;
					if (m_eventType == EVENT_TYPE_DRIFT)
					{
						m_engine.rmsSetDriftEventScore(eventIndex, record);
					}
					else
					{
						m_engine.rmsSetTrackBestRaceTime(currentEvent.trackId, record);
					}
				}
				if (m_stylePoints > m_engine.rmsGetTrackBiggestStylepoints(currentEvent.trackId))
				{
					m_engine.rmsSetTrackBiggestStylepoints(currentEvent.trackId, m_stylePoints);
				}
			}
			m_engine.saveRMSGameData();
			if (m_newRecord)
			{
				m_postRaceScreenList |= POST_RACE_NEW_RECORD;
			}
			if (m_stylePoints > 0)
			{
				m_postRaceScreenList |= POST_RACE_STYLEPOINTS;
			}
			if (m_bossUnlocked)
			{
				m_postRaceScreenList |= POST_RACE_UNLOCK_SECTOR;
			}
			if (countUnlockedCars() > carsUnlockedBefore)
			{
				m_postRaceScreenList |= POST_RACE_UNLOCK_CARS;
			}
			if (success && Game1.IsTrialMode && m_engine.isCurrentRaceCareer())
			{
				m_postRaceScreenList |= POST_RACE_UPSELL;
			}
		}

		private int countUnlockedCars()
		{
			int count = 0;
			for (int i = m_engine.getNumCarsBuyable() - 1; i >= 0; i--)
			{
				if (m_engine.isCarUnlocked(i))
				{
					count++;
				}
			}
			return count;
		}

		//////////////////////////////////////
		// The race
		//////////////////////////////////////

		/// <summary>
		/// One step of the race. Before the start it walks the grid through the intro and the start
		/// lights; during the race it drives every car, keeps the positions and checks the event's
		/// end.
		/// </summary>
		private void updateMain(int timeStep)
		{
			switch (m_state)
			{
				case STATE_STARTRACE:
					common.Cutscene intro = m_engine.getCurrentEvent().cutsceneArray[0];
					stateTransition(intro.stepArray != null ? STATE_INTROCUTSCENE : STATE_INTROCAM);
					return;
				case STATE_STARTLIGHTS:
					m_raceTimer += timeStep;
					updateAllNodes();
					updateCamera(timeStep);
					if (m_raceTimer >= 0)
					{
						stateTransition(STATE_MAIN);
					}
					return;
			}
			m_raceTimer += timeStep;
			updatePlayer(timeStep);
			updateOpponents(timeStep);
			updateTraffic(timeStep);
			updateCollisions();
			orderRacePositions();
			updatePlayerLaps();
			updateAllNodes();
			updateCamera(timeStep);
			updateTrackVisibility();
			updateAmbient(timeStep);
			if (m_eventType != EVENT_TYPE_TUTORIAL)
			{
				checkRaceEnd(timeStep);
			}
		}

		private void updatePlayer(int timeStep)
		{
			TrackObject player = m_playerCar;
			int timeF = (timeStep << 16) / 1000;
			bool brake = (m_keysDown & AppEngine.KEY_DOWN) != 0 || m_pointerState == PS_BRAKING;
			int steerDir = 0;
			if ((m_steeringFlags & STEERING_LEFT) != 0)
			{
				steerDir--;
			}
			if ((m_steeringFlags & STEERING_RIGHT) != 0)
			{
				steerDir++;
			}
			// nitro runs while the gauge holds, and needs a fifth of the gauge to start
			bool wantBoost = m_keyBoost || m_pointerBoostTap;
			m_pointerBoostTap = false;
			if (wantBoost && !m_playerIsBoosting && m_boostGaugeLevelF >= BOOST_MIN_USABLE_AMOUNT)
			{
				m_playerIsBoosting = true;
				m_tutorialBoostUsed = true;
				m_engine.getMediaManager().playMedia(AppEngine.SOUND_GROUP_FX, SOUND_NITRO, 100);
			}
			if (m_playerIsBoosting)
			{
				m_boostGaugeLevelF -= MathExt.Fmul(BOOST_DEPLETE_RATE, timeF);
				if (m_boostGaugeLevelF <= 0 || brake)
				{
					m_boostGaugeLevelF = midp.Math.max(0, m_boostGaugeLevelF);
					m_playerIsBoosting = false;
				}
			}
			else
			{
				m_boostGaugeLevelF = midp.Math.min(BOOST_GAUGE_MAX, m_boostGaugeLevelF + MathExt.Fmul(BOOST_RESTORE_RATE, timeF));
			}
			// speedbreaker: the race slows while the gauge lasts
			bool wantSpeedBreak = (m_keysDown & AppEngine.KEY_UP) != 0 || m_pointerState == PS_DOUBLEDRAGGING;
			m_speedBreakActivated = wantSpeedBreak && m_speedBreakLevelF > 0 && player.getSpeedF() >= SPEEDBREAKER_MIN_SPEED;
			if (m_speedBreakActivated)
			{
				m_speedBreakLevelF = midp.Math.max(0, m_speedBreakLevelF - MathExt.Fmul(SPEEDBREAK_DEPLETE_RATE, timeF));
				m_tutorialGoalsReached |= TUT_GOAL_SPEEDBREAK;
			}
			else
			{
				m_speedBreakLevelF = midp.Math.min(SPEEDBREAKER_GAUGE_MAX, m_speedBreakLevelF + MathExt.Fmul(SPEEDBREAK_RESTORE_RATE, timeF));
			}
			if (!player.isDying())
			{
				player.update(timeStep, true, brake, steerDir, m_playerCarSteeringIncF, m_playerCarSteeringMaxF, m_playerCarSteeringRecentreIncF, DEFAULT_LATERAL_STEER_MAX, m_playerIsBoosting ? NITRO_BOOST_F : 0);
			}
			else
			{
				player.update(timeStep, false, false, 0, 0, 0, 0, DEFAULT_LATERAL_STEER_MAX, 0);
			}
			// tutorial goals: the input the tutorial asks for
			if (brake)
			{
				m_tutorialGoalsReached |= TUT_GOAL_BRAKE;
				m_cumulativeBrakeTime += timeStep;
			}
			if (player.getSpeedF() >= STEERING_TUTORIAL_SPEED)
			{
				if (steerDir < 0)
				{
					m_tutorialGoalsReached |= TUT_GOAL_STEER_LEFT;
				}
				else if (steerDir > 0)
				{
					m_tutorialGoalsReached |= TUT_GOAL_STEER_RIGHT;
				}
			}
			if (m_playerIsBoosting)
			{
				m_tutorialGoalsReached |= TUT_GOAL_NITRO;
			}
			// drifting: full lock at speed scores the distance driven sideways
			if (midp.Math.abs(player.getSteerF()) >= m_playerCarSteeringMaxF && player.getSpeedF() >= DRIFT_MINIGAME_MIN_SPEED)
			{
				m_driftMiniGameTimer += timeStep;
				m_currentDriftScoreF += MathExt.Fmul(player.getSpeedF(), timeF);
				if (m_driftMiniGameTimer >= MIN_DRIFT_TIME)
				{
					m_tutorialGoalsReached |= TUT_GOAL_DRIFT;
				}
			}
			else
			{
				if (m_driftMiniGameTimer >= MIN_DRIFT_TIME)
				{
					int score = m_currentDriftScoreF >> DRIFT_SCORE_DOWNSHIFT;
					m_driftScoreThisRace += score;
					m_biggestDriftScore = midp.Math.max(m_biggestDriftScore, score);
					m_stylePoints += score >> 8;
				}
				m_driftMiniGameTimer = 0;
				m_currentDriftScoreF = 0;
			}
			// slipstream: close behind another car
			TrackObject ahead = null;
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				TrackObject obj = m_trackObjects[i];
				if (obj != player && obj.isInitialised())
				{
					int d = obj.getRaceDistanceF() - player.getRaceDistanceF();
					if (d > 0 && d < SLIPSTREAM_MAXDIST && midp.Math.abs(obj.getLateralPosF() - player.getLateralPosF()) < SLIPSTREAM_MAXLATDIST)
					{
						ahead = obj;
					}
				}
			}
			if (ahead != null && player.getSpeedF() >= MIN_PLAYER_SLIPSTREAM_SPEED)
			{
				m_slipstreamTimer += timeStep;
				if (m_slipstreamTimer >= STYLEPOINTS_MIN_SLIPSTREAM_TIME)
				{
					m_tutorialGoalsReached |= TUT_GOAL_SLIPSTREAM;
				}
			}
			else
			{
				m_slipstreamTimer = 0;
			}
			m_slipstreamTarget = ahead;
			if (player.getSpeedF() >= STYLEPOINTS_HIGH_SPEED_LIMIT)
			{
				m_stylePoints += timeStep * STYLEPOINTS_SCORE_HIGH_SPEED / 60000;
			}
		}

		/// <summary>
		/// Opponents race in their lanes; cops chase the player, taking his lane.
		/// </summary>
		private void updateOpponents(int timeStep)
		{
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				TrackObject obj = m_trackObjects[i];
				if (obj == m_playerCar || !obj.isInitialised() || obj.getFlags(TrackObject.FLAG_CIVILIAN))
				{
					continue;
				}
				if (obj.getFlags(TrackObject.FLAG_COP))
				{
					obj.setTargetLateralPos(m_playerCar.getLateralPosF());
				}
				if (obj.getFlags(TrackObject.FLAG_FINISHED) && m_eventType != EVENT_TYPE_LAP_KO)
				{
					obj.update(timeStep, false, false, 0, 0, 0, 0, DEFAULT_LATERAL_STEER_MAX, 0);
					continue;
				}
				if (obj.isDying())
				{
					obj.update(timeStep, false, false, 0, 0, 0, 0, DEFAULT_LATERAL_STEER_MAX, 0);
					continue;
				}
				obj.updateAI(timeStep, m_playerCarSteeringIncF, DEFAULT_LATERAL_STEER_MAX, 0);
				if (obj.getFlags(TrackObject.FLAG_RACER) && obj.getRaceDistanceF() >= m_raceLengthF && !obj.getFlags(TrackObject.FLAG_FINISHED))
				{
					obj.setFinished(m_raceTimer);
				}
			}
		}

		/// <summary>
		/// Traffic of the event: civilians appear ahead of the player up to the event's maximum
		/// and leave once they are far behind him.
		/// </summary>
		private void updateTraffic(int timeStep)
		{
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				TrackObject obj = m_trackObjects[i];
				if (obj.isInitialised() && obj.getFlags(TrackObject.FLAG_CIVILIAN))
				{
					obj.updateAI(timeStep, m_playerCarSteeringIncF, DEFAULT_LATERAL_STEER_MAX, 0);
					if (m_playerCar.getRaceDistanceF() - obj.getRaceDistanceF() > TRAFFIC_BEHIND_DIST)
					{
						obj.setInitialised(false);
						m_civilianCount--;
					}
				}
			}
			if (m_civilianCount >= m_trafficMax || m_civyCarModels.size() == 0)
			{
				return;
			}
			m_leftTrafficTimer -= timeStep;
			if (m_leftTrafficTimer > 0)
			{
				return;
			}
			m_leftTrafficTimer = m_engine.rand(TRAFFIC_SPAWN_MIN_DELAY, TRAFFIC_SPAWN_MAX_DELAY);
			CarModel model = (CarModel)m_civyCarModels.elementAt(m_engine.rand(0, m_civyCarModels.size() - 1));
			int lat = m_engine.rand(-1, 1) * RACEGRID_LATPOS_START;
			int dist = m_playerCar.getSplineDistance() + m_engine.rand(TRAFFIC_SPAWN_MIN_DISTANCE >> 16, TRAFFIC_SPAWN_MAX_DISTANCE >> 16) * G.FX_BASE_F;
			TrackObject civilian = null;
			for (int i = 0; i < m_trackObjects.Length && civilian == null; i++)
			{
				if (!m_trackObjects[i].isInitialised() && m_trackObjects[i].getFlags(TrackObject.FLAG_CIVILIAN))
				{
					civilian = m_trackObjects[i];
				}
			}
			if (civilian == null)
			{
				if (isModelDriving(model))
				{
					return;
				}
				civilian = createObject((int)GameObjectType.CIVILIAN_CAR, model.getCarIndex(), dist, lat);
				if (civilian.getCarModel() != null)
				{
					m_world.addChild(civilian.getCarModel().getRenderGroup());
				}
			}
			else
			{
				civilian.init(m_trackRailSpline.normaliseDistance(dist), m_playerCar.getRaceDistanceF() + (dist - m_playerCar.getSplineDistance()), lat, TrackObject.FLAG_CIVILIAN);
			}
			civilian.setTargetLateralPos(lat);
			civilian.setTopSpeedScale(32768);
			m_civilianCount++;
		}

		/// <summary>
		/// The player against every other car: cars that overlap collide, the faster one is held
		/// behind the slower and the hit car takes damage by the difference of speeds; the player's
		/// car only in a hot car event, at the hot car's rate. A cop wrecked by the player counts as
		/// a takedown.
		/// </summary>
		private void updateCollisions()
		{
			TrackObject player = m_playerCar;
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				TrackObject obj = m_trackObjects[i];
				if (obj == player || !obj.isInitialised() || obj.isDying())
				{
					continue;
				}
				int d = obj.getRaceDistanceF() - player.getRaceDistanceF();
				int lat = obj.getLateralPosF() - player.getLateralPosF();
				obj.setDistanceFromPlayerF(d);
				if (midp.Math.abs(d) >= COLLISION_LONG_RANGE || midp.Math.abs(lat) >= COLLISION_LAT_RANGE)
				{
					continue;
				}
				TrackObject behind = d > 0 ? player : obj;
				TrackObject front = d > 0 ? obj : player;
				int speedDiff = behind.getSpeedF() - front.getSpeedF();
				if (speedDiff <= SIDEON_MIN_SPEED_DIFF)
				{
					continue;
				}
				int hitF = MathExt.Fdiv(midp.Math.min(speedDiff, HEADON_MAX_SPEED_DIFF), HEADON_MAX_SPEED_DIFF);
				int damage = MathExt.Fmul(BASE_DAMAGE_F, hitF);
				front.setSpeedF(behind.getSpeedF());
				behind.setSpeedF(front.getSpeedF() - speedDiff);
				m_engine.getMediaManager().playMedia(AppEngine.SOUND_GROUP_COLLISIONS, SOUND_CRASH, 100);
				m_collisionShakeTime = COLLISION_SHAKE_TIME;
				if (behind == player)
				{
					if (obj.getFlags(TrackObject.FLAG_COP))
					{
						damage = MathExt.Fmul(COP_TAKEOUT_BASE_DAMAGE_F, hitF);
					}
					m_costToState += damage >> 16;
					m_stylePoints += STYLEPOINTS_SCORE_NUDGE;
					if (obj.addDamage(damage) && obj.getFlags(TrackObject.FLAG_COP))
					{
						m_numObjectsDestroyed++;
						m_attackerCrashCounter++;
					}
				}
				else if (m_eventType == EVENT_TYPE_HOT_CAR)
				{
					player.addDamage(MathExt.Fmul(HOT_CAR_BASE_DAMAGE_F, hitF));
				}
			}
		}

		/// <summary>
		/// Racers in race order: the finished ones by finishing time, then by distance driven.
		/// </summary>
		private void orderRacePositions()
		{
			int n = 0;
			for (int i = 0; i < m_trackObjects.Length && n < m_carsRaceOrder.Length; i++)
			{
				TrackObject obj = m_trackObjects[i];
				if (obj.isInitialised() && (obj.getFlags(TrackObject.FLAG_PLAYER) || obj.getFlags(TrackObject.FLAG_RACER)))
				{
					m_carsRaceOrder[n++] = obj;
				}
			}
			for (int i = 1; i < n; i++)
			{
				TrackObject obj = m_carsRaceOrder[i];
				int j = i - 1;
				while (j >= 0 && isAhead(obj, m_carsRaceOrder[j]))
				{
					m_carsRaceOrder[j + 1] = m_carsRaceOrder[j];
					j--;
				}
				m_carsRaceOrder[j + 1] = obj;
			}
			for (int i = 0; i < n; i++)
			{
				if (m_carsRaceOrder[i] == m_playerCar)
				{
					if (m_playerPosition != i + 1)
					{
						hudRedraw(HE_POSTEXT);
					}
					m_playerPosition = i + 1;
				}
			}
		}

		private static bool isAhead(TrackObject a, TrackObject b)
		{
			bool aFinished = a.getFlags(TrackObject.FLAG_FINISHED);
			bool bFinished = b.getFlags(TrackObject.FLAG_FINISHED);
			if (aFinished != bFinished)
			{
				return aFinished;
			}
			if (aFinished)
			{
				return a.getFinishTime() < b.getFinishTime();
			}
			if (a.isDying() != b.isDying())
			{
				return b.isDying();
			}
			return a.getRaceDistanceF() > b.getRaceDistanceF();
		}

		/// <summary>
		/// Counts the player's laps and the track sections he passes (the checkpoints; each one is
		/// a speed camera in a speedtrap).
		/// </summary>
		private void updatePlayerLaps()
		{
			TrackObject player = m_playerCar;
			int section = m_trackRailSpline.getSectionAtNode(m_trackRailSpline.getTrackingNode(player.getTrackingId()));
			if (section != m_playerSection)
			{
				if (m_playerSection != -1 && player.getRaceDistanceF() > 0)
				{
					m_speedCamerasPassed++;
					m_speedBreakDisplayTime = SPEEDBREAKER_DISPLAY_TIME;
					m_costToState += m_eventType == EVENT_TYPE_SPEEDTRAP ? player.getSpeedF() >> SPEED_DOWNSHIFT : 0;
				}
				m_playerSection = section;
			}
			if (m_trackLengthF <= 0 || player.getRaceDistanceF() < 0)
			{
				return;
			}
			int lap = player.getRaceDistanceF() / m_trackLengthF;
			if (lap > m_playerLap && !player.getFlags(TrackObject.FLAG_FINISHED))
			{
				m_playerLap = lap;
				m_lastLapTime = m_raceTimer - m_lapStartTime;
				m_lapStartTime = m_raceTimer;
				if (m_bestLapTime == 0 || m_lastLapTime < m_bestLapTime)
				{
					m_bestLapTime = m_lastLapTime;
				}
				m_lapDisplayTime = LAP_DISPLAY_TIME;
				hudRedraw(HE_LAPTEXT);
			}
			if (player.getRaceDistanceF() >= m_raceLengthF && !player.getFlags(TrackObject.FLAG_FINISHED))
			{
				player.setFinished(m_raceTimer);
			}
		}

		/// <summary>
		/// Ends the race as the event type asks.
		/// </summary>
		private void checkRaceEnd(int timeStep)
		{
			common.Event currentEvent = m_engine.getCurrentEvent();
			TrackObject player = m_playerCar;
			bool playerFinished = player.getFlags(TrackObject.FLAG_FINISHED);
			int timeLimit = currentEvent.timerInterval * 1000;
			if ((m_eventType == EVENT_TYPE_COP_TAKEOUT || m_eventType == EVENT_TYPE_HOT_CAR || m_eventType == EVENT_TYPE_BOUNTY) && updateBusted(timeStep))
			{
				stateTransition(STATE_BUSTED);
				return;
			}
			switch (m_eventType)
			{
				case EVENT_TYPE_CIRCUIT:
				case EVENT_TYPE_SPRINT:
					if (playerFinished)
					{
						stateTransition(m_playerPosition == 1 ? STATE_SUCCESS : STATE_FAIL);
					}
					else if (allOpponentsFinished())
					{
						// every opponent is home: the player is last
						stateTransition(STATE_FAIL);
					}
					break;
				case EVENT_TYPE_LAP_KO:
					updateKnockout();
					break;
				case EVENT_TYPE_COP_TAKEOUT:
					if (m_numObjectsDestroyed >= currentEvent.requiredTakedowns)
					{
						stateTransition(STATE_SUCCESS);
					}
					else if (m_raceTimer >= timeLimit || playerFinished)
					{
						stateTransition(STATE_FAIL);
					}
					break;
				case EVENT_TYPE_BOUNTY:
					if (m_costToState >= currentEvent.costTarget)
					{
						stateTransition(STATE_SUCCESS);
					}
					else if (m_raceTimer >= timeLimit || playerFinished)
					{
						stateTransition(STATE_FAIL);
					}
					break;
				case EVENT_TYPE_HIGHWAY_BATTLE:
					TrackObject rival = m_carsRaceOrder.Length > 1 ? (m_carsRaceOrder[0] == player ? m_carsRaceOrder[1] : m_carsRaceOrder[0]) : null;
					if (rival == null || rival.isDying() || playerFinished)
					{
						stateTransition(STATE_SUCCESS);
					}
					else if (rival.getRaceDistanceF() - player.getRaceDistanceF() > HWY_BATTLE_DISTANCE || rival.getFlags(TrackObject.FLAG_FINISHED))
					{
						stateTransition(STATE_FAIL);
					}
					break;
				case EVENT_TYPE_HOT_CAR:
					if ((100 << 16) - player.getHealthF() >= currentEvent.hotCarDamageLimit)
					{
						stateTransition(STATE_BUSTED);
					}
					else if (playerFinished)
					{
						stateTransition(STATE_SUCCESS);
					}
					break;
				case EVENT_TYPE_SPEEDTRAP:
					if (playerFinished)
					{
						stateTransition(m_costToState >= currentEvent.costTarget ? STATE_SUCCESS : STATE_FAIL);
					}
					break;
				case EVENT_TYPE_DRIFT:
					if (playerFinished)
					{
						stateTransition(m_driftScoreThisRace >= currentEvent.costTarget ? STATE_SUCCESS : STATE_FAIL);
					}
					break;
			}
		}

		private bool allOpponentsFinished()
		{
			bool any = false;
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				TrackObject obj = m_trackObjects[i];
				if (obj.isInitialised() && obj.getFlags(TrackObject.FLAG_RACER))
				{
					any = true;
					if (!obj.getFlags(TrackObject.FLAG_FINISHED))
					{
						return false;
					}
				}
			}
			return any;
		}

		/// <summary>
		/// Lap knockout: each time every car still in has finished a lap, the last one is out. The
		/// player wins when he is the last car in, and fails when knocked out.
		/// </summary>
		private void updateKnockout()
		{
			int minLap = int.MaxValue;
			TrackObject last = null;
			int inRace = 0;
			for (int i = m_carsRaceOrder.Length - 1; i >= 0; i--)
			{
				TrackObject obj = m_carsRaceOrder[i];
				if (obj == null || obj.isDying())
				{
					continue;
				}
				inRace++;
				if (last == null)
				{
					last = obj;
				}
				minLap = midp.Math.min(minLap, m_trackLengthF > 0 ? obj.getRaceDistanceF() / m_trackLengthF : 0);
			}
			if (inRace > 1 && minLap > m_koLap)
			{
				m_koLap = minLap;
				last.startDying();
				inRace--;
				if (last == m_playerCar)
				{
					stateTransition(STATE_FAIL);
					return;
				}
			}
			if (inRace <= 1 || m_playerCar.getFlags(TrackObject.FLAG_FINISHED))
			{
				stateTransition(m_playerPosition == 1 ? STATE_SUCCESS : STATE_FAIL);
			}
		}

		/// <summary>
		/// A cop at the player's side while he crawls, for BUSTED_INTERVAL, busts him.
		/// </summary>
		private bool updateBusted(int timeStep)
		{
			bool copClose = false;
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				TrackObject obj = m_trackObjects[i];
				if (obj.isInitialised() && obj.getFlags(TrackObject.FLAG_COP) && !obj.isDying() && midp.Math.abs(obj.getDistanceFromPlayerF()) < BUSTED_RANGE)
				{
					copClose = true;
				}
			}
			if (copClose && m_playerCar.getSpeedF() < TRAFFIC_SLOW_PLAYER)
			{
				m_bustedTimer += timeStep;
				hudRedraw(HE_BUSTESCAPE_MSG);
			}
			else
			{
				m_bustedTimer = 0;
			}
			return m_bustedTimer >= BUSTED_INTERVAL;
		}
	}
}
