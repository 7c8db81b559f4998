/*
 * Draws rival cars, runs the tutorial and drives the main icon menu for the game scene.
 * renderAICar turns each rival's distance from the player into light, marker and detail settings
 * just before it is drawn. updateTutorial is a per-frame state machine. It waits on bits in
 * m_tutorialGoalsReached and on a countdown, calls tutorialGoalReached and
 * tutorialStateTransition, and always ends by moving the hint box through updateTutorialMessage.
 * The menu methods share scrollState, curX and itemSelected: processMainMenu turns touches into a
 * selection, updateMainMenu scrolls the icons and opens the chosen screen, and renderMainMenu
 * draws from the same positions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using midp;
using m3g;
using Microsoft.Phone.Tasks;

namespace nf9_xna
{
	public partial class SceneGame : Scene
	{
		private enum DriftMsgStateDetail
		{
			STATE_DRIFT_NODRIFT,
			STATE_DRIFT_UNDER_MINIMUM,
			STATE_DRIFT_MSG_CLEAR_CURRENT_MSG,
			STATE_DRIFT_MSG_SLIDEIN,
			STATE_DRIFT_MSG_SHOWING,
			STATE_DRIFT_MSG_SLIDEOUT
		}
		/// <summary>
		/// Sets the light scales, marker scale and detail level of one rival's CarModel from its
		/// distance to the player. Positions and scales are 16.16 fixed point, where 1 &lt;&lt; 16
		/// stands for one.
		/// </summary>
		private void renderAICar(Graphics3D g3D, int opponentCarIndex)
		{
			TrackObject trackObject = m_trackObjects[opponentCarIndex];
			CarModel carModel = trackObject.getCarModel();
			// Unit scale is the default. A car at zero or negative distance keeps both lights and
			// the marker at their normal size.
			int leftLightScale = 1 << 16;
			int rightLightScale = 1 << 16;
			int markerScale = 1 << 16;
			int distanceF = trackObject.getDistanceFromPlayerF();
			if (distanceF > 0)
			{
				// Both scales grow linearly with distance. For example, when distanceF times
				// MAX_VISIBLE_CAR_DISTANCE_INV comes to one (1 << 16), lightScale is 6 << 16 and
				// markerScale is 18 << 16.
				int lightScale = (1 << 16) + MathExt.Fmul(MathExt.Fmul(distanceF, MAX_VISIBLE_CAR_DISTANCE_INV), (1 << 16) * 5);
				markerScale = (1 << 16) + MathExt.Fmul(MathExt.Fmul(distanceF, MAX_VISIBLE_CAR_DISTANCE_INV), (1 << 16) * 17);
				// This is positive only while the filtered field-of-view value is below 75. With a
				// filtered value of 65, fovShortfallF is 10 << 16, and both scales are multiplied by
				// one minus that times STYLEPOINTS_SLIPSTREAM_MULT.
				int fovShortfallF = (75 << 16) - (int)((1 << 16) * m_fovFilter.getFilteredValue());
				if (fovShortfallF > 0)
				{
					int fovScaleF = (1 << 16) - MathExt.Fmul(fovShortfallF, STYLEPOINTS_SLIPSTREAM_MULT);
					lightScale = MathExt.Fmul(fovScaleF, lightScale);
					markerScale = MathExt.Fmul(fovScaleF, markerScale);
				}
				// Only one side's light is enlarged: the left one for LEFT_COP, the right one for
				// every other type. The other light stays at unit scale.
				if ((trackObject.getObjectType() == (int)GameObjectType.LEFT_COP))
				{
					leftLightScale = lightScale;
					rightLightScale = 1 << 16;
				}
				else
				{
					leftLightScale = 1 << 16;
					rightLightScale = lightScale;
				}
			} // if(distanceF>0)
			carModel.setLightScales(leftLightScale, rightLightScale);
			carModel.setMarkerScales(markerScale);
			int LOD;
			// Detail level is picked from distance. More than two units behind (-131072 is -2 <<
			// 16) gives 4, within 8 units ahead gives 0, below MAX_VISIBLE_LIGHT_DISTANCE gives 2,
			// and anything farther gives 3. While m_zoomFocusing is set, the level is always 0, so
			// a car at -3 << 16 gets 4 normally but 0 when focusing.
			if (distanceF < -131072 && !m_zoomFocusing)
			{
				LOD = 4;
			}
			else if (distanceF < (8 << 16) || m_zoomFocusing)
			{
				LOD = 0;
			}
			else if (distanceF < (8 << 16))
			{
				LOD = 1;
			}
			else if (distanceF < MAX_VISIBLE_LIGHT_DISTANCE)
			{
				LOD = 2;
			}
			else
			{
				LOD = 3;
			}
			carModel.setLOD(LOD);
			carModel.updateHemisphereMap(m_trackCameraPreRotateTransform);
		}
		/// <summary>
		/// True whenever the game is neither running nor paused, or while any menu state is open.
		/// </summary>
		public bool renderMainSoftKeys()
		{
			return ((m_state != STATE_MAIN) && (m_state != STATE_CUTSCENE)) || (m_menuState != 0);
		}
		/// <summary>
		/// Runs one frame of the tutorial. Each case waits for its goal bits and/or for
		/// m_tutorialStateTimer to go negative, then moves on through tutorialStateTransition. The
		/// hint box is updated last, so a slide started this frame already moves this frame.
		/// </summary>
		private void updateTutorial(int timeStep)
		{
			TrackObject playerCar = m_playerCar;
			int YSize = getTutorialMessageHeight();
			// The timer only counts down while it is not negative. Once expired it stays negative
			// until a transition or tutorialGoalReached sets it again, which is why the cases test
			// "< 0" as "time is up".
			if (m_tutorialStateTimer >= 0)
			{
				m_tutorialStateTimer -= timeStep;
			}
			switch (m_tutorialState)
			{
				case 1: //init
					if (m_tutorialStateTimer < 0)
					{
						// The box is placed one box height below the bottom of the screen, so the
						// intro message slides up from out of view.
						m_tutorialMessageState = 0;
						m_tutorialMessageYF = (m_engine.getHeight() + YSize) << 16;
						tutorialStateTransition((int)GameState.STATE_TUTORIAL_INTRO);
					}
					break;
				case (int)GameState.STATE_TUTORIAL_INTRO: //intro
					if (m_tutorialStateTimer < 0)
					{
						tutorialStateTransition((int)GameState.STATE_TUTORIAL_COLLIDING);
					}
					break;
				case (int)GameState.STATE_TUTORIAL_COLLIDING: //banging
					// Braking advances only once goal bit 6 is set and the current hint has
					// finished sliding in (message state 1).
					if (playerCar.isBraking() && ((m_tutorialGoalsReached & TUT_GOAL_BRAKE) != 0) && (m_tutorialMessageState == 1))
					{
						tutorialStateTransition((int)GameState.STATE_TUTORIAL_BOOSTING);
					}
					break;
				case (int)GameState.STATE_TUTORIAL_BOOSTING: //boosting
					// Both goal bits 0 and 1 are needed. tutorialGoalReached then starts a 1000 ms
					// hold, and the state changes only after that hold runs out.
					bool processFinished = ((m_tutorialGoalsReached & TUT_GOAL_STEER_LEFT) != 0) && ((m_tutorialGoalsReached & TUT_GOAL_STEER_RIGHT) != 0);
					if (processFinished)
					{
						tutorialGoalReached();
					}
					QuadEffectManager manager = m_engine.getQuadEffectManager(); 
					// Once the hint box has risen to its resting height, the steering animation
					// is started again whenever it is not already playing, and its three meshes
					// are shown. The drifting transition hides them again.
					if (((m_tutorialMessageYF >> 16) <= (m_engine.getHeight() - YSize))
						&& (!manager.isAnimating(QuadEffectManager.ANIM_TUTE_STEER)))
					{
						manager.playAnim(QuadEffectManager.ANIM_TUTE_STEER, AnimPlayerQuad.PLAY_RESTART);
						manager.setMeshVisible(QuadEffectManager.MESH_TUTE_STEER_1, true);
						manager.setMeshVisible(QuadEffectManager.MESH_TUTE_STEER_2, true);
						manager.setMeshVisible(QuadEffectManager.MESH_TUTE_STEER_3, true);
					}
					if (processFinished && m_tutorialStateTimer < 0)
					{
						tutorialStateTransition((int)GameState.STATE_TUTORIAL_DRIFTING);
					}
					m_engine.getQuadEffectManager().updateAnim(QuadEffectManager.ANIM_TUTE_STEER, timeStep);
					break;
				case (int)GameState.STATE_TUTORIAL_DRIFTING: //drifting
					if (m_tutorialStateTimer < 0)
					{
						// This runs after the 10000 ms drifting period. Opponents and cops are
						// switched on if bit 0 of the traffic flags is clear, and styling begins
						// only once no civilians are left.
						if ((m_trafficFlags & 1) == 0)
						{
							m_trafficFlags = (int)TrackEvent.TRAFFIC_FLAG_OPPONENTS_ACTIVE |
								(int)TrackEvent.TRAFFIC_FLAG_COPS_ACTIVE;
						}
						if (m_civilianCount == 0)
						{
							tutorialStateTransition((int)GameState.STATE_TUTORIAL_STYLING);
						}
					}
					break;
				case (int)GameState.STATE_TUTORIAL_STYLING: //styling
					bool processFinished2 = ((m_tutorialGoalsReached & TUT_GOAL_SPEEDBREAK) != 0);
					if (processFinished2)
					{
						tutorialGoalReached();
					}
					if (processFinished2 && m_tutorialStateTimer < 0)
					{
						tutorialStateTransition((int)GameState.STATE_TUTORIAL_BOOSTING2);
					}
					break;
				case (int)GameState.STATE_TUTORIAL_BOOSTING2: //boosting2
					if (m_tutorialStateTimer < 0)
					{
						tutorialStateTransition((int)GameState.STATE_SRP1);
					}
					break;
				case (int)GameState.STATE_SRP1: //srp1
					bool processFinished3 = ((m_tutorialGoalsReached & TUT_GOAL_DRIFT) != 0);
					if (processFinished3)
					{
						tutorialGoalReached();
					}
					if (processFinished3 && m_tutorialStateTimer < 0)
					{
						tutorialStateTransition((int)GameState.STATE_SRP2);
					}
					break;
				case (int)GameState.STATE_SRP2: //srp2
					bool processFinished4 = ((m_tutorialGoalsReached & TUT_GOAL_SLIPSTREAM) != 0);
					if (processFinished4)
					{
						tutorialGoalReached();
					}
					// Unlike the other goal states, this one has no hold. The state changes in the
					// same frame the special opponent is told to start dying.
					if (processFinished4)
					{
						tutorialStateTransition((int)GameState.STATE_SRP3);
					}
					break;
				case (int)GameState.STATE_SRP3: //srp3
					bool processFinished5 = ((m_tutorialGoalsReached & TUT_GOAL_NITRO) != 0);
					if (processFinished5)
					{
						tutorialGoalReached();
					}
					if (processFinished5 && m_tutorialStateTimer < 0)
					{
						tutorialStateTransition((int)GameState.STATE_YELLOW_LIGHT);
					}
					break;
				case (int)GameState.STATE_YELLOW_LIGHT: //yellowLight
					if (m_tutorialStateTimer < 0)
					{
						// When the timer runs out, the message is held in its slide-out state
						// every frame. The event finishes only once the box has fully left the
						// bottom of the screen, so the result and achievement are set after the
						// message is gone.
						m_tutorialMessageState = 2;
					}
					if (m_tutorialStateTimer < 0 && (m_tutorialMessageYF >> 16) >= m_engine.getHeight())
					{
						m_eventResult = (int)WinFlags.WIN_FLAG_EVENT_TIME_ALL_OPPONENTS_BEATEN;
						awardAchievement((int)Achievement.ACHIEVEMENT_TRACKTUTORIAL);
						endState();
					} //timer
					break; //.yellowlight
			} //switch
			updateTutorialMessage(timeStep);
		}
		/// <summary>
		/// Applies a state's reward for reaching its goal, usually a 1000 ms hold before moving on.
		/// updateTutorial calls this every frame while the goal bit is set. The
		/// m_tutorialStateGoalsReached guard makes it act once per state, so the hold timer is not
		/// reset each frame and can run out.
		/// </summary>
		private void tutorialGoalReached()
		{
			if (m_tutorialStateGoalsReached)
			{
				return;
			}
			switch (m_tutorialState)
			{
				case (int)GameState.STATE_TUTORIAL_BOOSTING: //boosting - stay boosting for a while
					m_tutorialStateTimer = 1000;
					break;
				case (int)GameState.STATE_TUTORIAL_STYLING: //styling - stay still for a while
					m_tutorialStateTimer = 1000;
					break;
				case (int)GameState.STATE_SRP1: //srp1 - stay still for a while
					m_tutorialStateTimer = 1000;
					break;
				case (int)GameState.STATE_SRP2: //srp2 - destroy special opponent
					m_tutorialEnemy.startDying();
					break;
				case (int)GameState.STATE_SRP3: //srp3 - stay boosting for a while
					m_tutorialStateTimer = 1000;
					break;
			} //switch
			m_tutorialStateGoalsReached = true;
		}
		private void tutorialStateTransition(int newState)
		{
			TrackObject playerCar = m_playerCar;
			// The flag is cleared first so the new state's goal can be acted on once.
			// m_tutorialState is assigned only at the end, after the message and timers for the
			// new state are set.
			m_tutorialStateGoalsReached = false;
			switch (newState)
			{
				case (int)GameState.STATE_TUTORIAL_INTRO:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_INTRO);
					// The boost gauge is filled to 100 (in 16.16) when entering the intro,
					// colliding and SRP3 states.
					m_boostGaugeLevelF = 100 << 16;
					m_tutorialStateTimer = 4000;
					break;
				case (int)GameState.STATE_TUTORIAL_COLLIDING:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_COLLIDING);
					m_boostGaugeLevelF = 100 << 16;
					break;
				case (int)GameState.STATE_TUTORIAL_BOOSTING:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_BOOSTING);
					break;
				case (int)GameState.STATE_TUTORIAL_DRIFTING:
					QuadEffectManager manager = m_engine.getQuadEffectManager();
					manager.playAnim(QuadEffectManager.ANIM_TUTE_STEER, AnimPlayerQuad.PLAY_RESTART);
					manager.setMeshVisible(QuadEffectManager.MESH_TUTE_STEER_1, false);
					manager.setMeshVisible(QuadEffectManager.MESH_TUTE_STEER_2, false);
					manager.setMeshVisible(QuadEffectManager.MESH_TUTE_STEER_3, false);
					// Only cops are active during drifting. The drifting case of updateTutorial
					// turns opponents back on once its 10000 ms runs out.
					m_trafficFlags = (int)TrackEvent.TRAFFIC_FLAG_COPS_ACTIVE;
					m_tutorialStateTimer = 10000;
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_DRIFTING);
					break;
				case (int)GameState.STATE_TUTORIAL_STYLING:
					m_trafficFlags = (int)TrackEvent.TRAFFIC_FLAG_OPPONENTS_ACTIVE |
						(int)TrackEvent.TRAFFIC_FLAG_COPS_ACTIVE;
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_STYLING_PROMPT);
					break;
				case (int)GameState.STATE_TUTORIAL_BOOSTING2:
					m_tutorialStateTimer = 4000;
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_BOOST_PROPERLY);
					break;
				case (int)GameState.STATE_SRP1:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_SRP1);
					break;
				case (int)GameState.STATE_SRP2:
					// The special opponent is spawned three units behind the player along the
					// spline, in the same lateral lane, using the current event's first opponent.
					m_tutorialEnemy = createObject((int)GameObjectType.OPPONENT_CAR,
							  m_engine.getCurrentEvent().opponentArray[0],
							  (playerCar.getSplineDistance() - (3 << 16)),
							  playerCar.getLateralPosF());
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_SRP2);
					break;
				case (int)GameState.STATE_SRP3:
					m_tutorialBoostUsed = false;
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_SRP3);
					m_boostGaugeLevelF = 100 << 16;
					break;
				case (int)GameState.STATE_YELLOW_LIGHT:
					m_tutorialStateTimer = 4000;
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_YELLOW_LIGHT);
					break;
			} //switch
			m_tutorialState = newState;
		}
		/// <summary>
		/// Re-queues the message that belongs to the current tutorial state. For any state not
		/// listed here it does nothing.
		/// </summary>
		private void setTutorialMessage()
		{
			switch (m_tutorialState)
			{
				case (int)GameState.STATE_TUTORIAL_INTRO:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_INTRO);
					return;
				case (int)GameState.STATE_TUTORIAL_BOOSTING:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_BOOSTING);
					return;
				case (int)GameState.STATE_TUTORIAL_DRIFTING:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_DRIFTING);
					return;
				case (int)GameState.STATE_TUTORIAL_STYLING:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_STYLING_PROMPT);
					return;
				case (int)GameState.STATE_SRP1:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_SRP1);
					return;
				case (int)GameState.STATE_SRP2:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_SRP2);
					return;
				case (int)GameState.STATE_SRP3:
					setTutorialMessage((int)TextString.TEXT_TUTORIAL_SRP3);
					return;
			} //switch     STATE_TUTORIAL_COLLIDING, STATE_TUTORIAL_BOOSTING2, STATE_YELLOW_LIGHT
		} //setTutorialMessage()
		/// <summary>
		/// Queues a message. If none is on screen (-1), it is wrapped at once and slides in from
		/// the box's current position. Otherwise the current box slides out first, and
		/// updateTutorialMessage wraps the queued one when the box is off screen.
		/// </summary>
		private void setTutorialMessage(int stringID)
		{
			m_tutorialMessageNext = stringID;
			if (m_tutorialMessage == -1)
			{
				wrapNextTutorialMessage();
			}
			else
			{
				m_tutorialMessageState = 2;
			}
		}
		private void wrapNextTutorialMessage()
		{
			// Text is wrapped into chunk 0 at the screen width less 8 pixels, 4 on each side.
			// getTutorialMessageHeight and renderTutorialMessage read that same chunk.
			int maxLineWidth = m_engine.getWidth() - (4 << 1);
			m_engine.wrapStringChunk(0, m_tutorialMessageNext, AppEngine.FONT_TUTORIAL, maxLineWidth);
			m_tutorialMessage = m_tutorialMessageNext;
			m_tutorialMessageNext = -1;
			m_tutorialMessageState = 0;
		}
		/// <summary>
		/// Moves the hint box by speed × time each frame. Sliding in stops at the resting top;
		/// sliding out stops at the screen bottom and then shows any queued message.
		/// </summary>
		private void updateTutorialMessage(int timeStep)
		{
			int dilatedTimeStep = timeStep << 6; //to counter effects of /64 in speed equation
			int YSize = getTutorialMessageHeight();
			// Messages slide in faster when entering BOOSTING2 and slide out faster while in
			// STYLING. Every other state uses TUTORIAL_MESSAGE_SPEED_F.
			int inSpeed = m_tutorialState == (int)GameState.STATE_TUTORIAL_BOOSTING2 ? (140 << 16) : TUTORIAL_MESSAGE_SPEED_F;
			int outSpeed = m_tutorialState == (int)GameState.STATE_TUTORIAL_STYLING ? (140 << 16) : TUTORIAL_MESSAGE_SPEED_F;
			switch (m_tutorialMessageState)
			{
				case 0: //sliding in
					m_tutorialMessageYF -= MathExt.Fmul(inSpeed, dilatedTimeStep);
					// This snaps to the resting top (height − YSize) instead of passing it. With a
					// 480-pixel screen and a 60-pixel box, the box stops at y = 420 and the state
					// becomes showing.
					if ((m_tutorialMessageYF >> 16) > (m_engine.getHeight() - YSize))
					{
						break;
					}
					m_tutorialMessageYF = (m_engine.getHeight() - YSize) << 16;
					m_tutorialMessageState = 1;
					break;
				case 1: //showing
					break;
				case 2: //sliding out
					m_tutorialMessageYF += MathExt.Fmul(outSpeed, dilatedTimeStep);
					if ((m_tutorialMessageYF >> 16) >= m_engine.getHeight())
					{
						m_tutorialMessageYF = (m_engine.getHeight() << 16);
						// A queued message is only wrapped while the game is running. Since the
						// box stays clamped at the bottom in the sliding-out state, the check
						// repeats each frame and the message appears once play resumes.
						if ((m_tutorialMessageNext != -1) && (m_state == STATE_MAIN))
						{
							wrapNextTutorialMessage();
						}
					}
					break;
			} //switch
		} //updateTutorialMessage()
		private int getTutorialMessageHeight()
		{
			// Height is wrapped lines × tutorial font line height plus 8 pixels of padding, never less
			// than TUTORIAL_MESSAGE_HEIGHT. For example, 3 lines of 20 pixels give 68.
			int YSizeChunk = (m_engine.getNumWrappedLinesChunk(0) * m_engine.getLineHeight(AppEngine.FONT_TUTORIAL)) + 8;
			int YSize = (YSizeChunk > TUTORIAL_MESSAGE_HEIGHT) ? YSizeChunk : TUTORIAL_MESSAGE_HEIGHT;
			return YSize;
		}
		private void renderTutorialMessage(Graphics g)
		{
			g.Begin();
			int YSize = getTutorialMessageHeight();
			// The box is a full-width fill in colour 0, with the wrapped text centred horizontally
			// and placed at the box's vertical middle.
			AnimationManager.setColor(g, 0);
			g.fillRect(0, m_tutorialMessageYF >> 16, m_engine.getWidth(), YSize);
			m_engine.drawWrappedStringChunk(0, g, AppEngine.FONT_TUTORIAL, m_engine.getHalfWidth(), (m_tutorialMessageYF >> 16) + (YSize >> 1), 18);
			g.End();
		}


		public void loadMainMenuImages()
		{
			loadGlobalMenuImages();
			// There is one icon per MAIN_MENU_ICONS entry, indexed by menu item ID, which
			// renderMainMenu looks up through menuItems[i].
			imgIcons = new midp.Image[MAIN_MENU_ICONS.Length];
			for (int i = 0; i < imgIcons.Length; i++)
			{
				imgIcons[i] = midp.Image.createImage(MAIN_MENU_ICONS[i]);
			}
		}

		/// <summary>
		/// Turns touches into menu selection, but only while the icons are not scrolling.
		/// </summary>
		public void processMainMenu(Scene.PointerEvent pointerEvent, int x, int y)
		{
			if (scrollState == 0)
			{
				if (pointerEvent == PointerEvent.POINTER_EVENT_RELEASED)
				{
					// Any release first clears the highlight, so lifting a finger outside every
					// button leaves nothing selected.
					itemSelected = -1;
				}
				int curPos = curX + START_X;
				for (int i = 0; i < menuItems.Count; i++)
				{
					// Each button's hit box is 106 pixels wide, centred on its position, and spans
					// y 163 to 237. Buttons are 122 pixels apart, so with curX at 0, item 0 is
					// centred at START_X and item 1 at START_X + 122.
					if (x >= curPos - 53 && x <= curPos + 53 && y >= 163 && y <= 237)
					{
						if (pointerEvent == Scene.PointerEvent.POINTER_EVENT_PRESSED
						|| pointerEvent == Scene.PointerEvent.POINTER_EVENT_DRAGGED)
						{
							// A press always plays the navigate sound. A drag plays it only when
							// the finger moves onto a different button.
							if (itemSelected != menuItems[i] || pointerEvent == Scene.PointerEvent.POINTER_EVENT_PRESSED)
							{
								itemSelected = menuItems[i];
								playSoundNavigate();
							}
						}
						else if (pointerEvent == Scene.PointerEvent.POINTER_EVENT_RELEASED)
						{
							// Releasing on a button records it and starts the scroll-out.
							// updateMainMenu opens the chosen screen once the scroll finishes.
							scrollState = 2;
							itemToProcess = menuItems[i];
							playSoundSelect();
							m_engine.playTransOutSound();
						}
					}
					curPos += 122;
				}
			}
		}

		/// <summary>
		/// Advances the button-tag animation and the icon scroll. The scroll moves a fixed 50
		/// pixels per frame regardless of timeStep.
		/// </summary>
		private void updateMainMenu(int timeStep)
		{
			QuadEffectManager manager = m_engine.getQuadEffectManager();
			manager.updateAnim(QuadEffectManager.ANIM_ICON_MENU_TEXT_BOX_WIDTH, timeStep);
			if (m_state == STATE_CHANGESCENE && m_engine.fadeColourReached())
			{
				m_engine.initTitle(176, 176);
				m_engine.getQuadEffectManager().setGroupVisible(QuadEffectManager.GROUP_MAIN_MENU_BUTTONTAG, false);
				m_engine.getQuadEffectManager().setGroupVisible(QuadEffectManager.GROUP_BTN_BACK, false);
				menuStateTransition(MENU_STATE_NONE);
			}
			if (scrollState == 1)
			{
				// Scroll-in raises curX by 50 per frame from a negative start until it reaches 0,
				// then input is accepted again.
				curX = midp.Math.min(50 + curX, 0);
				if (curX == 0)
				{
					scrollState = 0;
				}
			}
			if (scrollState == 2)
			{
				// Scroll-out lowers curX by 50 per frame down to −123 per icon. With 6 icons the
				// end is −738, reached from 0 in 15 frames.
				int end_pos = -123 * imgIcons.Length;
				curX = midp.Math.max(curX - 50, end_pos);
				if (curX == end_pos)
				{
					scrollState = 0;
					m_engine.initTitle(176, 176);
					m_engine.getQuadEffectManager().setGroupVisible(QuadEffectManager.GROUP_MAIN_MENU_BUTTONTAG, false);
					m_engine.getQuadEffectManager().setGroupVisible(QuadEffectManager.GROUP_BTN_BACK, false);
					switch (itemToProcess)
					{
						// An item of −1 returns to menu state 0. Options clears the icon menu with
						// false, while the other screens clear it with true.
						case -1:
							m_menuNextState = MENU_STATE_NONE;
							m_engine.clearIconMenu(true);
							menuStateTransition(m_menuNextState);
							break;
						case 0:	// Restart
							m_menuNextState = MENU_STATE_CONFIRMRESTART;
							m_engine.clearIconMenu(true);
							menuStateTransition(m_menuNextState);
							break;
						case 1: // Exit
							m_menuNextState = MENU_STATE_CONFIRMEXIT;
							m_engine.clearIconMenu(true);
							menuStateTransition(m_menuNextState);
							break;
						case 2: // Options
							m_menuNextState = MENU_STATE_OPTIONS;
							m_engine.clearIconMenu(false);
							menuStateTransition(m_menuNextState);
							break;
						case 3: // Help
							m_menuNextState = MENU_STATE_HELP;
							m_engine.clearIconMenu(true);
							menuStateTransition(m_menuNextState);
							break;
						case 4: // Achievements
							// Achievements and leaderboards set m_menuState directly and
							// initialise their own menus, instead of going through
							// menuStateTransition.
							m_menuState = MENU_STATE_ACHIEVEMENTS;
							initAchievementsMenu();
							break;
						case 5:	// Leaderboards
							m_menuState = MENU_STATE_LEADERBOARDS;
							initLeaderBoardsMenu();
							break;
					}
				}
			}
		}

		private void renderMainMenu(midp.Graphics g)
		{
			// Quad effects are drawn before g.Begin, so buttons, labels and icons appear on top of
			// them.
			m_engine.getQuadEffectManager().render(g);
			g.Begin();
			m_engine.renderTitle(g);
			if (menuItems != null)
			{
				int curPos = curX + START_X;
				for (int i = 0; i < menuItems.Count; i++)
				{
					if (menuItems[i] == itemSelected)
						g.drawImage(Scene.imgButtonOn, curPos, 200, 18);
					else
						g.drawImage(Scene.imgButtonOff, curPos, 200, 18);
					if (menuItems[i] == itemSelected)
					{
						// The highlighted button's label is built from imgLabel's thirds to span
						// wid (2/9 of the screen width). Its left third is drawn first, then its
						// middle third is repeated under a moving clip, then its right third, so
						// the label stretches without scaling the image.
						int wid = 2 * m_engine.getWidth() / 9;
						int labelThirdWidth = imgLabel.getWidth() / 3;
						int labelLeft = curPos - ((wid) >> 1) - ((labelThirdWidth) >> 1);
						int sliceX = labelLeft;
						g.setClip(labelLeft, 0, labelThirdWidth, m_engine.getHeight());
						g.drawImage(imgLabel, labelLeft, 125 - imgArrow.getHeight() - 2, 17);
						sliceX += labelThirdWidth;
						while (sliceX < labelLeft + wid)
						{
							g.setClip(sliceX, 0, labelThirdWidth, m_engine.getHeight());
							g.drawImage(imgLabel, sliceX - labelThirdWidth, 125 - imgArrow.getHeight() - 2, 17);
							sliceX += labelThirdWidth;
						} // while sliceX
						g.setClip(sliceX, 0, labelThirdWidth, m_engine.getHeight());
						g.drawImage(imgLabel, sliceX - labelThirdWidth * 2, 125 - imgArrow.getHeight() - 2, 17);
						// The clip is reset before the arrow and caption are drawn, and again
						// after the loop, so nothing drawn later stays clipped.
						g.setClip(0, 0, m_engine.getWidth(), m_engine.getHeight());
						g.drawImage(imgArrow, curPos, 159, 34);
						m_engine.drawString(g, MAIN_MENU_STRINGS[menuItems[i]], AppEngine.FONT_TUTORIAL, curPos, 120, 66);
					}
					g.drawImage(imgIcons[menuItems[i]], curPos, 200, 18);
					curPos += 122;
				}
				g.setClip(0, 0, m_engine.getWidth(), m_engine.getHeight());
			}
			g.End();
		}

		public TrackObject getFocusTarget()
		{
			return m_zoomFocus;
		}
	}//Scene Game
}
