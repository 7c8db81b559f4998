/*
 * The race scene's input, camera, world upkeep, HUD, pause menu, post-race screens and drawing.
 * Keys and touches are kept by processKeys and processPointer and read each step: left/right
 * steer, down (or two fingers) brakes, fire (or a tap) fires the nitro, up (or two fingers
 * dragging) works the speedbreaker. There is no tilt sensor here, so the accelerometer reads none.
 */
using dravonix;
using m3g;
using midp;

namespace nf9_xna
{
	public partial class SceneGame : Scene
	{
		//////////////////////////////////////
		// Input
		//////////////////////////////////////

		public override void processKeys(int keysPressedDown, int[] keyBuffer, int keyBufferCount)
		{
			m_keysDown = keysPressedDown;
			m_keyBoost = (keysPressedDown & AppEngine.KEY_FIRE) != 0 && m_state == STATE_MAIN;
			m_steeringFlags &= ~STEERING_KEY_ALL;
			if ((keysPressedDown & AppEngine.KEY_LEFT) != 0)
			{
				m_steeringFlags |= STEERING_KEY_LEFT;
			}
			if ((keysPressedDown & AppEngine.KEY_RIGHT) != 0)
			{
				m_steeringFlags |= STEERING_KEY_RIGHT;
			}
			for (int i = 0; i < keyBufferCount; i++)
			{
				int key = keyBuffer[i];
				if (key == AppEngine.KEY_BACK)
				{
					backWasPressed = true;
				}
				else if (m_menuState != MENU_STATE_NONE)
				{
					m_menuKeyBuffer |= key;
				}
				else if (key == AppEngine.KEY_FIRE && m_postRaceScreenState == POST_RACE_STATE_IDLE && m_state == STATE_POST_RACE)
				{
					m_postRaceScreenState = POST_RACE_STATE_TRANS_OUT;
				}
			}
		}

		public override void processPointer(int message, int x, int y, int pointerNum, int tapCount)
		{
			if (m_menuState == MENU_STATE_MAIN)
			{
				processMainMenu((Scene.PointerEvent)message, x, y);
				return;
			}
			if (m_menuState != MENU_STATE_NONE || m_state == STATE_RETRY)
			{
				if (message == (int)Scene.PointerEvent.POINTER_EVENT_RELEASED)
				{
					m_engine.windowPointerReleased(x, y);
				}
				return;
			}
			if (m_state == STATE_POST_RACE)
			{
				if (message == (int)Scene.PointerEvent.POINTER_EVENT_RELEASED && m_postRaceScreenState == POST_RACE_STATE_IDLE)
				{
					m_postRaceScreenState = POST_RACE_STATE_TRANS_OUT;
				}
				return;
			}
			switch (message)
			{
				case (int)Scene.PointerEvent.POINTER_EVENT_PRESSED:
					if (m_pointerState == PS_IDLE)
					{
						pointerStateTransition(PS_SINGLEDOWN);
						m_pointerNum = pointerNum;
						m_pointerMarkX = m_pointerDragX = x;
						m_pointerMarkY = m_pointerDragY = y;
					}
					else if (pointerNum != m_pointerNum)
					{
						// a second finger brakes
						pointerStateTransition(PS_BRAKING);
						m_altPointerNum = pointerNum;
						m_altPointerMarkX = m_altPointerDragX = x;
						m_altPointerMarkY = m_altPointerDragY = y;
					}
					break;
				case (int)Scene.PointerEvent.POINTER_EVENT_DRAGGED:
					if (pointerNum == m_pointerNum)
					{
						m_pointerDragX = x;
						m_pointerDragY = y;
						m_pointerDragged = true;
						if (m_pointerState == PS_SINGLEDOWN)
						{
							pointerStateTransition(PS_SINGLEDRAGGING);
						}
						else if (m_pointerState == PS_BRAKING)
						{
							pointerStateTransition(PS_DOUBLEDRAGGING);
						}
					}
					else if (pointerNum == m_altPointerNum)
					{
						m_altPointerDragX = x;
						m_altPointerDragY = y;
					}
					break;
				case (int)Scene.PointerEvent.POINTER_EVENT_RELEASED:
					if (pointerNum == m_altPointerNum && (m_pointerState == PS_BRAKING || m_pointerState == PS_DOUBLEDRAGGING))
					{
						m_altPointerNum = -1;
						pointerStateTransition(m_pointerState == PS_DOUBLEDRAGGING ? PS_SINGLEDRAGGING : PS_SINGLEDOWN);
					}
					else if (pointerNum == m_pointerNum)
					{
						// a short tap without dragging fires the nitro
						if (m_pointerState == PS_SINGLEDOWN && !m_pointerDragged && m_pointerDownTime < TAP_TIME)
						{
							m_pointerBoostTap = true;
						}
						pointerStateTransition(PS_IDLE);
					}
					break;
			}
		}

		private void pointerStateTransition(int pointerState)
		{
			m_pointerState = pointerState;
			m_pointerDragTimer = 0;
			m_altPointerDragTimer = 0;
			if (pointerState == PS_IDLE)
			{
				m_pointerNum = -1;
				m_altPointerNum = -1;
				m_pointerDragged = false;
				m_pointerDownTime = 0;
				m_steeringFlags &= ~STEERING_TOUCH_ALL;
			}
		}

		/// <summary>
		/// Touch steering: a finger dragged left or right of where it went down steers that way.
		/// </summary>
		private void updatePointerDriving(int timeStep)
		{
			m_steeringFlags &= ~STEERING_TOUCH_ALL;
			if (m_pointerState == PS_IDLE)
			{
				return;
			}
			m_pointerDownTime += timeStep;
			m_pointerDragTimer += timeStep;
			if (m_pointerState == PS_SINGLEDRAGGING || m_pointerState == PS_DOUBLEDRAGGING)
			{
				int dx = m_pointerDragX - m_pointerMarkX;
				if (dx < -POINTER_STEER_DEADZONE)
				{
					m_steeringFlags |= STEERING_TOUCH_LEFT;
				}
				else if (dx > POINTER_STEER_DEADZONE)
				{
					m_steeringFlags |= STEERING_TOUCH_RIGHT;
				}
			}
		}

		/// <summary>
		/// Tilt steering reads the phone's accelerometer; there is no sensor here, so it reads no
		/// tilt and leaves no tilt steering.
		/// </summary>
		private void updateAccelerometer()
		{
			m_tiltDrivingDegrees = 0f;
			m_tiltFastDegrees = 0f;
			m_steeringFlags &= ~STEERING_ACCEL_ALL;
		}

		//////////////////////////////////////
		// Camera and world
		//////////////////////////////////////

		/// <summary>
		/// The intro and result camera turns once round the player over the animation's time and
		/// then holds.
		/// </summary>
		private void updateCameraAnim(int timeStep)
		{
			m_camAdjustTime += timeStep;
			if (m_camAdjustTime >= m_camAdjustTimeTotal)
			{
				m_camAdjustTime = m_camAdjustTimeTotal;
				m_cameraAnimating = false;
				m_cameraAnimationHolding = true;
				if (m_state == STATE_INTROCAM)
				{
					stateTransition(STATE_STARTLIGHTS);
				}
			}
			m_cameraAngleRadF = MathExt.Fmul((int)(6.2831853f * 65536), MathExt.Fdiv(m_camAdjustTime << 16, midp.Math.max(1, m_camAdjustTimeTotal) << 16));
		}

		/// <summary>
		/// The chase camera behind and above the player, looking ahead along the track; while
		/// animating it swings round him. Crashes shake it.
		/// </summary>
		private void updateCamera(int timeStep)
		{
			if (m_playerCar == null)
			{
				return;
			}
			int[] dir = s_tempInt4_2;
			int[] xz = s_tempInt4_3;
			int[] pos = m_playerCar.getWorldPlacement(dir, xz);
			int px = xz[0];
			int pz = xz[1];
			int bx = -dir[0];
			int bz = -dir[2];
			if (m_cameraAnimating)
			{
				int c = MathExt.Fcos(m_cameraAngleRadF);
				int s = MathExt.Fsin(m_cameraAngleRadF);
				int rx = MathExt.Fmul(bx, c) - MathExt.Fmul(bz, s);
				bz = MathExt.Fmul(bx, s) + MathExt.Fmul(bz, c);
				bx = rx;
			}
			if (m_collisionShakeTime > 0)
			{
				m_collisionShakeTime -= (timeStep << 16) / 1000;
				m_cameraShakeOffset[0] = m_engine.rand(-CAMERASHAKE_MAX_RANGE, CAMERASHAKE_MAX_RANGE);
				m_cameraShakeOffset[1] = m_engine.rand(-CAMERASHAKE_MAX_RANGE, CAMERASHAKE_MAX_RANGE);
			}
			else
			{
				m_cameraShakeOffset[0] = 0;
				m_cameraShakeOffset[1] = 0;
			}
			int fromX = px + MathExt.Fmul(bx, DEFAULT_CAMERA_DIST_BEHIND) + m_cameraShakeOffset[0];
			int fromY = pos[1] + DEFAULT_CAMERA_DIST_ABOVE + m_cameraShakeOffset[1];
			int fromZ = pz + MathExt.Fmul(bz, DEFAULT_CAMERA_DIST_BEHIND);
			int atX = px + MathExt.Fmul(dir[0], DEFAULT_CAMERA_LOOKAHEAD_DIST);
			int atZ = pz + MathExt.Fmul(dir[2], DEFAULT_CAMERA_LOOKAHEAD_DIST);
			AppEngine.helperCreateLookAtTransform(m_trackCameraTransform, fromX, fromY, fromZ, atX, pos[1], atZ);
			m_trackCameraPreRotateTransform.set(m_trackCameraTransform);
			m_prevLookFromXYZF[0] = fromX;
			m_prevLookFromXYZF[1] = fromY;
			m_prevLookFromXYZF[2] = fromZ;
			m_cameraSplineDistanceF = m_playerCar.getSplineDistance();
			// the field of view widens with nitro and narrows in the speedbreaker
			int fovF = FOV_NORMAL_DEG << 16;
			if (m_playerIsBoosting)
			{
				fovF = MathExt.Fmul(fovF, FOV_BOOST_MULT_F);
			}
			else if (m_speedBreakActivated)
			{
				fovF = MathExt.Fmul(fovF, FOV_SPEEDBREAKER_MULT_F);
			}
			m_fovFilter.addSample(fovF >> 16);
			int filteredF = m_fovFilter.getFilteredValue() << 16;
			if (filteredF != m_currentCameraFOV)
			{
				m_currentCameraFOV = filteredF;
				AppEngine.setPerspectivex(m_trackCamera, m_currentCameraFOV, MathExt.Fdiv(m_engine.getWidth() << 16, m_engine.getHeight() << 16), TRACKCAM_NEARCLIP, TRACKCAM_FARCLIP);
			}
		}

		/// <summary>
		/// Only the sections near the player are drawn: those that reach within the visible
		/// distance ahead of him or behind him.
		/// </summary>
		private void updateTrackVisibility()
		{
			if (m_trackSectionGroups == null || m_playerCar == null)
			{
				return;
			}
			int playerDistF = m_playerCar.getSplineDistance();
			for (int i = 0; i < m_trackSectionGroups.Length; i++)
			{
				int startF = m_trackRailSpline.getDistanceAtSection(i);
				int endF = startF + m_trackRailSpline.getDistanceOfSection(i);
				int toStart = m_trackRailSpline.normaliseDistance(startF - playerDistF);
				int fromEnd = m_trackRailSpline.normaliseDistance(playerDistF - endF);
				bool visible = (startF <= playerDistF && playerDistF <= endF) || toStart <= TRACK_VISIBLE_DIST_AHEAD || fromEnd <= TRACK_VISIBLE_DIST_BEHIND;
				m_trackSectionGroups[i].setRenderingEnable(visible);
			}
		}

		/// <summary>
		/// Places every car's model on the track and hides the cars out of sight.
		/// </summary>
		private void updateAllNodes()
		{
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				TrackObject obj = m_trackObjects[i];
				if (!obj.isInitialised())
				{
					continue;
				}
				obj.updateNode();
				if (obj != m_playerCar && m_playerCar != null)
				{
					int d = obj.getRaceDistanceF() - m_playerCar.getRaceDistanceF();
					obj.setDistanceFromPlayerF(d);
					if (obj.getCarModel() != null)
					{
						obj.getCarModel().setVisibilityAll(d < MAX_VISIBLE_CAR_DISTANCE && d > -MAX_VISIBLE_BEHIND_DISTANCE);
					}
				}
			}
		}

		/// <summary>
		/// The world's living parts: the cops' lights flash, the nitro flames burn while boosting,
		/// the brake lights show while braking.
		/// </summary>
		private void updateAmbient(int timeStep)
		{
			for (int i = 0; i < m_trackObjects.Length; i++)
			{
				TrackObject obj = m_trackObjects[i];
				CarModel model = obj.getCarModel();
				if (!obj.isInitialised() || model == null)
				{
					continue;
				}
				if (obj.getFlags(TrackObject.FLAG_COP))
				{
					model.animateLights(timeStep);
				}
				model.setVisibilityBrakes(obj.isBraking());
			}
			if (m_playerCarModel != null)
			{
				m_playerCarModel.setVisibilityNitro(m_playerIsBoosting);
				if (m_playerIsBoosting)
				{
					m_playerCarModel.animateNitro(m_raceTimer);
				}
			}
			m_nitroFlashTimer = m_playerIsBoosting ? (m_nitroFlashTimer + timeStep) % NITRO_FLASH_CYCLE : 0;
		}

		/// <summary>
		/// Weather lightning: after a random wait the flash shows its two frames. A track without
		/// lightning nodes has none.
		/// </summary>
		private void updateLightning(int timeStep)
		{
			if (m_lightning == null)
			{
				m_lightningState = LIGHTNING_NONE;
				return;
			}
			m_lightningTimer -= timeStep;
			switch (m_lightningState)
			{
				case LIGHTNING_NONE:
				case LIGHTNING_CACHE:
					m_lightningState = LIGHTNING_WAITING;
					m_lightningTimer = m_engine.rand(2000, 8000);
					break;
				case LIGHTNING_WAITING:
					if (m_lightningTimer <= 0)
					{
						m_lightningIndex = m_engine.rand(0, NUM_LIGHTNING - 1);
						m_lightning[m_lightningIndex][0].setRenderingEnable(true);
						m_lightningState = LIGHTNING_FRAME_0;
						m_lightningTimer = 100;
					}
					break;
				case LIGHTNING_FRAME_0:
					if (m_lightningTimer <= 0)
					{
						m_lightning[m_lightningIndex][0].setRenderingEnable(false);
						m_lightning[m_lightningIndex][1].setRenderingEnable(true);
						m_lightningState = LIGHTNING_FRAME_1;
						m_lightningTimer = 100;
					}
					break;
				case LIGHTNING_FRAME_1:
					if (m_lightningTimer <= 0)
					{
						m_lightning[m_lightningIndex][1].setRenderingEnable(false);
						m_lightningState = LIGHTNING_NONE;
					}
					break;
			}
		}

		/// <summary>
		/// The cars on the grid before the start: their models stand on the track.
		/// </summary>
		private void updateIntroObjects(int timeStep)
		{
			updateAllNodes();
		}

		/// <summary>
		/// Revving on the grid: the engine note rises and falls at random around the idle.
		/// </summary>
		private void updateIntroReving(int timeStep)
		{
			m_introRevingTimer += timeStep;
			m_introRevSpeedFilter.addSample(m_engine.rand(0, 100));
			m_engine.getMediaManager().setMediaPitchFactor(AppEngine.SOUND_GROUP_ENGINE, SOUND_ENGINE, 1f + m_introRevSpeedFilter.getFilteredValue() / 100f);
		}

		/// <summary>
		/// A cutscene runs in the engine's window; when it closes the scene goes on: to the intro
		/// camera from the intro cutscene, back to the race from one during it.
		/// </summary>
		private void updateCutscene(int timeStep)
		{
			m_engine.updateWindow(timeStep);
			if (m_engine.isWindowEnabled())
			{
				return;
			}
			stateTransition(m_state == STATE_INTROCUTSCENE ? STATE_INTROCAM : STATE_MAIN);
		}

		//////////////////////////////////////
		// HUD
		//////////////////////////////////////

		private void hudRedraw(int flags)
		{
			m_hudRedrawFlags |= flags;
		}

		/// <summary>
		/// The HUD's values: the tacho from the revs in the gear, the nitro level, the lap timer.
		/// </summary>
		private void updateHUD(int timeStep)
		{
			if (m_playerCar == null || m_playerCarRevDivsF == null)
			{
				return;
			}
			int gear = m_playerCar.getGear();
			int tachoF = MathExt.Fmul(m_playerCar.getSpeedF() - m_playerCarLowRevSpeedsF[gear], m_playerCarRevDivsF[gear]);
			tachoF = midp.Math.max(0, midp.Math.min(65536, tachoF));
			if (tachoF != m_hudTachoValueF)
			{
				m_hudTachoValueF = tachoF;
				hudRedraw(HE_TACHO | HE_SPEED);
			}
			int nitroLevel = m_boostGaugeLevelF * 100 / BOOST_GAUGE_MAX;
			if (nitroLevel != m_nitroLevel)
			{
				m_nitroLevel = nitroLevel;
				hudRedraw(HE_NOS_LEVEL);
			}
			if (m_state == STATE_MAIN)
			{
				m_hudLapTimer += timeStep;
			}
			if (m_speedBreakDisplayTime > 0)
			{
				m_speedBreakDisplayTime -= timeStep;
			}
		}

		private void renderHUD(Graphics g)
		{
			SDKStringIM str = AppEngine.getStringBuffer();
			// speed, position, lap
			m_engine.intToSDKString(m_playerCar.getSpeedF() >> SPEED_DOWNSHIFT, false, str);
			m_engine.drawString(g, str, AppEngine.FONT_MPH_SPEED, m_engine.getWidth() - 10, m_engine.getHeight() - HUD_HEIGHT, 12);
			if (m_eventType != EVENT_TYPE_TUTORIAL)
			{
				m_engine.intToSDKString(m_playerPosition, false, str);
				m_engine.appendString(str, "/");
				m_engine.appendInt(str, m_numRacers);
				m_engine.drawString(g, str, AppEngine.FONT_LAPPOS, HUD_LAPPOS_LABEL_LEFT, HUD_LAPPOS_LABEL_Y - HUD_LAPTIME_POSITION_Y, 9);
				if ((m_trackFlags & 2) == 0)
				{
					m_engine.copyString(str, IStringConstants.STRING_LAP);
					m_engine.appendString(str, " ");
					m_engine.appendInt(str, midp.Math.min(m_playerLap + 1, m_raceMaxLaps));
					m_engine.appendString(str, "/");
					m_engine.appendInt(str, m_raceMaxLaps);
					m_engine.drawString(g, str, AppEngine.FONT_LAPPOS, HUD_LAPPOS_LABEL_LEFT, HUD_LAPPOS_LABEL_Y, 9);
				}
				m_engine.timeToSDKString(midp.Math.max(0, m_raceTimer), 1, str);
				m_engine.drawString(g, str, AppEngine.FONT_LAPPOS, m_engine.getWidth() - 10, HUD_LAPTIME_POSITION_Y, 12);
			}
			if (m_state == STATE_STARTLIGHTS)
			{
				m_engine.intToSDKString(1 + (-m_raceTimer) / 1000, false, str);
				m_engine.drawString(g, str, AppEngine.FONT_BONUS_NUMBERS, m_engine.getHalfWidth(), m_engine.getHeight() >> 1, 18);
			}
			else if (m_lapDisplayTime > 0 && m_lastLapTime > 0)
			{
				m_engine.timeToSDKString(m_lastLapTime, 1, str);
				m_engine.drawString(g, str, AppEngine.FONT_HUD_MSG_BODY, m_engine.getHalfWidth(), HUD_DRIFT_POSITION_Y, 10);
			}
			AppEngine.releaseStringBuffer(str);
			m_hudRedrawFlags = 0;
		}

		//////////////////////////////////////
		// Pause menu
		//////////////////////////////////////

		private void menuStateTransition(int menuNextState)
		{
			QuadEffectManager quadEffectManager = m_engine.getQuadEffectManager();
			m_menuKeyBuffer = 0;
			switch (menuNextState)
			{
				case MENU_STATE_NONE:
					m_engine.clearWindow(true);
					quadEffectManager.setGroupVisible(QuadEffectManager.GROUP_MAIN_MENU_BUTTONTAG, false);
					if (m_state == STATE_MAIN || m_state == STATE_STARTLIGHTS)
					{
						setGameSoundEnabled(true);
					}
					break;
				case MENU_STATE_MAIN:
					setGameSoundEnabled(false);
					if (imgIcons == null || imgIcons.Length != MAIN_MENU_ICONS.Length || imgIcons[0] == null)
					{
						loadMainMenuImages();
					}
					menuItems.Clear();
					for (int i = 0; i < MAIN_MENU_ICONS.Length; i++)
					{
						menuItems.Add(i);
					}
					itemSelected = -1;
					itemToProcess = -1;
					curX = -123 * menuItems.Count;
					scrollState = 1;
					quadEffectManager.setGroupVisible(QuadEffectManager.GROUP_MAIN_MENU_BUTTONTAG, true);
					break;
				case MENU_STATE_HELP:
					m_engine.initWindowMultiPageText(IStringConstants.STRING_HELP, IStringConstants.STRING_NULL, 485);
					m_engine.initTitle(IStringConstants.STRING_HELP, IStringConstants.STRING_NULL);
					break;
				case MENU_STATE_ABOUT:
					m_engine.initWindowMultiPageText(28, IStringConstants.STRING_NULL, 485);
					m_engine.initTitle(28, IStringConstants.STRING_NULL);
					break;
				case MENU_STATE_OPTIONS:
					m_menuOptions = AppEngine.menuMake(1);
					AppEngine.menuClear(m_menuOptions);
					AppEngine.menuAppendItem(m_menuOptions, IStringConstants.STRING_OPTIONS);
					m_engine.menuSetHeight(m_menuOptions, 1);
					break;
				case MENU_STATE_OPTIONS_SOUND:
					m_volumesTimer = 0;
					break;
				case MENU_STATE_CONFIRMEXIT:
					m_engine.initWindowConfirm(IStringConstants.STRING_EXIT, 64, m_engine.getHeight() - 64 - 55);
					break;
				case MENU_STATE_CONFIRMRESTART:
					m_engine.initWindowConfirm(IStringConstants.STRING_CONFIRM_RESTART_RACE, 64, m_engine.getHeight() - 64 - 55);
					break;
			}
			m_menuState = menuNextState;
			hudRedraw(HE_ALL);
		}

		/// <summary>
		/// Back in the pause menu's screens returns to the screen they came from; from the pause
		/// menu itself the race resumes.
		/// </summary>
		private void processMenuBack()
		{
			switch (m_menuState)
			{
				case MENU_STATE_HELP:
				case MENU_STATE_ABOUT:
				case MENU_STATE_OPTIONS:
				case MENU_STATE_ACHIEVEMENTS:
				case MENU_STATE_LEADERBOARDS:
					menuStateTransition(MENU_STATE_MAIN);
					break;
				case MENU_STATE_OPTIONS_SOUND:
					m_menuNextState = MENU_STATE_OPTIONS;
					m_volumesTimer = -1;
					break;
				case MENU_STATE_MAIN:
					menuStateTransition(MENU_STATE_NONE);
					break;
			}
		}

		/// <summary>
		/// The options menu: up and down move the selection, fire opens the sound volumes.
		/// </summary>
		private void updateRotateMenu(ref short[] menuOptions, int timeStep)
		{
			int keys = m_menuKeyBuffer;
			m_menuKeyBuffer = 0;
			if ((keys & AppEngine.KEY_UP) != 0)
			{
				AppEngine.menuSelectPrev(menuOptions);
			}
			if ((keys & AppEngine.KEY_DOWN) != 0)
			{
				AppEngine.menuSelectNext(menuOptions);
			}
			if ((keys & AppEngine.KEY_FIRE) != 0)
			{
				playSoundSelect();
				m_menuNextState = MENU_STATE_OPTIONS;
				menuStateTransition(MENU_STATE_OPTIONS_SOUND);
			}
		}

		/// <summary>
		/// The sound volumes: left and right turn the effects down and up by a tenth; fire or back
		/// closes them.
		/// </summary>
		private void updateVolumes(int timeStep)
		{
			if (m_volumesTimer < 0)
			{
				return;
			}
			m_volumesTimer += timeStep;
			int keys = m_menuKeyBuffer;
			m_menuKeyBuffer = 0;
			float volume = m_engine.getSFXVolume();
			if ((keys & AppEngine.KEY_LEFT) != 0)
			{
				m_engine.setSoundVolume(System.Math.Max(0f, volume - 0.1f));
			}
			if ((keys & AppEngine.KEY_RIGHT) != 0)
			{
				m_engine.setSoundVolume(System.Math.Min(1f, volume + 0.1f));
			}
			if ((keys & AppEngine.KEY_FIRE) != 0)
			{
				m_volumesTimer = -1;
			}
		}

		private bool isVolumesRendering()
		{
			return m_volumesTimer >= 0;
		}

		/// <summary>
		/// Leaderboards need the LIVE service, which is not here: the screen has nothing to fetch
		/// and returns to the pause menu.
		/// </summary>
		private void updateLeaderboards()
		{
			menuStateTransition(MENU_STATE_MAIN);
		}

		//////////////////////////////////////
		// Post-race
		//////////////////////////////////////

		/// <summary>
		/// In the result states the camera swings round the car, then the post-race screens come.
		/// Each post-race screen fades in, waits for a tap or fire, and goes.
		/// </summary>
		private void updatePostRace(int timeStep)
		{
			if (m_state == STATE_SUCCESS || m_state == STATE_FAIL || m_state == STATE_BUSTED)
			{
				m_endTimer += timeStep;
				if (m_endTimer >= END_STATE_TIME && m_state != STATE_BUSTED)
				{
					endState();
				}
				return;
			}
			m_postRaceTimer += timeStep;
			switch (m_postRaceScreenState)
			{
				case POST_RACE_STATE_ENTER:
					m_postRaceTimer = 0;
					m_postRaceScreenRenderWorld = m_postRaceScreen == POST_RACE_STATS;
					if (m_postRaceScreen == POST_RACE_UPSELL)
					{
						m_engine.initUpsell();
					}
					else if (m_postRaceScreen == POST_RACE_MOVIE)
					{
						m_engine.playVideo(0);
					}
					m_postRaceScreenState = POST_RACE_STATE_FADE_IN;
					break;
				case POST_RACE_STATE_FADE_IN:
				case POST_RACE_STATE_TRANS_IN:
				case POST_RACE_STATE_TRANS_OUT:
					if (m_postRaceTimer >= POST_RACE_SCREEN_TIME)
					{
						m_postRaceTimer = 0;
						m_postRaceScreenState++;
					}
					break;
				case POST_RACE_STATE_EXIT:
					if (m_postRaceScreen == POST_RACE_UPSELL)
					{
						m_engine.freeUpsell();
					}
					m_postRaceScreenState = POST_RACE_STATE_FIN;
					break;
			}
		}

		/// <summary>
		/// Back during the post-race: in a result state it skips to the screens; on a screen it
		/// moves on.
		/// </summary>
		private void processBackPostRace()
		{
			if (m_state == STATE_POST_RACE)
			{
				if (m_postRaceScreenState == POST_RACE_STATE_IDLE)
				{
					m_postRaceScreenState = POST_RACE_STATE_TRANS_OUT;
				}
			}
			else
			{
				endState();
			}
		}

		private void renderPostRace(Graphics g)
		{
			int x = m_engine.getHalfWidth();
			int y = CONFIRM_TOP;
			int line = m_engine.getLineHeight(AppEngine.FONT_STAT) + 4;
			SDKStringIM str = AppEngine.getStringBuffer();
			switch (m_postRaceScreen)
			{
				case POST_RACE_STATS:
					m_engine.drawString(g, m_eventResult == EVENT_RESULT_SUCCESS ? IStringConstants.STRING_RESULTS_WIN : IStringConstants.STRING_RESULTS_LOSE, AppEngine.FONT_MENU_TITLE, x, y, 10);
					m_engine.copyString(str, IStringConstants.STRING_RESULTS_RANK);
					m_engine.appendString(str, " ");
					m_engine.appendInt(str, m_playerPosition);
					m_engine.drawString(g, str, AppEngine.FONT_STAT, x, y + line, 10);
					m_engine.timeToSDKString(m_raceTimer, 1, str);
					m_engine.drawString(g, str, AppEngine.FONT_STAT, x, y + 2 * line, 10);
					m_engine.moneyToSDKString(m_resultReward, str);
					m_engine.drawString(g, str, AppEngine.FONT_STAT, x, y + 3 * line, 10);
					break;
				case POST_RACE_NEW_RECORD:
					m_engine.drawString(g, IStringConstants.STRING_NEW_RECORD_TITLE, AppEngine.FONT_MENU_TITLE, x, y, 10);
					m_engine.setRecordToString(str, m_eventType, m_oldRecord);
					m_engine.drawString(g, str, AppEngine.FONT_STAT, x, y + line, 10);
					break;
				case POST_RACE_STYLEPOINTS:
					m_engine.drawString(g, IStringConstants.STRING_RESULTS_STYLE_POINTS, AppEngine.FONT_MENU_TITLE, x, y, 10);
					m_engine.intToSDKString(m_stylePoints, true, str);
					m_engine.drawString(g, str, AppEngine.FONT_STAT, x, y + line, 10);
					break;
				case POST_RACE_UNLOCK_SECTOR:
					m_engine.drawString(g, IStringConstants.STRING_EVENT_WRAPUP_SECTOR_UNLOCKED, AppEngine.FONT_STAT, x, y, 10);
					break;
				case POST_RACE_UNLOCK_CARS:
					m_engine.drawString(g, IStringConstants.STRING_EVENT_WRAPUP_CARSUNLOCKED_PLURAL, AppEngine.FONT_STAT, x, y, 10);
					break;
				case POST_RACE_UPSELL:
					m_engine.renderUpsell(g);
					break;
			}
			AppEngine.releaseStringBuffer(str);
		}

		//////////////////////////////////////
		// Sound
		//////////////////////////////////////

		/// <summary>
		/// The game's sounds (engine, effects, collisions, road) are muted while paused.
		/// </summary>
		private void setGameSoundEnabled(bool enabled)
		{
			MediaManager mediaManager = m_engine.getMediaManager();
			float volume = enabled ? 1f : 0f;
			for (int group = AppEngine.SOUND_GROUP_FX; group < AppEngine.SOUND_GROUP_COUNT; group++)
			{
				mediaManager.setGroupVolume(group, volume);
			}
			if (enabled && m_state == STATE_MAIN)
			{
				mediaManager.playMedia(AppEngine.SOUND_GROUP_ENGINE, SOUND_ENGINE, 100);
			}
		}

		private void unloadSounds()
		{
			MediaManager mediaManager = m_engine.getMediaManager();
			for (int i = 0; i < GAME_SOUNDS.Length; i++)
			{
				mediaManager.stopMedia(GAME_SOUNDS[i][0], GAME_SOUNDS[i][1]);
				mediaManager.freeMedia(GAME_SOUNDS[i][0], GAME_SOUNDS[i][1]);
			}
		}

		/// <summary>
		/// There is no LIVE service here: the award is kept in s_achievementsAwarded.
		/// </summary>
		private void awardAchievement(int achievement)
		{
			if ((s_achievementsAwarded & (1 << achievement)) == 0)
			{
				s_achievementsAwarded |= 1 << achievement;
				achievementPopup = true;
			}
		}

		//////////////////////////////////////
		// Rendering
		//////////////////////////////////////

		public override void render(Graphics g)
		{
			if (m_state == STATE_LOADING || m_state == STATE_STATS || m_state == STATE_NONE)
			{
				m_engine.renderLoading(g, m_loadingState * 100 / LOADING_FINISHED);
				return;
			}
			QuadEffectManager quadEffectManager = m_engine.getQuadEffectManager();
			if (m_state != STATE_POST_RACE || m_postRaceScreenRenderWorld)
			{
				Graphics3D g3D = m_engine.getGraphics3D();
				g3D.bindTarget(g, JavaLib.GraphicsDevice);
				g3D.setCamera(m_trackCamera, ref m_trackCameraTransform);
				for (int i = 0; i < m_trackObjects.Length; i++)
				{
					if (m_trackObjects[i] != m_playerCar && m_trackObjects[i].isInitialised() && m_trackObjects[i].getCarModel() != null)
					{
						renderAICar(g3D, i);
					}
				}
				g3D.render(m_world);
				g3D.releaseTarget();
			}
			if (m_menuState == MENU_STATE_MAIN)
			{
				renderMainMenu(g);
				return;
			}
			quadEffectManager.render(g);
			g.Begin();
			if (m_state == STATE_POST_RACE)
			{
				renderPostRace(g);
			}
			else if (m_state != STATE_CHANGESCENE && m_playerCar != null)
			{
				renderHUD(g);
			}
			g.End();
			if (m_menuState != MENU_STATE_NONE || m_state == STATE_RETRY || m_state == STATE_INTROCUTSCENE || m_state == STATE_CUTSCENE)
			{
				m_engine.renderWindow(g);
			}
			if (m_eventType == EVENT_TYPE_TUTORIAL && m_tutorialMessage != -1 && m_state == STATE_MAIN)
			{
				renderTutorialMessage(g);
			}
		}
	}
}
