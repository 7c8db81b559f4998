/*
 * Handles front-end menu input and the car statistics panel for the menu scene. Back, left and
 * right presses and yes/no answers are routed by m_state or m_confirmType, and most branches end
 * by calling stateTransitionOut or stateTransitionFade to move to another menu state. Confirmed
 * purchases and sales go through m_engine and are saved with saveRMSGameData; some then refresh
 * the cash string, the stat bars or both. The stat panel is a small fade state machine held in
 * m_carStatsState: initCarStats or initCarUpgradeStats start a fade in, clearCarStats starts a
 * fade out, and updateCarStats must run each frame to advance it and place the bars. The remaining
 * methods build the main menu icon list, the owned car list, the map screen and the leaderboard
 * when their states are entered.
 */
using System;

using common;


namespace nf9_xna
{
	// *****************************************************************************
	// SceneMenu.KeysAndCarStats.cs
	// Description: controls the rendering and updating of the Frontend
	// *****************************************************************************
	public partial class SceneMenu : Scene
	{

		/// <summary>
		/// Maps the back action to the parent of the current menu state; states without a case
		/// ignore it. Tuner-shop preview states first restore the garage model and its reflection
		/// from the saved car data, so a preview that was not bought is dropped before leaving.
		/// </summary>
		private void processMenuBack()
		{
			// The quad effect manager is fetched up front, but only the two map cases use it.
			QuadEffectManager E = m_engine.getQuadEffectManager();

			switch (m_state) {
			case STATE_OPTIONS: {
				stateTransitionOut(STATE_MAIN_MENU);
				break;
			}
			case STATE_OPTIONS_SOUND: {
				stateTransitionOut(STATE_OPTIONS);
				break;
			}
			case STATE_MULTIPLAYER_CARSELECT: {
				stateTransitionOut(STATE_MAIN_MENU);
				break;
			}
			/// Main Garage State
			case STATE_CAREER_GARAGE: {
				stateTransitionOut(STATE_MAIN_MENU);
				break;
			}
			case STATE_INITIAL_BUY_CAR:
			case STATE_CAREER_BUY_CAR: {
				// Back is acted on only when no transition is pending, that is when the next state
				// still equals the current one. From the initial car purchase the game is flagged
				// to exit instead of returning to the garage.
				if (m_nextState == m_state) {
					if (m_state == STATE_INITIAL_BUY_CAR) {
						Game1.exitGame = true;
					} else {
						stateTransitionFade(STATE_CAREER_GARAGE);
					}
				}
				break;
			}
			/// Select New Car
			case STATE_CAREER_SELL_CAR:
			case STATE_CAREER_CHOOSE_CAR: {
				stateTransitionOut(STATE_CAREER_GARAGE);
				break;
			}

			/// View Car Stats
			case STATE_CAREER_VIEW_CAR: {
				// Undoes the view-car camera move: when the camera is heading for a fixed point it
				// returns to m_lastFixedCamera, otherwise it rotates back between the stored
				// heights at DEFAULT_CAMERA_DIST. The state then returns to whichever state opened
				// the view.
				if (m_camNextState == CameraState.CAM_STATE_FIXED) {
					cameraMoveToFixedPoint(m_lastFixedCamera, false);
				} else {
					cameraRotate(
						false, m_cameraRotateFromHeight, m_cameraRotateToHeight, DEFAULT_CAMERA_DIST
					);
				}
				stateTransitionOut((byte) m_prevState);
				break;
			}
			case STATE_CAREER_TUNERSHOP: {
				stateTransitionOut(STATE_CAREER_GARAGE);
				break;
			}
			/// Tunershop Main Menu
			case STATE_CAREER_TUNERSHOP_TYPEMENU: {
				stateTransitionOut(STATE_CAREER_TUNERSHOP);
				break;
			}
			/// Tunershop Performance Upgrade Menu
			case STATE_CAREER_TUNERSHOP_PERFORMANCE: {
				stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
				break;
			}
			case STATE_CAREER_TUNERSHOP_BODYKIT: {
				// Resets both body kit visibility and suspension height from the saved car data,
				// each on the model and on its reflection.
				bool curBodyKit = m_engine.rmsGetCurrentCarBodyKit();
				m_carGarage.getCarModel().setVisibilityBodykit(curBodyKit);
				m_carGarage.getCarModelReflection().setVisibilityBodykit(curBodyKit);
				int curSusHeight = m_engine.rmsGetCurrentCarSusHeight();
				m_carGarage.getCarModel().setChassisYF(curSusHeight);
				m_carGarage.getCarModelReflection().setChassisYF(curSusHeight);
				stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
				break;
			}
			case STATE_CAREER_TUNERSHOP_PAINT: {
				m_carGarage.getCarModel().setCarColor(m_engine.rmsGetCurrentCarColor());
				m_carGarage.getCarModelReflection().setCarColor(m_engine.rmsGetCurrentCarColor());
				stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
				break;
			}
			case STATE_CAREER_TUNERSHOP_SPOILER: {
				// The spoiler is reloaded at the level currently owned in the style group, with
				// AppEngine.ACC_VIS_SPOILER as the group index.
				int curSpoiLevel = m_engine.getTunershopCurrentGroupLevel(
					TUNERSHOP_GROUP_STYLE, AppEngine.ACC_VIS_SPOILER
				);
				m_carGarage.getCarModel().loadSpoiler(curSpoiLevel);
				m_carGarage.getCarModelReflection().loadSpoiler(curSpoiLevel);
				stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
				break;
			}
			case STATE_CAREER_TUNERSHOP_SUSHEIGHT: {
				m_carGarage.getCarModel().setChassisYF(m_engine.rmsGetCurrentCarSusHeight());
				m_carGarage.getCarModelReflection().setChassisYF(m_engine.rmsGetCurrentCarSusHeight());
				stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
				break;
			}
			case STATE_CAREER_TUNERSHOP_VINYLS: {
				int curVinyl = m_engine.getTunershopCurrentGroupLevel(
					TUNERSHOP_GROUP_STYLE, TUNERSHOP_GROUP_STYLE_VINYLS
				);
				m_carGarage.getCarModel().setVinyls(curVinyl);
				m_carGarage.getCarModelReflection().setVinyls(curVinyl);
				stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
				break;
			}
			case STATE_CAREER_TUNERSHOP_WHEELS: {
				m_carGarage.getCarModel().loadWheels(m_engine.rmsGetCurrentCarWheelIndex());
				m_carGarage.getCarModelReflection().loadWheels(m_engine.rmsGetCurrentCarWheelIndex());
				stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
				break;
			}

			/// Race Map Sector Select
			case STATE_CAREER_SECTORSELECT: {
				// Back is accepted only in the active phase, so a press during a transition
				// out cannot start a second transition.
				if (m_statePhase == STATE_PHASE_ACTIVE) {
					// Plays the map-to-menu transition backwards from its start before leaving for
					// the main menu.
					E.playAnimReverse(ANIM_MAP_TRANS_MENU, AnimPlayerQuad.PLAY_RESTART);
					stateTransitionOut(STATE_MAIN_MENU);
				}
				break;
			}
			/// Race Map Event Select
			case STATE_CAREER_EVENTSELECT: {
				if (m_statePhase == STATE_PHASE_ACTIVE) {
					// For the bonus boss sector back goes straight to the main menu. Otherwise the
					// state returns to sector select and the sector-out animation is snapped to
					// its last frame; initSectorSelect then plays that animation in reverse
					// because the previous state was event select.
					Sector currentSector = m_engine.getCurrentSector();
					E.playAnimReverse(currentSector.mapTransEventInAnim, AnimPlayerQuad.PLAY_RESTART);
					if (m_engine.getCurrentRaceSectorIndex() == SECTOR_BONUS_BOSS) {
						stateTransitionOut(STATE_MAIN_MENU);
					} else {
						stateTransitionOut(STATE_CAREER_SECTORSELECT);
						E.getAnimPlayer(currentSector.mapTransSectorOutAnim).snapToFrame(
							E.getAnimLastFrameIndex(currentSector.mapTransSectorOutAnim)
						);
					}
				}
				break;
			}

			case STATE_HELP: {
				stateTransitionOut(STATE_MAIN_MENU);
				break;
			}
			case STATE_ABOUT: {
				stateTransitionOut(STATE_OPTIONS);
				break;
			}

			/// About Menu
			case STATE_ABOUT_MENU: {
				stateTransitionOut(STATE_OPTIONS);
				break;
			}

			case STATE_LEADERBOARDS:
			case STATE_ACHIEVEMENTS: {
				stateTransitionOut(STATE_MAIN_MENU);
				break;
			}

			/// Block Interrupts
			case STATE_MAIN_MENU:
			case STATE_ABOUT_BROWSER:
			case STATE_EXITGAME:

			/// Multiplayer
			case STATE_MULTIPLAYER_WAIT:
			{
				// Main menu, about browser, exit game and multiplayer wait ignore back, and the
				// default case does the same for every unlisted state.
				break;
			}

			/// Menu Default
			default: {
				break;
			}
			}
		}

		/// <summary>
		/// Selects the previous car in m_menuCarChoose and refreshes the price, stat bars and
		/// garage model for it. The navigate sound plays in every state, even those with no case.
		/// The select button is enabled only when the new car is unlocked and
		/// m_noMoreCarsToPurchase is false.
		/// </summary>
		private void processMenuLeft()
		{
			playSoundNavigate();

			switch (m_state) {
			case STATE_INITIAL_BUY_CAR:
			case STATE_CAREER_BUY_CAR:
			case STATE_CAREER_SELL_CAR:
			case STATE_CAREER_CHOOSE_CAR:
			case STATE_MULTIPLAYER_CARSELECT: {
				AppEngine.menuSelectPrev(m_menuCarChoose);
				int carIndex = AppEngine.menuGetSelectedItem(m_menuCarChoose);
				setCarPrice((byte) carIndex);
				setCarStatsCar(carIndex);
				// Direction 1 is passed here and -1 in processMenuRight, so the garage car switch
				// follows the direction of the menu move.
				m_carGarage.switchCar(carIndex, 1);

				bool isCarUnlocked = m_engine.isCarUnlocked(carIndex) 
				                     && !m_noMoreCarsToPurchase;
				m_engine.enableCarSelectButton(isCarUnlocked);

				break;
			}
			}
		}

		/// <summary>
		/// Mirror of processMenuLeft that moves to the next car and passes -1 as the garage switch
		/// direction.
		/// </summary>
		private void processMenuRight()
		{
			playSoundNavigate();

			switch (m_state) {
			case STATE_INITIAL_BUY_CAR:
			case STATE_CAREER_BUY_CAR:
			case STATE_CAREER_SELL_CAR:
			case STATE_CAREER_CHOOSE_CAR:
			case STATE_MULTIPLAYER_CARSELECT: {
				AppEngine.menuSelectNext(m_menuCarChoose);
				int carIndex = AppEngine.menuGetSelectedItem(m_menuCarChoose);
				setCarPrice((byte) carIndex);
				setCarStatsCar(carIndex);
				m_carGarage.switchCar(carIndex, -1);

				bool isCarUnlocked = m_engine.isCarUnlocked(carIndex) 
				                     && !m_noMoreCarsToPurchase;
				m_engine.enableCarSelectButton(isCarUnlocked);

				break;
			}
			}
		}

		/// <summary>
		/// Applies a yes/no answer to the dialog named by m_confirmType. Nothing happens unless
		/// responded is true; after any answer the confirm type returns to CONFIRM_DEFAULT and the
		/// soft keys are rebuilt. Most cases act only on yes, while the trial exit, lose-progress
		/// and tracking dialogs also act on no.
		/// </summary>
		private void processActionConfirm(bool responded, bool positive)
		{
			/// only consider a Y/N response if we are currently in confirm mode
			if (responded) {
				switch (m_confirmType) {
				case CONFIRM_NEWCAREER: {
					if (positive) {
						stateTransitionFade(STATE_NEW_CAREER_TRANSITION);
					}
					break;
				}
				// On yes the unfinished race is continued as a career or a trial race depending on
				// the current race type; on no the menu returns to the main menu.
				case CONFIRM_EXIT_GAME_TRIAL: {
					if (positive) {
						if (m_engine.isCurrentRaceCareer()) {
							startRace(RACE_LOAD_CAREER_CONTINUE, true);
						} else { /// uncompleted trial
							startRace(RACE_LOAD_TRIAL_CONTINUE, true);
						}
					} else {
						stateTransitionOut(STATE_MAIN_MENU);
					}
					break;
				}
				case CONFIRM_PURCHASE: {
					if (positive) {
						// Buys the next level of the selected upgrade group for the active car.
						// The level is the owned level plus TUNERSHOP_UPGRADE_INCREMENT, so with
						// an increment of 1 a car at level 2 buys level 3. Stat bars and cash are
						// refreshed afterwards, and unlike the style purchases this case stays in
						// the current menu.
						int carIndex = m_engine.rmsGetActiveCarIndex();
						UpgradeType upgrade = m_engine.getTunershopType(m_tunershopUpgradeType);
						int groupIndex = AppEngine.menuGetSelection(upgrade.menu);
						UpgradeGroup group = upgrade.groupArray[groupIndex];
						byte nextLevel = (byte) (group.carLevelArray[carIndex] + TUNERSHOP_UPGRADE_INCREMENT);
						playTunershopPurchaseSfx(group.sfxPurchase);
						m_engine.purchaseCareerTunerAccessory(
							carIndex, m_tunershopUpgradeType, groupIndex, (sbyte) nextLevel
						);
						m_engine.saveRMSGameData();
						setCarStatsCar(m_engine.rmsGetActiveCarIndex());
						setPlayerCashString();
					}
					break;
				}
				case CONFIRM_PURCHASE_BODYKIT: {
					if (positive) {
						/// purchase the body kit
						int carIndex = m_engine.rmsGetActiveCarIndex();
						// The body kit is bought at the fixed level TUNERSHOP_LEVEL_BODYKIT rather
						// than at a level read from the menu.
						m_engine.purchaseCareerTunerAccessory(
							carIndex, TUNERSHOP_GROUP_STYLE, TUNERSHOP_GROUP_STYLE_BODYKIT, TUNERSHOP_LEVEL_BODYKIT
						);
						playTunershopPurchaseSfx(
							m_engine.getTunershopGroup(TUNERSHOP_GROUP_STYLE, TUNERSHOP_GROUP_STYLE_BODYKIT).sfxPurchase
						);

						/// ensure current suspension height is within new minimum suspension height
						int newMin = m_engine.getCarChassisYMinF(carIndex, true);
						// The limits are read with the flag true here, after the kit is bought,
						// and with false in CONFIRM_REMOVE_BODYKIT after it is sold.
						int newMax = m_engine.getCarChassisYMaxF(carIndex, true);
						int curSusHeight = m_engine.rmsGetCurrentCarSusHeight();
						// Clamps the saved height into the new range: with limits 10 and 20 a
						// height of 5 becomes 10, 25 becomes 20 and 15 is kept. The clamped value
						// is applied to model and reflection and stored before saving.
						curSusHeight = midp.Math.max(newMin, midp.Math.min(newMax, curSusHeight));
						m_carGarage.getCarModel().setChassisYF(curSusHeight);
						m_carGarage.getCarModelReflection().setChassisYF(curSusHeight);
						m_engine.rmsSetCurrentCarSusHeight(curSusHeight);
						m_engine.saveRMSGameData();

						stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
					}
					break;
				}
				case CONFIRM_PURCHASE_COLOR: {
					if (positive) {
						/// purchase the color change
						int carIndex = m_engine.rmsGetActiveCarIndex();
						playTunershopPurchaseSfx(
							m_engine.getTunershopGroup(TUNERSHOP_GROUP_STYLE, TUNERSHOP_GROUP_STYLE_COLOR).sfxPurchase
						);
						// The colour chosen in the paint menu, held in m_tunershopLastValue,
						// becomes the saved car colour; the purchase itself records
						// TUNERSHOP_LEVEL_NONE as its level.
						m_engine.purchaseCareerTunerAccessory(
							carIndex, TUNERSHOP_GROUP_STYLE, TUNERSHOP_GROUP_STYLE_COLOR, TUNERSHOP_LEVEL_NONE
						);
						setPlayerCashString();
						m_engine.rmsSetCurrentCarColor(m_tunershopLastValue);
						m_engine.saveRMSGameData();

						stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
					}
					break;
				}
				case CONFIRM_PURCHASE_SUSHEIGHT: {
					if (positive) {
						int carIndex = m_engine.rmsGetActiveCarIndex();
						playTunershopPurchaseSfx(
							m_engine.getTunershopGroup(TUNERSHOP_GROUP_STYLE, TUNERSHOP_GROUP_STYLE_SUSHEIGHT).sfxPurchase
						);
						m_engine.purchaseCareerTunerAccessory(
							carIndex, TUNERSHOP_GROUP_STYLE, TUNERSHOP_GROUP_STYLE_SUSHEIGHT, TUNERSHOP_LEVEL_NONE
						);
						setPlayerCashString();
						// As with paint, the purchase records no level and the previewed height in
						// m_tunershopLastValue becomes the saved suspension height.
						m_engine.rmsSetCurrentCarSusHeight(m_tunershopLastValue);
						m_engine.saveRMSGameData();

						stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
					}
					break;
				}
				case CONFIRM_PURCHASE_SPOILER: {
					if (positive) {
						// The spoiler purchase takes its group index from the style menu selection
						// and records m_tunershopLastValue as the owned level.
						int carIndex = m_engine.rmsGetActiveCarIndex();
						UpgradeType upgrade = m_engine.getTunershopType(TUNERSHOP_GROUP_STYLE);
						int groupIndex = AppEngine.menuGetSelection(upgrade.menu);
						UpgradeGroup group = upgrade.groupArray[groupIndex];
						playTunershopPurchaseSfx(group.sfxPurchase);
						m_engine.purchaseCareerTunerAccessory(
							carIndex, TUNERSHOP_GROUP_STYLE, groupIndex, (sbyte) m_tunershopLastValue
						);
						setPlayerCashString();
						m_engine.saveRMSGameData();

						stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
					}
					break;
				}
				case CONFIRM_EXIT_GAME_SAFE: {
					if (positive) {
						// The game media group is muted before the fade and the move to the exit
						// state.
						m_engine.getMediaManager().setGroupVolume(MediaManager.GROUP_GAME, 0);
						m_engine.startFadeOut();
						stateTransitionOut(STATE_EXITGAME);
					}
					break;
				}
				case CONFIRM_PURCHASE_CAR: 
				case CONFIRM_PURCHASE_INSUFFICIENT: {
					if (positive) {
						// Purchase and insufficient-funds confirmations share this path: the car
						// selected in m_menuCarBuy is bought, made active and saved, and the
						// garage car drives out. Only the destination differs, the garage for
						// CONFIRM_PURCHASE_CAR and the safehouse intro for the other.
						int carIndex = AppEngine.menuGetSelectedItem(m_menuCarBuy);
						m_engine.purchaseCareerCar((sbyte) carIndex);
						m_engine.rmsSetActiveCarIndex((sbyte) carIndex);
						m_engine.saveRMSGameData();
						setPlayerCashString();
						m_engine.startFadeOut();
						m_carSelectOwned = true;
						m_carGarage.driveOut();

						MediaManager mm = m_engine.getMediaManager();
						mm.playMedia(MediaManager.GROUP_MENU, 22, 100);

						if (m_confirmType == CONFIRM_PURCHASE_CAR) {
							stateTransitionOut(STATE_CAREER_GARAGE);
						} else {
							stateTransitionOut(STATE_SAFEHOUSE_INTRO);
						}
					}
					break;
				}
				case CONFIRM_SELLCAR: {
					if (positive) {
						// Selling moves the car menu selection back one entry. When the sold car
						// is the active one, the entry now selected becomes active; with owned
						// cars 3, 5 and 7 and car 5 selected and active, car 3 becomes active.
						// Otherwise the active car is unchanged.
						int sellCarIndex = AppEngine.menuGetSelectedItem(m_menuCarSelect);
						AppEngine.menuSelectPrev(m_menuCarSelect);
						int newActiveIndex = m_engine.rmsGetActiveCarIndex();

						if (sellCarIndex == newActiveIndex) {
							newActiveIndex = AppEngine.menuGetSelectedItem(m_menuCarSelect);
						}

						m_engine.sellCareerCar((sbyte) sellCarIndex);
						m_engine.rmsSetActiveCarIndex((sbyte) newActiveIndex);
						m_engine.saveRMSGameData();
						setPlayerCashString();

						m_carSelectOwned = true;
						m_carGarage.driveOut();

						stateTransitionOut(STATE_CAREER_GARAGE);
					}
					break;
				}
				case CONFIRM_LOSE_PROGRESS: {
					if (positive) {
						// Yes resumes the race in progress; no clears the saved in-progress flag,
						// saves, and returns to the main menu.
						startRace();
					} else {
						m_engine.rmsSetRaceInProgress(false);
						m_engine.saveRMSGameData();
						stateTransitionOut(STATE_MAIN_MENU);
					}
					break;
				}
				case CONFIRM_REMOVE_BODYKIT: {
					if (positive) {
						/// remove the body kit
						m_engine.sellBodyKit();

						/// ensure current suspension height is within new minimum suspension height
						int carIndex = m_engine.rmsGetActiveCarIndex();
						// After the kit is sold the limits are read with the flag false, and the
						// height is clamped the same way as in the body kit purchase.
						int newMin = m_engine.getCarChassisYMinF(carIndex, false);
						int newMax = m_engine.getCarChassisYMaxF(carIndex, false);
						int curSusHeight = m_engine.rmsGetCurrentCarSusHeight();
						curSusHeight = midp.Math.max(newMin, midp.Math.min(newMax, curSusHeight));
						m_carGarage.getCarModel().setChassisYF(curSusHeight);
						m_carGarage.getCarModelReflection().setChassisYF(curSusHeight);
						m_engine.rmsSetCurrentCarSusHeight(curSusHeight);
						m_engine.saveRMSGameData();

						stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
					}
					break;
				}
				case CONFIRM_REPLAY_RACE: {
					if (positive) {
						startRace(AppEngine.RACE_TYPE_CAREER, false);
						m_engine.setSoftKeys(0, 0);
						m_engine.startFadeOut();
					}
					break;
				}
				case CONFIRM_PLAYTUTORIAL: {
					if (positive) {
						startRace(AppEngine.RACE_TYPE_TUTORIAL, false);
					}
					break;
				}
				case CONFIRM_SELL_CAR_AND_BUY_CAR: {
					if (positive) {
						// The active car is sold before the selected one is bought, and the new
						// car is made active and stored with a single save.
						int buyCarIndex = AppEngine.menuGetSelectedItem(m_menuCarBuy);
						int sellCarIndex = m_engine.rmsGetActiveCarIndex();
						m_engine.sellCareerCar((sbyte) sellCarIndex);
						m_engine.purchaseCareerCar((sbyte) buyCarIndex);
						m_engine.rmsSetActiveCarIndex((sbyte) buyCarIndex);
						m_engine.saveRMSGameData();

						m_engine.startFadeOut();
						m_carSelectOwned = true;
						m_carGarage.driveOut();
						stateTransitionFade(STATE_CAREER_GARAGE);
					}
					break;
				}
				case CONFIRM_TRACKING: {
					// Yes toggles tracking; either answer reloads the about text, and the state
					// fades back to the about menu in both cases.
					if (responded) {
						if (positive) {
							m_engine.setTrackingEnabled(!m_engine.getTrackingEnabled());
						}
						m_engine.initWindowMultiPageText(IStringConstants.STRING_ABOUT, IStringConstants.STRING_NULL, IStringConstants.STRING_NULL);
					}
					stateTransitionFade(STATE_ABOUT_MENU);
					break;
				}
				}

				/// restore to non-confirm mode
				m_confirmType = CONFIRM_DEFAULT;
				setupSoftkeys();
			}
		}

		/// <summary>
		/// Forwards a pointer release to the engine's dialog window only while a confirmation is
		/// pending; otherwise the release is ignored here.
		/// </summary>
		private void processPointerReleaseConfirm(int x, int y, int pointerNum)
		{
			if (!waitingForConfirm()) {
				return;
			}

			m_engine.windowPointerReleased(x, y);
		}

		/// <summary>
		/// Plays the shared menu purchase sound at once and stores the group-specific sound index,
		/// setting m_tunershopPurchaseSfxTime to PURCHASE_SFX_DELAY.
		/// </summary>
		private void playTunershopPurchaseSfx(int upgradeSpecificSfx)
		{
			m_tunershopPurchaseSfxIndex = upgradeSpecificSfx;
			m_tunershopPurchaseSfxTime = PURCHASE_SFX_DELAY;
            m_engine.getMediaManager().playMedia(MediaManager.GROUP_MENU, 22, 100);
		}

		/// <summary>
		/// Reports whether the current menu allows free camera look. The listed menu, options,
		/// garage and tuner-shop states allow it whenever no transition is running; the buy states
		/// also require the car selected in m_menuCarBuy to be unlocked; every other state returns
		/// false.
		/// </summary>
		private bool isInFreeLookMenu()
		{
			switch (m_state) {
			case STATE_MAIN_MENU:
			case STATE_OPTIONS:
			case STATE_OPTIONS_SOUND:
			case STATE_CAREER_GARAGE:
			case STATE_CAREER_SELL_CAR:
			case STATE_CAREER_CHOOSE_CAR:
			case STATE_CAREER_TUNERSHOP:
			case STATE_CAREER_TUNERSHOP_TYPEMENU:
			case STATE_CAREER_TUNERSHOP_PERFORMANCE:
			case STATE_CAREER_TUNERSHOP_BODYKIT:
			case STATE_CAREER_TUNERSHOP_PAINT:
			case STATE_CAREER_TUNERSHOP_SPOILER:
			case STATE_CAREER_TUNERSHOP_SUSHEIGHT:
			case STATE_CAREER_TUNERSHOP_VINYLS:
			case STATE_CAREER_TUNERSHOP_WHEELS: {
				return !inStateTransition();
			}
			case STATE_INITIAL_BUY_CAR:
			case STATE_CAREER_BUY_CAR: {
				bool transitioning = inStateTransition();
				int carIndex = AppEngine.menuGetSelectedItem(m_menuCarBuy);
				bool carUnlocked = m_engine.isCarUnlocked(carIndex);
				return !transitioning && carUnlocked;
			}
			default: {
				return false;
			}
			}
		}

		/// <summary>
		/// Sets the four stat bars of each performance group for carIndex by snapping bar
		/// animations to computed times. Each stat gets a stock value, a value with the car's
		/// current upgrades, a value at the maximum upgrade and, only for the group focused in the
		/// performance menu, a value after buying one more level; that last bar stays at 0
		/// otherwise. The bar set is taken from CAR_STAT_BAR_ANIMS for m_carStatsTypeIndex.
		/// </summary>
		private void setCarStatsCar(int carIndex)
		{
			QuadEffectManager E = m_engine.getQuadEffectManager();

			UpgradeType performanceUpgrade = m_engine.getTunershopType(TUNERSHOP_GROUP_PERFORMANCE);
			int performanceUpgrades = performanceUpgrade.groupArray.Length;

			/// Get the next step adjustment
			int focusedPerformanceIndex = -1;
			int nextPerformanceAdjustment = 0;
			// Outside the performance menu focusedPerformanceIndex stays -1, which matches no
			// stat. The next level is capped at the item count: with 3 items, an increment of 1
			// and the car at level 3, min(3, 4) keeps it at 3.
			if (m_state == STATE_CAREER_TUNERSHOP_PERFORMANCE) {
				focusedPerformanceIndex = AppEngine.menuGetSelection(performanceUpgrade.menu);
				int numLevels = performanceUpgrade.groupArray[focusedPerformanceIndex].itemArray.Length;
				int maxCarLevel = m_engine.getCarAccessoryLevel(carIndex, TUNERSHOP_GROUP_PERFORMANCE, focusedPerformanceIndex);
				int nextLevel = midp.Math.min(numLevels, maxCarLevel + TUNERSHOP_UPGRADE_INCREMENT);
				nextPerformanceAdjustment = m_engine.getUpgradeAdjustment(focusedPerformanceIndex, nextLevel);
			}

			// The loop index serves both as the upgrade group index and as the CAR_STAT_*
			// selector, so a group with no matching case leaves all four values at 0.
			for (int i = 0; i < performanceUpgrades; i++) {
				int curSection = 0;
				int nextSection = 0;
				int futureSection = 0;
				int baseSection = 0;
				int carAdjustment = m_engine.getCareerAccessoryAdjustment(i, carIndex);
				int maxAdjustment = m_engine.getMaxCareerAccessoryAdjustment(i);
				switch (i) {
				case CAR_STAT_SPEED: {
					// Top speed is the maximum speed of the last gear, so a car with 5 gears uses
					// gear index 4.
					int topGear = m_engine.getCarNumGears(carIndex) - 1;
					int topSpeed = m_engine.getCarGearMaxSpeed(carIndex, (sbyte) topGear);
					curSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_TOP_SPEED, UPGRADE_MAX_VALUE_TOP_SPEED, topSpeed);
					// Each raw stat is scaled with MathExt.Fmul by the car's current adjustment,
					// the next-level adjustment and the maximum adjustment, and each result goes
					// through MathExt.linearstepF with that stat's min and max constants.
					int futureTopSpeed = MathExt.Fmul(topSpeed, carAdjustment);
					nextSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_TOP_SPEED, UPGRADE_MAX_VALUE_TOP_SPEED, futureTopSpeed);
					if (focusedPerformanceIndex == CAR_STAT_SPEED) {
						int nextTopSpeed = MathExt.Fmul(topSpeed, nextPerformanceAdjustment);
						futureSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_TOP_SPEED, UPGRADE_MAX_VALUE_TOP_SPEED, nextTopSpeed);
					}
					int topUpgradeSpeed = MathExt.Fmul(topSpeed, maxAdjustment);
					baseSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_TOP_SPEED, UPGRADE_MAX_VALUE_TOP_SPEED, topUpgradeSpeed);
					break;
				}
				case CAR_STAT_ACCELERATION: {
					// Acceleration is read from gear 0 only.
					int topAccel = m_engine.getCarGearAccel(carIndex, 0);
					curSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_ACCELERATION, UPGRADE_MAX_VALUE_ACCELERATION, topAccel);
					int futureAccel = MathExt.Fmul(topAccel, carAdjustment);
					nextSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_ACCELERATION, UPGRADE_MAX_VALUE_ACCELERATION, futureAccel);
					if (focusedPerformanceIndex == CAR_STAT_ACCELERATION) {
						int nextAccel = MathExt.Fmul(topAccel, nextPerformanceAdjustment);
						futureSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_ACCELERATION, UPGRADE_MAX_VALUE_ACCELERATION, nextAccel);
					}
					int upgradeAccel = MathExt.Fmul(topAccel, maxAdjustment);
					baseSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_ACCELERATION, UPGRADE_MAX_VALUE_ACCELERATION, upgradeAccel);
					break;
				}
				case CAR_STAT_HANDLING: {
					// Handling is taken from the car's steering increment parameter.
					int handling = m_engine.getCarParamSteeringInc(carIndex);
					curSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_HANDLING, UPGRADE_MAX_VALUE_HANDLING, handling);
					int futureHandling = MathExt.Fmul(handling, carAdjustment);
					nextSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_HANDLING, UPGRADE_MAX_VALUE_HANDLING, futureHandling);
					if (focusedPerformanceIndex == CAR_STAT_HANDLING) {
						int nextHandling = MathExt.Fmul(handling, nextPerformanceAdjustment);
						futureSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_HANDLING, UPGRADE_MAX_VALUE_HANDLING, nextHandling);
					}
					int upgradeHandling = MathExt.Fmul(handling, maxAdjustment);
					baseSection = MathExt.linearstepF(UPGRADE_MIN_VALUE_HANDLING, UPGRADE_MAX_VALUE_HANDLING, upgradeHandling);
					break;
				}
				case CAR_STAT_BRAKES: {
					// Brakes use levels instead of scaling: the stock bar is
					// TUNERSHOP_MAX_BAR_FIXED divided by the number of brake items, and the
					// current bar is the owned level shifted into fixed point and divided by that
					// count. With 4 items and level 2 it is (2 << FIXED_POINT_SHIFT) / 4, half of
					// 1 << FIXED_POINT_SHIFT; at level 0 it equals the stock bar. The maximum bar
					// is UnsafeMath.ONE_FIXED.
					int carBrakesLevel = m_engine.getCarAccessoryLevel(carIndex, TUNERSHOP_GROUP_PERFORMANCE, CAR_STAT_BRAKES);
					int brakesUpgrades = m_engine.getTunershopGroup(TUNERSHOP_GROUP_PERFORMANCE, CAR_STAT_BRAKES).itemArray.Length;
					curSection = TUNERSHOP_MAX_BAR_FIXED / brakesUpgrades;
					if (carBrakesLevel == 0) {
						nextSection = curSection;
					} else {
						nextSection = (carBrakesLevel << UnsafeMath.FIXED_POINT_SHIFT) / brakesUpgrades;
					}
					if (focusedPerformanceIndex == CAR_STAT_BRAKES) {
						futureSection = ((carBrakesLevel + 1) << UnsafeMath.FIXED_POINT_SHIFT) / brakesUpgrades;
					}
					baseSection = UnsafeMath.ONE_FIXED;
					break;
				}
				}

				// Each bar player that exists is snapped to its computed time; players not found
				// are skipped.
				int[] animVars = CAR_STAT_BAR_ANIMS[m_carStatsTypeIndex][i];

				/// fully upgraded
				AnimPlayerQuad baseAnimPlayer = E.getAnimPlayer(animVars[0]);
				if (baseAnimPlayer != null) {
					baseAnimPlayer.snapToTime(baseSection);
				}

				/// stock car
				AnimPlayerQuad curAnimPlayer = E.getAnimPlayer(animVars[1]);
				if (curAnimPlayer != null) {
					curAnimPlayer.snapToTime(curSection);
				}

				/// current upgrades
				AnimPlayerQuad nextAnimPlayer = E.getAnimPlayer(animVars[2]);
				if (nextAnimPlayer != null) {
					nextAnimPlayer.snapToTime(nextSection);
				}

				/// next upgrade
				AnimPlayerQuad futureAnimPlayer = E.getAnimPlayer(animVars[3]);
				if (futureAnimPlayer != null) {
					futureAnimPlayer.snapToTime(futureSection);
				}
			}
		}

		/// <summary>
		/// Shows the performance stat panel for carIndex. A fade in starts only when the panel is
		/// not already fully shown; the bars are recomputed in every case, so a repeat call just
		/// refreshes them for another car.
		/// </summary>
		private void initCarStats(int carIndex)
		{
			if (m_carStatsState != CAR_STAT_STATE_COMPLETE) {
				m_carStatsTypeIndex = CAR_STAT_TYPE_INDEX_PERFORMANCE;
				m_carStatsState = CAR_STAT_STATE_FADE_IN;
				QuadEffectManager E = m_engine.getQuadEffectManager();

				E.setGroupVisible(QuadEffectManager.GROUP_CAR_STAT, true);
				E.playAnim(
					CAR_STAT_TRANS_ANIM[m_carStatsTypeIndex],
					QuadEffectManager.ANIM_SECTION_UPGRADE_STATS
				);
			}

			setCarStatsCar(carIndex);
		}

		/// <summary>
		/// Works like initCarStats for the upgrade panel, and also starts the temporary bar
		/// animation of the currently selected upgrade group.
		/// </summary>
		private void initCarUpgradeStats(int carIndex)
		{
			if (m_carStatsState != CAR_STAT_STATE_COMPLETE) {
				m_carStatsTypeIndex = CAR_STAT_TYPE_INDEX_UPGRADE;
				m_carStatsState = CAR_STAT_STATE_FADE_IN;
				QuadEffectManager E = m_engine.getQuadEffectManager();

				E.setGroupVisible(QuadEffectManager.GROUP_UPGRADE_STAT, true);
				E.playAnim(
					CAR_STAT_TRANS_ANIM[m_carStatsTypeIndex],
					QuadEffectManager.ANIM_SECTION_UPGRADE_STATS
				);
				E.playAnim(
					CAR_STAT_BAR_ANIMS[m_carStatsTypeIndex][getCurrentUpgradeGroupIndex()][CAR_STAT_TYPE_TEMP_INDEX],
					QuadEffectManager.ANIM_SECTION_UPGRADE_STATS_BAR_TEMP
				);
			}

			setCarStatsCar(carIndex);
		}

		/// <summary>
		/// Starts the fade out of the panel named by m_carStatsTypeIndex unless it is already
		/// hidden. The groups are hidden later by updateCarStats when the reverse animation ends.
		/// </summary>
		private void clearCarStats()
		{
			if (m_carStatsState != CAR_STAT_STATE_INCOMPLETE) {
				m_carStatsState = CAR_STAT_STATE_FADE_OUT;
				QuadEffectManager E = m_engine.getQuadEffectManager();
				E.playAnimReverse(
					CAR_STAT_TRANS_ANIM[m_carStatsTypeIndex],
					QuadEffectManager.ANIM_SECTION_UPGRADE_STATS
				);
			}
		}

		/// <summary>
		/// Advances the panel fade. While fading, the transition animation is updated and the four
		/// bar groups are placed from the orientation mesh; once the animation stops, fade in
		/// becomes complete, and fade out becomes incomplete with both stat groups hidden.
		/// </summary>
		private void updateCarStats(int timeStep)
		{
			QuadEffectManager E = m_engine.getQuadEffectManager();

			if (m_carStatsState == CAR_STAT_STATE_FADE_IN || m_carStatsState == CAR_STAT_STATE_FADE_OUT) {
				E.updateAnim(CAR_STAT_TRANS_ANIM[m_carStatsTypeIndex], timeStep);

				int orientationQuad = CAR_STAT_ORIENTATION_MESH[m_carStatsTypeIndex];
				// Addition binds tighter than the shift, so the X offset is added in pixels before
				// conversion to fixed point.
				int x = E.getMeshLeft(orientationQuad) + CAR_STAT_X_OFFSET[m_carStatsTypeIndex] << UnsafeMath.FIXED_POINT_SHIFT;
				int y = E.getMeshY(orientationQuad);
				// The rows sit 23 pixels apart around the mesh Y: a mesh Y of 100 gives rows at
				// 67, 90, 113 and 136 before the shift.
				int y0 = y - 33 << UnsafeMath.FIXED_POINT_SHIFT;
				int y1 = y - 10 << UnsafeMath.FIXED_POINT_SHIFT;
				int y2 = y + 13 << UnsafeMath.FIXED_POINT_SHIFT;
				int y3 = y + 36 << UnsafeMath.FIXED_POINT_SHIFT;
				int[] barGroups = CAR_STAT_BAR_GROUPS[m_carStatsTypeIndex];
				E.setGroupPosition(barGroups[CAR_STAT_SPEED], x, y0, 0);
				E.setGroupPosition(barGroups[CAR_STAT_ACCELERATION], x, y1, 0);
				E.setGroupPosition(barGroups[CAR_STAT_HANDLING], x, y2, 0);
				E.setGroupPosition(barGroups[CAR_STAT_BRAKES], x, y3, 0);

				if (!E.isAnimating(CAR_STAT_TRANS_ANIM[m_carStatsTypeIndex])) {
					if (m_carStatsState == CAR_STAT_STATE_FADE_IN) {
						m_carStatsState = CAR_STAT_STATE_COMPLETE;
					} else if (m_carStatsState == CAR_STAT_STATE_FADE_OUT) {
						m_carStatsState = CAR_STAT_STATE_INCOMPLETE;
						E.setGroupVisible(QuadEffectManager.GROUP_CAR_STAT, false);
						E.setGroupVisible(QuadEffectManager.GROUP_UPGRADE_STAT, false);
					}
				}
			}

			// The upgrade panel's temporary bar animation is updated on every call, not only while
			// the panel fades.
			if (m_carStatsTypeIndex == CAR_STAT_TYPE_INDEX_UPGRADE) {
				E.updateAnim(
					CAR_STAT_BAR_ANIMS[m_carStatsTypeIndex][getCurrentUpgradeGroupIndex()][CAR_STAT_TYPE_TEMP_INDEX],
					timeStep
				);
			}
		}

		/// <summary>
		/// Draws the four stat labels right-justified at CAR_STAT_TEXT_X past the orientation
		/// mesh's left edge, each vertically centred on its row offset from the mesh Y.
		/// </summary>
		private void renderCarStats(midp.Graphics g)
		{
			g.Begin();

			QuadEffectManager E = m_engine.getQuadEffectManager();
			int orientationQuad = CAR_STAT_ORIENTATION_MESH[m_carStatsTypeIndex];
			int quadLeft = E.getMeshLeft(orientationQuad) + CAR_STAT_TEXT_X;
			int quadY = E.getMeshY(orientationQuad);

			m_engine.drawString(g, IStringConstants.STRING_TUNERSHOP_ENGINE, TEXT_SIZE_SMALL, quadLeft, quadY + CAR_STAT_TEXT_Y_SPEED, TEXT_JUSTIFY_RIGHT | TEXT_JUSTIFY_VCENTER);
			m_engine.drawString(g, IStringConstants.STRING_TUNERSHOP_TRANSMISSION, TEXT_SIZE_SMALL, quadLeft, quadY + CAR_STAT_TEXT_Y_ACCEL, TEXT_JUSTIFY_RIGHT | TEXT_JUSTIFY_VCENTER);
			m_engine.drawString(g, IStringConstants.STRING_TUNERSHOP_TYRES, TEXT_SIZE_SMALL, quadLeft, quadY + CAR_STAT_TEXT_Y_HANDLE, TEXT_JUSTIFY_RIGHT | TEXT_JUSTIFY_VCENTER);
			m_engine.drawString(g, IStringConstants.STRING_TUNERSHOP_NITRO, TEXT_SIZE_SMALL, quadLeft, quadY + CAR_STAT_TEXT_Y_BRAKES, TEXT_JUSTIFY_RIGHT | TEXT_JUSTIFY_VCENTER);

			g.End();
		}

		/// <summary>
		/// The group index is the current selection in the menu of the tuner-shop type held in
		/// m_tunershopUpgradeType.
		/// </summary>
		private int getCurrentUpgradeGroupIndex()
		{
			UpgradeType type = m_engine.getTunershopType(m_tunershopUpgradeType);
			return AppEngine.menuGetSelection(type.menu);
		}

		/// <summary>
		/// Returns the shop item at the active car's owned level in the selected group.
		/// </summary>
		private UpgradeItem getCurrentUpgradeItem()
		{
			int carIndex = m_engine.rmsGetActiveCarIndex();
			int groupIndex = getCurrentUpgradeGroupIndex();
			int carUpgradeLevel = m_engine.getCarAccessoryLevel(carIndex, m_tunershopUpgradeType, groupIndex);
			return m_engine.getTunershopItem(m_tunershopUpgradeType, groupIndex, carUpgradeLevel);
		}

		private int getCurrentCarUpgradeLevel()
		{
			int carIndex = m_engine.rmsGetActiveCarIndex();
			int groupIndex = getCurrentUpgradeGroupIndex();
			return m_engine.getCarAccessoryLevel(carIndex, m_tunershopUpgradeType, groupIndex);
		}

		/// <summary>
		/// Prices the selected group for the active car at its owned level; the overload below
		/// prices any given level.
		/// </summary>
		private int getCurrentCarUpgradePrice()
		{
			int carIndex = m_engine.rmsGetActiveCarIndex();
			int groupIndex = getCurrentUpgradeGroupIndex();
			int carUpgradeLevel = m_engine.getCarAccessoryLevel(carIndex, m_tunershopUpgradeType, groupIndex);
			return m_engine.getCarAccessoryCost(carIndex, m_tunershopUpgradeType, groupIndex, carUpgradeLevel);
		}

		private int getCurrentCarUpgradePrice(int level)
		{
			int carIndex = m_engine.rmsGetActiveCarIndex();
			int groupIndex = getCurrentUpgradeGroupIndex();
			return m_engine.getCarAccessoryCost(carIndex, m_tunershopUpgradeType, groupIndex, level);
		}

		/// <summary>
		/// The local records table: a page a sector (the drift events once 24 events are cleared),
		/// laid out on the leaderboard backing.
		/// </summary>
		private void initLeaderboard()
		{
			m_leaderboardMaxPages = m_engine.getEventClearedCount() >= 24 ? m_engine.getNumSectorsInCareerIncludingBonuses() : m_engine.getNumSectorsInCareer();
			// The page counter restarts at the first page each time the table is opened.
			m_leaderboardCurPage = 0;
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			qem.loadQuads(QuadEffectManager.GROUP_LEADERBOARD);
			qem.setGroupVisible(QuadEffectManager.GROUP_LEADERBOARD, true);
			m_engine.initTitle(IStringConstants.STRING_LEADERBOARD, 176);
		}

        /// <summary>
        /// Builds the leaderboard menu before the soft keys are set to match it; initAchievements
        /// keeps the same order.
        /// </summary>
        private void initLeaderBoards()
		{
			initLeaderBoardsMenu();
			setupSoftkeys();
		}

		private void initAchievements()
		{
			initAchievementsMenu();
			setupSoftkeys();
		}

		/// <summary>
		/// Prepares the scrolling main menu icon strip. Images are loaded only on the first call.
		/// The item list is rebuilt on every call from trial mode, sign-in state and career
		/// progress, then padded so the strip can wrap.
		/// </summary>
		private void initMenuMain()
		{
			if (imgIcons == null) {
				loadMainMenuImages();
				menu_gradient = midp.Image.createImage("menu_gradient");
			}

			curX = -SCROLL_CENTER * curNumIcons;
			scrollState = SCROLLING_STOP;

			// Shifting by one less than FIXED_POINT_SHIFT halves the width while converting to
			// fixed point, giving the horizontal screen centre; the backer sits 40 pixels above
			// the bottom edge.
			int offScreenMenuX = m_engine.getWidth() << (UnsafeMath.FIXED_POINT_SHIFT - 1);
			MENU_BACKER_Y_POS = (m_engine.getHeight() - 40) << UnsafeMath.FIXED_POINT_SHIFT;

			m_engine.getQuadEffectManager().setGroupVisible(GROUP_MENU_BARS, true);
			m_engine.getQuadEffectManager().setMeshVisible(QUAD_BACK_MENU, true);
			m_engine.getQuadEffectManager().setMeshPosition(QUAD_BACK_MENU, offScreenMenuX, MENU_BACKER_Y_POS, 0);
			
			m_engine.getQuadEffectManager().setMeshVisible(QuadEffectManager.MESH_ICON_MENU_BUTTON_MG_SELECTED, false);
			m_engine.getQuadEffectManager().setMeshVisible(QUAD_SELECT_HIGHLIGHT, false);

			for (int i = 0; i < m_engine.ICON_MENU_BUTTON_GROUPS.Length; i++) {
				m_engine.getQuadEffectManager().setGroupVisible(m_engine.ICON_MENU_BUTTON_GROUPS[i], false);
			}

			// The cheat icon count is used once every career event is cleared.
			MENU_MAIN_NUM_ICONS = m_engine.getEventClearedCount() >= AppEngine.NUM_CAREER_EVENTS ? NUM_MENU_ICONS_CHEAT : NUM_MENU_ICONS;

			menuItems = new System.Collections.Generic.List<int>();

			START_X = 91;

			// Trial mode or a missing signed-in gamer leaves out the leaderboard and more-games items.
			// The secret item is added at the end in that case and at the front otherwise.
			if (Game1.IsTrialMode || XNAConnect.getGamer() == null) {
				menuItems.Add(MENU_ICON_RACE);
				menuItems.Add(MENU_ICON_MY_CARS);
				menuItems.Add(MENU_ACHIEVEMENTS);
				menuItems.Add(MENU_ICON_OPTIONS);
				if (m_engine.getEventClearedCount() >= AppEngine.NUM_CAREER_EVENTS) {
					menuItems.Add(MENU_ICON_DRIFTMODE);
				}

			} else {
				menuItems.Add(MENU_ICON_RACE);
				menuItems.Add(MENU_ICON_MY_CARS);
				menuItems.Add(MENU_ACHIEVEMENTS);
				menuItems.Add(MENU_ICON_OPTIONS);
				menuItems.Add(MENU_LEADERBOARDS);
				menuItems.Add(MENU_ICON_MORE_GAMES);
				if (m_engine.getEventClearedCount() >= AppEngine.NUM_CAREER_EVENTS) {
					menuItems.Insert(0, MENU_ICON_DRIFTMODE);
				}
			}

			curNumIcons = menuItems.Count;

			// curNumIcons keeps the unpadded count. A short list gets its last item copied to the
			// front, and START_X is increased by SCROLL_X_SPACING for each unfilled visible slot:
			// with 5 visible slots and 4 items it grows by one spacing from 91. A list of at least
			// NUM_MENU_ICONS_AFTER_ADD items is doubled.
			if (curNumIcons <= NUM_MENU_ICONS_VISIBLE) {
				menuItems.Insert(0, menuItems[menuItems.Count - 1]);
				for (int i = curNumIcons; i < NUM_MENU_ICONS_VISIBLE; i++) {
					START_X += SCROLL_X_SPACING;
				}
			} else if (curNumIcons >= NUM_MENU_ICONS_AFTER_ADD) {
				for (int i = 0; i < curNumIcons; i++) {
					menuItems.Add(menuItems[i]);
				}
			}

			m_engine.initTitle(176, 176);

			setupSoftkeys();
			m_engine.playTransInSound();
		}

		/// <summary>
		/// Fills the car menu with the owned cars and picks the one to show: the viewed car when
		/// returning from the car view, otherwise the active car, and the first entry when none
		/// matches. The menu is created once, sized for every buyable car, and cleared on each
		/// call.
		/// </summary>
		private void initMenuCarSelect()
		{
			short selectionIndex = 0;

			int numOwned = m_engine.getCareerNumCarsOwned();
			int numTotal = m_engine.getNumCarsBuyable();

			if (m_menuCarSelect == null) {
				m_menuCarSelect = AppEngine.menuMake(numTotal);
			}

			AppEngine.menuClear(m_menuCarSelect);

			int activeIndex = m_engine.rmsGetActiveCarIndex();

			for (int i = 0; i != numOwned; i++) {
				int carIndex = m_engine.getNthOwnedCar((sbyte) i);
				AppEngine.menuAppendItem(m_menuCarSelect, carIndex);

				if (m_prevState == STATE_CAREER_VIEW_CAR) {
					if (carIndex == m_viewCarIdx) {
						selectionIndex = (short) i;
					}
				} else {
					if (carIndex == activeIndex) {
						selectionIndex = (short) i;
					}
				}
			}

			// Left and right presses act on m_menuCarChoose, so it is pointed at this menu.
			m_menuCarChoose = m_menuCarSelect;

			AppEngine.menuSetSelection(m_menuCarSelect, selectionIndex);

			int carSelected = AppEngine.menuGetSelectedItem(m_menuCarSelect);
			initCarStats(carSelected);

			// The title reads as car selection only in the choose-car state; every other caller
			// gets the owned-car title.
			int titleId = m_state == STATE_CAREER_CHOOSE_CAR ?
				STR_MAINMENU_SELECT_CAR : STR_MAINMENU_YOUR_CAR;
			m_engine.initTitle(titleId, 84);
		}

		/// <summary>
		/// Updates map textures and markers from unlock and clear progress. The background depends
		/// on which sectors are locked: desert locked gives the one-sector map, bay locked the
		/// two-sector map, otherwise the three-sector map. Every sector including bonus ones is
		/// walked, and unlocked ones show their mini markers and get per-event start and end
		/// textures.
		/// </summary>
		public void initMapScreen()
		{
			QuadEffectManager E = m_engine.getQuadEffectManager();

			bool sector1Locked = isSectorLocked(SECTOR_DESERT);
			bool sector2Locked = isSectorLocked(SECTOR_BAY);

			E.setMeshVisible(QUAD_MAP_SECTOR_DESERT_UNKNOWN, sector1Locked);
			E.setMeshVisible(QUAD_MAP_SECTOR_BAY_UNKNOWN, sector2Locked);

			int mapImageIndex = -1;
			if (sector1Locked) {
				mapImageIndex = QuadEffectManager.TEXTURE_MAP_1_SECTOR_BG;
			} else if (sector2Locked) {
				mapImageIndex = QuadEffectManager.TEXTURE_MAP_2_SECTOR_BG;
			} else {
				mapImageIndex = QuadEffectManager.TEXTURE_MAP_3_SECTOR_BG;
			}

			E.setMeshTexture(QUAD_MAP_BACK, mapImageIndex);
			E.setMeshTexture(QUAD_MAP_BACK_2, mapImageIndex);

			// Hide the "CHOOSE TRACK" text
			E.setMeshVisible(QUAD_MAP_CHOOSE_TRACK_TEXT, false);

			int numSectorsMax = m_engine.getNumSectorsInCareer();
			for (int i = 0, numSectors = m_engine.getNumSectorsInCareerIncludingBonuses(); i < numSectors; i++) {
				Sector sector = m_engine.getSector(i);

				bool unlocked = !isSectorLocked((byte) i);
				E.setGroupVisible(sector.mapMinimarkerGroup, unlocked);

				if (unlocked) {
					// w selects index 1 of the start point texture tables for the bonus boss
					// sector and index 0 for the others.
					int w = (i == SECTOR_BONUS_BOSS) ? 1 : 0;
					int maxEvents = sector.eventArray.Length;
					for (int j = 0; j != maxEvents; j++) {
						Event eventObj = sector.eventArray[j];

						int tex1 = -1;
						int tex2 = -1;

						// Locked events use the locked sprite for both ends; unlocked events use
						// the cleared or incomplete textures.
						if (m_engine.isEventUnlocked(i, j)) {
							if (m_engine.getEventClearedStatus(i, j)) {
								tex1 = QUAD_STARTPOINT_CLEARED[w];
								tex2 = QuadEffectManager.TEXTURE_MAP_EVENT_ENDPOINT_CLEARED;
							} else {
								tex1 = QUAD_STARTPOINT_INCOMPLETE[w];
								tex2 = QuadEffectManager.TEXTURE_MAP_EVENT_ENDPOINT_INCOMPLETE;
							}
						} else {
							tex1 = SPRITE_MAP_STARTPOINT_LOCKED;
							tex2 = SPRITE_MAP_STARTPOINT_LOCKED;
						}

						E.setMeshTexture(eventObj.mapMiniMarker, tex1);
						E.setMeshTexture(eventObj.mapTrackStart, tex1);
						E.setMeshTexture(eventObj.mapTrackEnd, tex2);

						// The choose-track text is shown only when the start texture equals
						// SPRITE_MAP_SELECTPOINT in a sector below getNumSectorsInCareer, centred
						// over the sector's touch area and raised by the offset; when several
						// match the last one wins. A touch area at X 100 with width 60 gives a
						// text X of 130.
						if (tex1 == SPRITE_MAP_SELECTPOINT && i < numSectorsMax) {
							E.setMeshVisible(QUAD_MAP_CHOOSE_TRACK_TEXT, true);

							int selectPosX = sector.mapTouchX + (sector.mapTouchW >> 1);
							int selectPosY = sector.mapTouchY + (sector.mapTouchH >> 1) - CHOOSE_TRACK_TEXT_Y_OFFSET;
							E.setMeshPosition(QUAD_MAP_CHOOSE_TRACK_TEXT, selectPosX << UnsafeMath.FIXED_POINT_SHIFT, selectPosY << UnsafeMath.FIXED_POINT_SHIFT, 0);
						}
					}
				}
			}
		}

		/// <summary>
		/// Enters sector selection: shows the map groups, refreshes the map, sets career race
		/// parameters and plays an entry effect chosen by the previous state, a camera move from
		/// the main menu or the reversed sector-out animation from event select. m_state is set
		/// directly at the end instead of through a transition.
		/// </summary>
		private void initSectorSelect()
		{
			MediaManager mm = m_engine.getMediaManager();
			QuadEffectManager E = m_engine.getQuadEffectManager();
			E.setGroupVisible(GROUP_MAP_BUTTONS, true);
			E.setGroupVisible(QuadEffectManager.GROUP_MAP, true);
			initMapScreen();
			m_engine.setRaceParameters(AppEngine.RACE_TYPE_CAREER);
			if (m_prevState == STATE_MAIN_MENU) {
				cameraMoveToFixedPoint(CAM_STATE_GARAGE_TO_MAP, false);
				mm.playMedia(MediaManager.GROUP_MENU, 9, 100);
			} else if (m_prevState == STATE_CAREER_EVENTSELECT) {
				Sector curSector = m_engine.getCurrentSector();
				E.playAnimReverse(curSector.mapTransSectorOutAnim, AnimPlayerQuad.PLAY_RESTART);
				mm.playMedia(MediaManager.GROUP_MENU, 12, 100);
			}
			m_state = STATE_CAREER_SECTORSELECT;
		}
	}
}
