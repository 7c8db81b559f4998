/*
 * Drives the menu scene's states. stateTransitionOut hides the leaving state's menus and quad
 * groups, stores m_nextState and sets the phase to POST. stateTransitionIn then moves m_state into
 * m_prevState, takes m_nextState, sets PRE, runs that state's init and sets the soft keys;
 * stateActive then marks the state ACTIVE. confirm and showSms raise dialogs whose flags make
 * setupSoftkeys blank both keys. updateCamera moves the car camera by m_camState, and
 * updateGameComplete runs its own flash, banner and delay sequence.
 */
namespace nf9_xna
{
	public partial class SceneMenu : Scene
	{
		/// <summary>
		/// Undoes what initGameComplete changed: the shadow and reflection come back, the garage
		/// environment returns, and the game-complete quads are hidden and then freed.
		/// stateTransitionOut calls this when leaving STATE_GAME_COMPLETE.
		/// </summary>
		private void uninitGameComplete()
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			m_carGarage.getCarModel().setVisibilityShadow(true);
			m_carGarage.getCarModelReflection().getRenderGroup().setRenderingEnable(true);
			m_carGarage.setEnvironment(SceneMenuGarage.ENV_GARAGE);
			qem.setGroupVisible(QuadEffectManager.GROUP_GAME_COMPLETE, false);
			qem.freeQuads(QuadEffectManager.GROUP_GAME_COMPLETE);
		}
		
		private void updateGameComplete(int timeStep)
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			// The same three steps that end updateCamera, here with fixed eye and target values.
			// The unrotated copy is taken before the 90 degree roll, so the two transforms stay
			// paired.
			AppEngine.helperCreateLookAtTransform(m_carCameraTransform, -398456, 162528, 340784, 0, 94368, 26208);
			m_carCameraTransformPreRotate.@set(m_carCameraTransform);
			m_carCameraTransform.postRotate(90f, 0f, 0f, 1f);
			// Sequence: INITIAL_FLASH, then BANNER_IN, then BANNER_FLASH, then FINAL. Each flash
			// must finish before its timer is armed, and FINAL only waits out
			// GAME_COMPLETE_FINAL_DELAY before the soft keys appear.
			switch (m_gameCompleteState)
			{
			case GAME_COMPLETE_STATE_INITIAL_FLASH:
			case GAME_COMPLETE_STATE_BANNER_FLASH:
				// The flash is advanced only while it plays. The timer is armed once, on the
				// update in which the flash stops; until then m_gameCompleteTimer stays 0, as
				// initGameComplete left it, so the countdown below does nothing.
				if (qem.isAnimating(QuadEffectManager.ANIM_GAME_COMPLETE_FLASH))
				{
					qem.updateAnim(QuadEffectManager.ANIM_GAME_COMPLETE_FLASH, timeStep);
					if (!qem.isAnimating(QuadEffectManager.ANIM_GAME_COMPLETE_FLASH))
					{
						if (m_gameCompleteState == GAME_COMPLETE_STATE_INITIAL_FLASH)
						{
							m_gameCompleteTimer = GAME_COMPLETE_POST_INITIAL_FLASH_TIME;
						}
						else
						{
							m_gameCompleteTimer = GAME_COMPLETE_POST_BANNER_FLASH_TIME;
						}
					}
				}
				// The countdown starts in the same update that armed it: a timer of 500 with
				// timeStep 33 is already 467 when this call returns. Reaching zero or below moves
				// the state on.
				if (m_gameCompleteTimer > 0)
				{
					m_gameCompleteTimer -= timeStep;
					if (m_gameCompleteTimer <= 0)
					{
						if (m_gameCompleteState == GAME_COMPLETE_STATE_INITIAL_FLASH)
						{
							m_gameCompleteState = GAME_COMPLETE_STATE_BANNER_IN;
						}
						else
						{
							m_gameCompleteTimer = GAME_COMPLETE_FINAL_DELAY;
							m_gameCompleteState = GAME_COMPLETE_STATE_FINAL;
						}
					}
				}
				break;
			case GAME_COMPLETE_STATE_BANNER_IN:
			{
				// The banner's left edge is kept scaled by 65536 (<<16), the unit setMeshPosition
				// takes here and in initGameComplete. It moves left by an amount proportional to
				// timeStep on each update.
				int bannerSpeed = MathExt.Fmul(GAME_COMPLETE_BANNER_SPEED_F, timeStep << 6);
				int left = qem.getMeshLeft(QuadEffectManager.MESH_GAME_COMPLETE_BANNER) << 16;
				int newLeft = left - bannerSpeed;
				// Overshooting past 0 is clamped, so the banner stops exactly at the left edge.
				// The flash replays, and the same update switches to BANNER_FLASH.
				if (newLeft < 0)
				{
					newLeft = 0;
					qem.playAnim(QuadEffectManager.ANIM_GAME_COMPLETE_FLASH, 0);
					m_gameCompleteState = GAME_COMPLETE_STATE_BANNER_FLASH;
				}
				qem.setMeshPosition(QuadEffectManager.MESH_GAME_COMPLETE_BANNER, newLeft, GAME_COMPLETE_BANNER_TOP, GAME_COMPLETE_BANNER_ANCHOR);
				break;
			}
			case GAME_COMPLETE_STATE_FINAL:
				// stateTransitionIn leaves out setupSoftkeys for this state, so the soft keys
				// first appear here, once the final delay runs out.
				if (m_gameCompleteTimer > 0)
				{
					m_gameCompleteTimer -= timeStep;
					if (m_gameCompleteTimer <= 0)
					{
						setupSoftkeys();
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// Quads are drawn first and the text over them. The text is placed relative to the banner,
		/// so it slides in with it. The lines were wrapped once by initGameComplete.
		/// </summary>
		private void renderGameComplete(midp.Graphics g)
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			qem.render(g);
			int left = qem.getMeshLeft(QuadEffectManager.MESH_GAME_COMPLETE_BANNER);
			int top = qem.getMeshTop(QuadEffectManager.MESH_GAME_COMPLETE_BANNER);
			int textX = left + GAME_COMPLETE_TEXT_X;
			int textY = top + GAME_COMPLETE_TEXT_Y;
			g.Begin();
			m_engine.drawWrappedString(g, GAME_COMPLETE_FONT, textX, textY, 10);
			g.End();
			renderCarWindow(g);
		}

		private void initStateOptions()
		{
			// Both settings are read on every entry. The menu items are built only the first time,
			// but the icons of slots 0 and 1 are refreshed each time, so they follow a setting
			// changed elsewhere.
			bool enabledCarMarkers = m_engine.areCarMarkersEnabled();
			bool enabledMiles = m_engine.areUnitsMiles();
			if (m_menuOptions == null)
			{
				m_menuOptions = AppEngine.menuMake(6);
				m_menuOptionsIcons = new int[6];
				AppEngine.menuClear(m_menuOptions);
				AppEngine.menuAppendItem(m_menuOptions, 56, true, enabledCarMarkers);
				AppEngine.menuAppendItem(m_menuOptions, 529, true, enabledMiles);
				AppEngine.menuAppendItem(m_menuOptions, 230, false, false);
				m_menuOptionsIcons[2] = 183;
				AppEngine.menuAppendItem(m_menuOptions, 184, m_menuOptionsIcons, 184);
				AppEngine.menuAppendItem(m_menuOptions, 191, m_menuOptionsIcons, 174);
				AppEngine.menuAppendItem(m_menuOptions, 28, m_menuOptionsIcons, 185);
			}
			m_menuOptionsIcons[0] = (enabledCarMarkers ? 180 : 179);
			m_menuOptionsIcons[1] = (enabledMiles ? 181 : 182);
			// The icon menu sits 40 pixels above the bottom of the screen, as in the garage and
			// the tuner shop.
			int y = m_engine.getHeight() - 40;
			m_engine.initIconMenu(ref m_menuOptions, ref m_menuOptionsIcons, y);
			m_engine.initTitle(181, 176);
		}
		
		private void initStateOptionsSound()
		{
			initVolumesState();
		}
		
		private void initStateHelp()
		{
			m_engine.initWindowMultiPageText(157, 176, 485);
			m_engine.initTitle(157, 176);
		}
		
		private void initStateAbout()
		{
			m_engine.initWindowMultiPageText(IStringConstants.STRING_ABOUT, IStringConstants.STRING_NULL, IStringConstants.STRING_ABOUTTEXT);
			m_engine.initTitle(28, 181);
		}
		
		private void initStateAboutMenu()
		{
			m_engine.initWindowMultiPageText(28, 176, 176);
			m_engine.initTitle(28, 181);
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			qem.loadQuads(72);
			qem.setGroupVisible(72, true);
			qem.playAnim(130, 2);
			// the tracking confirm comes back here behind a fade out
			m_engine.startFadeIn();
		}
		
		private void initStateCarSelect()
		{
			// Multiplayer car select needs nothing here; stateTransitionIn sets its camera, menu
			// and title after this returns.
			if (m_state == STATE_MULTIPLAYER_CARSELECT)
			{
				return;
			}
			if (m_state == STATE_CAREER_CHOOSE_CAR || m_state == STATE_CAREER_SELL_CAR)
			{
				initMenuCarSelect();
				return;
			}
			// Without a saved game or an active car, car 11 is shown and m_carSelectOwned is
			// false; otherwise the active car is shown and counted as owned.
			if (m_state == 0 || m_state == 2)
			{
				if (!m_engine.rmsGameExists() || m_engine.rmsGetActiveCarIndex() == -1)
				{
					m_carSelectOwned = false;
					m_carGarage.loadCar(11);
				}
				else
				{
					m_carSelectOwned = true;
					if (m_state == 8)
					{
						m_carGarage.driveIn(m_engine.rmsGetActiveCarIndex());
					}
					else
					{
						m_carGarage.loadCar(m_engine.rmsGetActiveCarIndex());
					}
				}
				return;
			}
		}
		
		private void initStateCareerGarage()
		{
			// Coming back from a buy state, the scene fades in and the camera snaps; otherwise the
			// camera turns toward the tuner-shop heights.
			if (m_prevState == STATE_CAREER_BUY_CAR || m_prevState == STATE_INITIAL_BUY_CAR)
			{
				m_engine.startFadeIn();
			}
			m_carSelectOwned = true;
			m_carGarage.setEnvironment(SceneMenuGarage.ENV_GARAGE);
			m_carGarage.loadCar(m_engine.rmsGetActiveCarIndex());
			// The arrays are made once with room for four items. The items themselves are rebuilt
			// on every entry, because two of them depend on the current car counts.
			if (m_menuGarage == null)
			{
				m_menuGarage = AppEngine.menuMake(4);
				m_menuGarageIcons = new int[4];
			}
			AppEngine.menuClear(m_menuGarage);
			AppEngine.menuAppendItem(m_menuGarage, 85, m_menuGarageIcons, 186);
			// Buy appears only while some buyable car is not owned: with 5 buyable and 5 owned it
			// is left out and the menu has three items.
			if (m_engine.getNumCarsBuyable() - m_engine.getCareerNumCarsOwned() > 0)
			{
				AppEngine.menuAppendItem(m_menuGarage, IStringConstants.STRING_BUYCAR, m_menuGarageIcons, 187);
			}
			// The 499 item appears only with two or more cars owned.
			if (m_engine.getCareerNumCarsOwned() > 1)
			{
				AppEngine.menuAppendItem(m_menuGarage, 499, m_menuGarageIcons, 188);
			}
			AppEngine.menuAppendItem(m_menuGarage, 87, m_menuGarageIcons, 189);
			int y = m_engine.getHeight() - 40;
			m_engine.initIconMenu(ref m_menuGarage, ref m_menuGarageIcons, y);
			m_engine.initTitle(84, 176);
			bool snap = m_prevState == STATE_CAREER_BUY_CAR || m_prevState == STATE_INITIAL_BUY_CAR;
			cameraRotate(snap, ROTATE_FROM_HEIGHT_TUNERSHOP, ROTATE_AT_HEIGHT_TUNERSHOP, 65536);
		}
		
		private void initStateCareerBuyCar()
		{
			// Price and stats come from the selected item of m_menuCarBuy, which stateTransitionIn
			// has just rebuilt with initMenuCareerBuyCar; with nothing left to buy they are not
			// touched.
			if (!m_noMoreCarsToPurchase)
			{
				int carIndex = AppEngine.menuGetSelectedItem(m_menuCarBuy);
				setCarPrice((byte)carIndex);
				initCarStats(carIndex);
			}
			// With no car to buy the menu is always set up as locked, whatever the shown car is.
			bool carUnlocked = m_engine.isCarUnlocked(m_carGarage.getCarIndex()) && !m_noMoreCarsToPurchase;
			m_engine.initCarMenu(ref m_menuCarBuy, carUnlocked);
			m_engine.initTitle(IStringConstants.STRING_BUYCAR, 84);
			setPlayerCashString();
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			qem.setGroupVisible(QuadEffectManager.GROUP_CAR_COST_BACKING, true);
			qem.playAnim(93, 0);
			// The padlock animation plays to frame 1 when showPadlock is true, else to 0.
			qem.playAnimTo(QuadEffectManager.ANIM_CAR_LOCKED_ICON_FADE_IN, (showPadlock() ? 1 : 0));
		}

		private void stateTransitionIn()
		{
			// m_prevState is set before the switch, so the init methods can check where the scene
			// came from (garage, main menu, view car).
			m_prevState = m_state;
			m_state = m_nextState;
			m_statePhase = STATE_PHASE_PRE;
			m_stateTime = 0;
			switch (m_state)
			{
			case STATE_LOADING:
				m_engine.initLoadingCycling();
				break;
			case STATE_CYLENOR:
				AnimationManager.loadImage(m_engine.getResourceManager(), 328);
				m_engine.startFadeIn();
				break;
			case STATE_INTRO:
				initIntro();
				break;
			case STATE_FILESAVEERROR:
				initStateFileSaveError();
				break;
			case STATE_CONFIRM_BLANK_BG:
				initConfirmBlankBg();
				break;
			case STATE_PSA_MESSAGE:
				initStatePSA();
				break;
			case STATE_CALLTOACTION:
				initStateCallToAction();
				break;
			case STATE_NEW_CAREER_TRANSITION:
				m_engine.playVideo(539);
				break;
			case STATE_SAFEHOUSE_INTRO:
				m_carSelectOwned = true;
				m_carGarage.setEnvironment(SceneMenuGarage.ENV_GARAGE);
				m_carGarage.driveIn(m_engine.rmsGetActiveCarIndex());
				showSms(380, 6, 5);
				m_engine.startFadeIn();
				break;
			case STATE_SAFEHOUSE_DRIFT_INTRO:
				m_engine.startFadeIn();
				showSms(545, 4, 3);
				break;
			case STATE_SAFEHOUSE_DRIFT_FINISHED:
				m_engine.startFadeIn();
				showSms(546, 4, 3);
				break;
			case STATE_MAINMENU:
				initStateMainMenu();
				break;
			case STATE_LEADERBOARDS:
				initLeaderBoards();
				break;
			case STATE_ACHIEVEMENTS:
				initAchievements();
				break;
			case STATE_OPTIONS:
				initStateOptions();
				break;
			case STATE_OPTIONS_SOUND:
				initStateOptionsSound();
				break;
			case STATE_MOREGAMES:
				// Opens the platform marketplace for player one through the XNA Guide; nothing
				// else is set up for this state.
				Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.One);
				break;
			case STATE_HELP:
				initStateHelp();
				break;
			case STATE_ABOUT:
				initStateAbout();
				break;
			case STATE_ABOUT_MENU:
				initStateAboutMenu();
				break;
			// initStateCarSelect returns at once for multiplayer, so for that state only the
			// camera, menu and title below apply.
			case STATE_CAREER_CHOOSE_CAR:
			case STATE_MULTIPLAYER_CARSELECT:
				initStateCarSelect();
				cameraMoveToFixedPoint(1, false);
				m_engine.initCarMenu(ref m_menuCarSelect, true);
				m_engine.initTitle(85, 84);
				break;
			case STATE_CAREER_SELL_CAR:
				initStateCarSelect();
				cameraMoveToFixedPoint(1, false);
				m_engine.initCarMenu(ref m_menuCarSelect, true);
				m_engine.initTitle(499, 84);
				{
					QuadEffectManager qem = m_engine.getQuadEffectManager();
					qem.setGroupVisible(QuadEffectManager.GROUP_CAR_COST_BACKING, true);
					qem.playAnim(93, 0);
				}
				setPlayerCashString();
				// m_state is already STATE_CAREER_SELL_CAR here, so setCarPrice shows the car's
				// resale worth rather than the shop price.
				setCarPrice((byte)AppEngine.menuGetSelectedItem(m_menuCarSelect));
				break;
			case STATE_CAREER_SECTORSELECT:
			case STATE_CAREER_BOSSBEATEN:
			case STATE_CAREER_BOSSUNLOCKED:
				initSectorSelect();
				break;
			case STATE_CAREER_EVENTSELECT:
				initEventSelect();
				break;
			case STATE_CAREER_GARAGE:
				initStateCareerGarage();
				break;
			case STATE_CAREER_BUY_CAR:
				// The menu must be built first: initStateCareerBuyCar reads its selection and
				// m_noMoreCarsToPurchase.
				initMenuCareerBuyCar();
				initStateCareerBuyCar();
				m_engine.startFadeIn();
				cameraMoveToFixedPoint(1, true);
				break;
			case STATE_INITIAL_BUY_CAR_SMS:
				m_carSelectOwned = false;
				initMenuCareerBuyCar();
				initStateCareerBuyCar();
				m_engine.startFadeIn();
				cameraMoveToFixedPoint(1, true);
				// A zero time step places the camera at once, before the SMS window opens over the
				// scene.
				updateCamera(0);
				showSms(495, 6, 5);
				break;
			case STATE_INITIAL_BUY_CAR:
				m_carSelectOwned = false;
				initMenuCareerBuyCar();
				initStateCareerBuyCar();
				cameraMoveToFixedPoint(1, false);
				break;
			case STATE_CAREER_VIEW_CAR:
				// The viewed car is taken from the car menu only when coming from choose or sell;
				// from any other state m_viewCarIdx keeps its earlier value.
				if (m_prevState == STATE_CAREER_CHOOSE_CAR || m_prevState == STATE_CAREER_SELL_CAR)
				{
					m_viewCarIdx = AppEngine.menuGetSelectedItem(m_menuCarSelect);
				}
				cameraFreeLook();
				break;
			case STATE_CAREER_TUNERSHOP:
				initCareerTunerShop();
				break;
			case STATE_CAREER_TUNERSHOP_TYPEMENU:
				initCareerTunerShopSubMenu();
				break;
			case STATE_CAREER_TUNERSHOP_PERFORMANCE:
				initTunerShopPerformanceUpgrade();
				break;
			case STATE_CAREER_TUNERSHOP_BODYKIT:
				initCareerTunerShopBodyKit();
				break;
			case STATE_CAREER_TUNERSHOP_PAINTJOB:
				initCareerTunerShopPaintJob();
				break;
			case STATE_CAREER_TUNERSHOP_SPOILER:
				initCareerTunerShopSpoiler();
				break;
			case STATE_CAREER_TUNERSHOP_SUSHEIGHT:
				initCareerTunerShopSusHeight();
				break;
			case STATE_CAREER_TUNERSHOP_VINYLS:
				initCareerTunerShopVinyls();
				break;
			case STATE_CAREER_TUNERSHOP_WHEELS:
				initCareerTunerShopWheels();
				break;
			case STATE_UPSELL:
				m_engine.initUpsell();
				break;
			case STATE_LEADERBOARD:
				initLeaderboard();
				break;
			case STATE_GAME_COMPLETE:
				initGameComplete();
				break;
			}
			// The soft keys are set last, so they see the new state and the PRE phase; game
			// complete gets its keys later from updateGameComplete.
			if (m_state != STATE_EXITGAME && m_state != STATE_GAME_COMPLETE)
			{
				setupSoftkeys();
			}
		}
		
		private void stateActive()
		{
			// m_stateTime is reset again, so it counts from activation rather than from entry.
			m_statePhase = STATE_PHASE_ACTIVE;
			m_stateTime = 0;
		}

		private bool waitingForConfirm()
		{
			// CONFIRM_INVALID means no dialog is open; any other value is the type confirm opened.
			return !(m_confirmType == CONFIRM_INVALID);
		}
		
		private void confirm(byte confirmState)
		{
			int promptId = 0;
			bool twoButtonConfirm = true;
			bool twoButtonDecline = false;
			// Each type picks its prompt string. Types not listed keep prompt 0. Only NO_MONEY and
			// DEMO_ONLY take the decline window; everything else opens the confirm window.
			switch (confirmState)
			{
			case CONFIRM_FILESAVEERROR:
				promptId = IStringConstants.STRING_FILE_SAVE_ERROR;
				break;
			case CONFIRM_NEWCAREER:
				promptId = IStringConstants.STRING_CONFIRM_NEWCAREER;
				break;
			case CONFIRM_RACEAGAIN:
				promptId = IStringConstants.STRING_RACEAGAIN;
				break;
			case CONFIRM_BUYUPGRADE_PERF:
			case CONFIRM_BUYUPGRADE_BODYKIT:
			case CONFIRM_BUYUPGRADE_PAINT:
			case CONFIRM_BUYUPGRADE_SUSHEIGHT:
			case CONFIRM_BUYUPGRADE_VISUAL:
				promptId = IStringConstants.STRING_CONFIRM_PURCHASE;
				break;
			case CONFIRM_NO_MONEY:
				promptId = IStringConstants.STRING_INSUFFICIENT_MONEY;
				twoButtonDecline = true;
				break;
			case CONFIRM_DEMO_ONLY:
				promptId = IStringConstants.STRING_DEMO_ONLY;
				twoButtonDecline = true;
				break;
			case CONFIRM_EXIT:
				promptId = IStringConstants.STRING_CONFIRMEXIT;
				break;
			case CONFIRM_BUYCAR:
			case CONFIRM_BUY_INITIAL:
				promptId = IStringConstants.STRING_CONFIRM_PURCHASE;
				break;
			case CONFIRM_SELLCAR:
				promptId = IStringConstants.STRING_CONFIRM_SELL;
				break;
			case CONFIRM_CONTINUE:
				promptId = IStringConstants.STRING_CONFIRM_CONTINUE;
				break;
			case CONFIRM_SELL_BODYKIT:
				promptId = IStringConstants.STRING_CONFIRM_SELL_BODYKIT;
				break;
			case CONFIRM_PLAYTUTORIAL:
				promptId = IStringConstants.STRING_CONFIRM_TUTORIAL;
				break;
			case CONFIRM_TRADEIN_CAR:
				promptId = IStringConstants.STRING_CONFIRM_TRADEIN;
				break;
			case CONFIRM_OPTOUT:
				promptId = IStringConstants.STRING_SHARING_DISABLED;
				// The prompt follows the current tracking setting: enabled shows
				// STRING_SHARING_ENABLED, otherwise DISABLED.
				if (m_engine.getTrackingEnabled())
				{
					promptId = IStringConstants.STRING_SHARING_ENABLED;
				}
				break;
			}
			// m_confirmType is stored before setupSoftkeys runs, so that call sees a waiting
			// confirm and clears both keys.
			m_confirmType = confirmState;
			if (twoButtonDecline)
			{
				// Both windows sit 64 plus 55 pixels above the bottom of the screen.
				m_engine.initWindowDecline(promptId, 64, m_engine.getHeight() - 64 - 55);
			}
			else if (twoButtonConfirm)
			{
				m_engine.initWindowConfirm(promptId, 64, m_engine.getHeight() - 64 - 55);
			}
			else
			{
				m_engine.initWindowMessageBox(promptId);
			}
			setupSoftkeys();
		}
		
		private void setupSoftkeys()
		{
			int leftState = 0;
			int rightState = 0;
			// The fire key is turned off on every call, and nothing in this method turns it back
			// on.
			m_fireKeyEnabled = false;
			// While a confirm or an SMS is up, both keys stay 0 whatever the state.
			if (!waitingForConfirm() && (!m_showingSms))
			{
				switch (m_state)
				{
				case STATE_INITIAL_BUY_CAR_SMS:
				case STATE_INITIAL_BUY_CAR:
				case STATE_NEW_CAREER_TRANSITION:
				case STATE_SAFEHOUSE_INTRO:
				case STATE_SAFEHOUSE_DRIFT_INTRO:
				case STATE_SAFEHOUSE_DRIFT_FINISHED:
				case STATE_MAINMENU:
					break;
				case STATE_OPTIONS:
					// In the POST phase, after the options state has begun to leave, the right key
					// is not offered.
					if (m_statePhase == STATE_PHASE_POST)
					{
						break;
					}
					rightState = 1;
					break;
				case STATE_OPTIONS_SOUND:
				case STATE_MULTIPLAYER_CARSELECT:
					rightState = 1;
					break;
				case STATE_CAREER_SELL_CAR:
				case STATE_CAREER_CHOOSE_CAR:
					// While the garage is busy, for example driving a car in, no key is offered; a
					// later call is needed once it is idle.
					if (!m_carGarage.isIdle())
					{
						break;
					}
					rightState = 1;
					break;
				case STATE_CAREER_SECTORSELECT:
					// stateTransitionIn calls this with the phase still PRE, so sector select gets
					// its keys only from a later call made in the ACTIVE phase.
					if (m_statePhase != STATE_PHASE_ACTIVE)
					{
						break;
					}
					rightState = 4;
					leftState = 16;
					break;
				case STATE_CAREER_EVENTSELECT:
					if (m_statePhase != STATE_PHASE_ACTIVE)
					{
						break;
					}
					// Sector index 3 takes the same key pair as sector select; every other sector
					// gets 1 and 2.
					if (m_engine.getCurrentRaceSectorIndex() == 3)
					{
						rightState = 4;
						leftState = 16;
					}
					else
					{
						rightState = 1;
						leftState = 2;
					}
					break;
				case STATE_MULTIPLAYER_WAIT:
					rightState = 1;
					leftState = 2;
					break;
				case STATE_CAREER_GARAGE:
					rightState = 1;
					break;
				case STATE_CAREER_BUY_CAR:
					if (!m_carGarage.isIdle())
					{
						break;
					}
					rightState = 1;
					break;
				case STATE_CAREER_VIEW_CAR:
					rightState = 1;
					break;
				case STATE_CAREER_TUNERSHOP:
					rightState = 1;
					break;
				case STATE_CAREER_TUNERSHOP_TYPEMENU:
					rightState = 1;
					break;
				case STATE_CAREER_TUNERSHOP_PERFORMANCE:
					rightState = 1;
					// The left key 8 appears only while the selected performance group has a level
					// left to buy.
					if (!selectedUpgradesLeft())
					{
						break;
					}
					leftState = 8;
					break;
				case STATE_CAREER_TUNERSHOP_BODYKIT:
				case STATE_CAREER_TUNERSHOP_PAINTJOB:
				case STATE_CAREER_TUNERSHOP_SPOILER:
				case STATE_CAREER_TUNERSHOP_SUSHEIGHT:
				case STATE_CAREER_TUNERSHOP_VINYLS:
				case STATE_CAREER_TUNERSHOP_WHEELS:
					rightState = 1;
					leftState = 8;
					break;
				case STATE_HELP:
				case STATE_ABOUT:
				case STATE_ABOUT_MENU:
					rightState = 1;
					break;
				case STATE_GAME_COMPLETE:
					leftState = 2;
					break;
				case STATE_LEADERBOARD:
				case STATE_LEADERBOARDS:
				case STATE_ACHIEVEMENTS:
					rightState = 1;
					break;
				}
			}
			// The right state goes first in the argument order.
			m_engine.setSoftKeys(rightState, leftState);
		}

		private void initializeCarSelect()
		{
			int screenWidth = m_engine.getWidth();
			int screenHeight = m_engine.getHeight();
			CARSELECT_LEFT = 0;
			CARSELECT_TOP = 0;
			CARSELECT_WIDTH = screenWidth;
			CARSELECT_HEIGHT = screenHeight;
			// The 3D width and height are the screen's, swapped; the camera transform gets a
			// quarter turn from postRotate(90, 0, 0, 1) in updateCamera. A 480 by 800 screen gives
			// an aspect of 800/480, about 1.67.
			CARSELECT_WIDTH_3D = screenHeight;
			CARSELECT_HEIGHT_3D = screenWidth;
			ASPECT_RATIO = MathExt.Fdiv(CARSELECT_WIDTH_3D << 16, CARSELECT_HEIGHT_3D << 16);
			m_carCamera = new m3g.Camera();
			AppEngine.setPerspectivex(m_carCamera, CAMERA_FOV_NORMAL, ASPECT_RATIO, CARCAM_NEARCLIP, CARCAM_FARCLIP);
			// The transforms are created before cameraRotate and updateCarSelect, because
			// updateCamera writes into m_carCameraTransform only once it is non-null.
			m_carCameraTransform = new m3g.Transform();
			m_carCameraTransformPreRotate = new m3g.Transform();
			m_carBackground = new m3g.Background();
			int fromHeight = ROTATE_FROM_HEIGHT_STANDARD;
			int atHeight = ROTATE_AT_HEIGHT_STANDARD;
			cameraRotate(true, fromHeight, atHeight, 65536);
			// One update with a step of 1 places the camera before the first frame.
			updateCarSelect(1);
		}
		
		public bool isCurrentCarOwned()
		{
			return m_carSelectOwned;
		}
		
		private void updateCarSelect(int timeStep)
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			m_stateTime += timeStep;
			m_carGarage.update(timeStep);
			// The camera is held still while the garage is busy and moves again once it is idle.
			if (m_carGarage.isIdle())
			{
				updateCamera(timeStep);
			}
			qem.updateAnim(QuadEffectManager.ANIM_CAR_LOCKED_ICON_FADE_IN, timeStep);
		}
		
		public bool showPadlock()
		{
			bool showPadlock;
			// The padlock never shows in multiplayer car select; otherwise it shows for any car
			// not yet unlocked.
			if (m_state == STATE_MULTIPLAYER_CARSELECT)
			{
				return false;
			}
			showPadlock = !m_engine.isCarUnlocked(m_carGarage.getCarIndex());
			return showPadlock;
		}
		
		private void startRace()
		{
			common.Event currentEvent = m_engine.getCurrentEvent();
			// Car parameters, then laps and track, all come from the current event before the
			// scene leaves for STATE_START_GAME.
			m_engine.setCarNowRacingParameters();
			m_engine.setNextRaceNumLaps(currentEvent.laps);
			m_engine.loadTrack(currentEvent.trackId);
			stateTransitionOut(STATE_START_GAME);
		}
		
		private void startRace(int raceType, bool restartRace)
		{
			// Both UDP fields are reset on every start, restart or not, before the race type is
			// looked at.
			UDP.next_race = 0L;
			UDP.nw_id = -1;
			// A restart skips choosing an event, so the current one runs again.
			if (!restartRace)
			{
				switch (raceType)
				{
				case AppEngine.RACE_TYPE_TUTORIAL:
					m_engine.onTutorialStart();
					// The tutorial always uses car 17, sector 4 and event 0.
					m_engine.rmsSetActiveCarIndex(17);
					m_engine.setCurrentRaceSectorIndex(4);
					m_engine.setCurrentRaceEventIndex(0);
					break;
				case AppEngine.RACE_TYPE_QUICK:
					m_engine.setRandomCurrentRaceEvent();
					break;
				case AppEngine.RACE_TYPE_MULTIPLAYER:
					UDP.shutMeDown();
					UDP.startMeUp();
					// The ready message carries the car index, colour, wheel index, two levels of
					// tuner group 1, the bodykit as 1 or 0 and the suspension height.
					UDP.sendReady(m_carGarage.getCarIndex(), m_engine.rmsGetCurrentCarColor(), m_engine.rmsGetCurrentCarWheelIndex(), m_engine.getTunershopCurrentGroupLevel(1, 2), m_engine.getTunershopCurrentGroupLevel(1, 4), m_engine.rmsGetCurrentCarBodyKit() ? 1 : 0, m_engine.rmsGetCurrentCarSusHeight());
					// Multiplayer goes straight to the waiting state, without stateTransitionOut.
					// It returns before any track is loaded, and its soft keys are reset at once.
					m_state = STATE_MULTIPLAYER_WAIT;
					setupSoftkeys();
					return;
				}
			}
			common.Event currentEvent = m_engine.getCurrentEvent();
			m_engine.setRaceParameters(raceType);
			m_engine.setNextRaceNumLaps(currentEvent.laps);
			m_engine.loadTrack(currentEvent.trackId);
			// A career race is flagged as in progress and saved before the scene leaves for the
			// race.
			if (m_engine.isCurrentRaceCareer())
			{
				m_engine.rmsSetRaceInProgress(true);
				m_engine.saveRMSGameData();
			}
			// Multiplayer reaches this point only on a restart: the track is loaded, but the scene
			// waits instead of starting.
			if (raceType == AppEngine.RACE_TYPE_MULTIPLAYER)
			{
				m_state = STATE_MULTIPLAYER_WAIT;
				return;
			}
			stateTransitionOut(STATE_START_GAME);
		}

		private void startNewCareer()
		{
			// The game-exists flag and the zeroed sector and event go into the same save as the
			// reset data.
			m_engine.resetRMSGameData();
			m_engine.setCurrentRaceSectorIndex(0);
			m_engine.setCurrentRaceEventIndex(0);
			m_engine.rmsSetGameExists(true);
			m_engine.saveRMSGameData();
			m_noMoreCarsToPurchase = false;
			initMapScreen();
		}
		
		private bool selectedUpgradesLeft()
		{
			// The result needs an active car: rmsGetActiveCarIndex returning -1 would index
			// outside carLevelArray.
			common.UpgradeType type = m_engine.getTunershopType(m_tunershopUpgradeType);
			int playerCarIndex = m_engine.rmsGetActiveCarIndex();
			int selectedIndex = AppEngine.menuGetSelection(type.menu);
			common.UpgradeGroup group = type.groupArray[selectedIndex];
			int level = group.carLevelArray[playerCarIndex];
			int numLevels = group.itemArray.Length;
			// In the style type, every group but the first counts as having upgrades left.
			if (m_tunershopUpgradeType == TUNERSHOP_GROUP_STYLE && selectedIndex != 0)
			{
				return true;
			}
			// Any level other than the item count counts as upgrades left: with 3 items, level 2
			// gives true and level 3 gives false.
			return !(numLevels - level == 0);
		}

		/// <summary>
		/// The interpolating states 4, 5 and 6 all have bit 4 set, and ROTATING, FIXED and
		/// FREE_LOOK (0, 1, 2) do not. The MASK value 4 equals LINEAR, and isCameraInterpolating
		/// tests that bit.
		/// </summary>
		private enum CameraState
		{
			CAM_STATE_ROTATING,
			CAM_STATE_FIXED,
			CAM_STATE_FREE_LOOK,
			CAM_STATE_INTERPOLATING_LINEAR = 4,
			CAM_STATE_INTERPOLATING_AROUND,
			CAM_STATE_INTERPOLATING_OVER,
			CAM_STATE_INTERPOLATING_MASK = 4
		};

		internal static class DefineConstants
		{
			public const int M3G_TRANSFORM_FIXED = 0;
			public const int M3G_TRANSFORMABLE_FIXED = 0;
		}

		private static readonly int ROTATE_FROM_HEIGHT_STANDARD = 16384;
		private static readonly int ROTATE_AT_HEIGHT_STANDARD = 4587;
		private static readonly int ROTATE_FROM_HEIGHT_TUNERSHOP = 19660;
		private static readonly int ROTATE_AT_HEIGHT_TUNERSHOP = 3276;
		private static readonly int ROTATE_FROM_HEIGHT_TUNERSHOP_VISUALS_MENU = 13107;
		private static readonly int ROTATE_AT_HEIGHT_TUNERSHOP_VISUALS_MENU = 5242;
		private static readonly int ROTATE_FROM_HEIGHT_TUNERSHOP_VISUALS_NOMENU = 16384;
		private static readonly int ROTATE_AT_HEIGHT_TUNERSHOP_VISUALS_NOMENU = 6553;
		private static readonly int[] CAR_STAT_TRANS_ANIM = new int[2]{51,72};
		private static readonly int[] CAR_STAT_X_OFFSET = new int[2]{170,206};
		private static readonly int[] CAR_STAT_ORIENTATION_MESH = new int[2]{92,125};
		private static readonly int[][] CAR_STAT_BAR_GROUPS = new int[][]
		{
			new int[]{25, 26, 27, 28},
			new int[]{29, 30, 31, 32}
		};
		/// <summary>
		/// Filled in the static constructor: the first layout has three animations per bar, padded
		/// with -1 to five; the second has five.
		/// </summary>
		private static readonly int[][][] CAR_STAT_BAR_ANIMS;
		/// <summary>
		/// Eleven rows of six values, as many as m_cameraCoords holds; filled in the static
		/// constructor.
		/// </summary>
		private static readonly int[][] CARCAMERA_ANIMS;
		private static readonly int[] PAINT_JOB_SLIDER_IDS = new int[3]{304,306,308};
		private static readonly int[] QUAD_STARTPOINT_INCOMPLETE = new int[2]{104,107};
		private static readonly int[] QUAD_STARTPOINT_CLEARED = new int[2]{110,112};

		/// <summary>
		/// Builds the two readonly jagged tables that are not given inline initialisers.
		/// </summary>
		static SceneMenu()
		{
			CAR_STAT_BAR_ANIMS = new int[][][]
			{
				new int[][]
				{
					new int[]{39, 40, 41, -1, -1},
					new int[]{42, 43, 44, -1, -1},
					new int[]{45, 46, 47, -1, -1},
					new int[]{48, 49, 50, -1, -1}
				},
				new int[][]
				{
					new int[]{52, 53, 54, 55, 56},
					new int[]{57, 58, 59, 60, 61},
					new int[]{62, 63, 64, 65, 66},
					new int[]{67, 68, 69, 70, 71}
				}
			};
			CARCAMERA_ANIMS = new int[][]
			{
				new int[]{-52428, 19660, 42598, 13107, 9830, 3276},
				new int[]{-68812, 13107, 0, 0, 6553, 0},
				new int[]{50135, 20971, 27852, 98304, 20971, 27852},
				new int[]{-6553, 13107, 58982, 13107, 6553, 0},
				new int[]{-3276, 13107, 42598, 6553, 6553, 13107},
				new int[]{-29491, 9830, 29491, -7864, 3932, 18350},
				new int[]{-32768, 7864, -36044, 0, 6553, -13107},
				new int[]{-16384, 14417, -29491, 0, 11796, -19660},
				new int[]{-16384, 18350, -26214, 0, 15728, -16384},
				new int[]{-36700, 9175, -18350, 0, 4587, 655},
				new int[]{-13107, 0, 9175, 0, 0, 0}
			};
		}

		/// <summary>
		/// Leaves the current state: its menus and overlays are put away, and the next update brings
		/// nextState in (after a running fade has reached its colour).
		/// </summary>
		public void stateTransitionOut(int nextState)
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			// The icon menu is cleared only when it is showing; the title is cleared every time.
			if (m_engine.isIconMenuShowing())
			{
				m_engine.clearIconMenu(true);
			}
			m_engine.clearTitle();
			// Car stats stay up when the next state shows them too, so moving between buy, sell,
			// choose and performance keeps them.
			if (carStatsVisible() && !showsCarStats(nextState))
			{
				clearCarStats();
			}
			// The map stays up while moving between sector and event select, and is hidden only
			// when leaving both for some other state.
			if (nextState != STATE_CAREER_SECTORSELECT && nextState != STATE_CAREER_EVENTSELECT
				&& (m_state == STATE_CAREER_SECTORSELECT || m_state == STATE_CAREER_EVENTSELECT))
			{
				qem.setGroupVisible(GROUP_MAP_BUTTONS, false);
				qem.setGroupVisible(QuadEffectManager.GROUP_MAP, false);
			}
			// The groups below are chosen by the state being left, not by nextState.
			if (m_state == STATE_MAINMENU)
			{
				qem.setGroupVisible(GROUP_MENU_BARS, false);
			}
			if (m_state == STATE_ABOUT_MENU)
			{
				qem.setGroupVisible(QuadEffectManager.GROUP_ABOUT_BUTTONS, false);
			}
			if (m_state == STATE_OPTIONS_SOUND)
			{
				qem.setGroupVisible(QuadEffectManager.GROUP_VOLUMES, false);
			}
			if (m_state == STATE_LEADERBOARD)
			{
				qem.setGroupVisible(QuadEffectManager.GROUP_LEADERBOARD, false);
			}
			if (m_state == STATE_CAREER_TUNERSHOP_PAINTJOB)
			{
				qem.setGroupVisible(QuadEffectManager.GROUP_UPGRADE_PAINTJOB, false);
			}
			if (m_state == STATE_GAME_COMPLETE)
			{
				uninitGameComplete();
			}
			if (m_state == STATE_UPSELL)
			{
				m_engine.freeUpsell();
			}
			// The next state is only recorded here; stateTransitionIn reads m_nextState when it
			// runs.
			m_nextState = nextState;
			m_statePhase = STATE_PHASE_POST;
			m_stateTime = 0;
		}

		/// <summary>
		/// As stateTransitionOut, behind a fade to black.
		/// </summary>
		private void stateTransitionFade(int nextState)
		{
			// The fade starts before the transition-out bookkeeping.
			m_engine.startFadeOut();
			stateTransitionOut(nextState);
		}

		private bool inStateTransition()
		{
			// True in both the PRE and the POST phase.
			return m_statePhase != STATE_PHASE_ACTIVE;
		}

		private bool showsCarStats(int state)
		{
			return state == STATE_CAREER_BUY_CAR || state == STATE_INITIAL_BUY_CAR || state == STATE_CAREER_SELL_CAR
				|| state == STATE_CAREER_CHOOSE_CAR || state == STATE_CAREER_TUNERSHOP_PERFORMANCE;
		}

		public override void pause()
		{
			// The loading thread is told to wait only during loading, and a QUIT is never
			// overwritten.
			if (m_state == STATE_LOADING && m_loadingThreadState != LOADINGTHREAD_STATE_QUIT)
			{
				m_loadingThreadState = LOADINGTHREAD_STATE_WAIT;
			}
		}

		public override void resume()
		{
			// Only WAIT goes back to IDLE; QUIT set by end stays.
			if (m_loadingThreadState == LOADINGTHREAD_STATE_WAIT)
			{
				m_loadingThreadState = LOADINGTHREAD_STATE_IDLE;
			}
		}

		public override void end()
		{
			// QUIT is set first, before the title, menu, sounds and garage are released.
			m_loadingThreadState = LOADINGTHREAD_STATE_QUIT;
			m_engine.clearTitle();
			if (m_engine.isIconMenuShowing())
			{
				m_engine.clearIconMenu(true);
			}
			unloadSounds();
			m_carGarage.Dispose();
		}

		private bool isCameraInterpolating()
		{
			// Bit 4 marks the three interpolating states.
			return ((int) m_camState & (int) CameraState.CAM_STATE_INTERPOLATING_MASK) != 0;
		}

		/// <summary>
		/// Moves the menu camera one step: the orbit turns, free look follows its velocity and zoom,
		/// an interpolation runs over m_camInterpolationDuration and then hands over to the next
		/// camera state. The eye and target end in m_cameraCoords and the camera transform.
		/// </summary>
		private void updateCamera(int timeStep)
		{
			m_camStateTime += timeStep;
			int[] c = m_cameraCoords;
			switch (m_camState)
			{
			case CameraState.CAM_STATE_ROTATING:
				// The azimuth grows linearly with m_camStateTime at ROTATE_SPEED_F from its start
				// value, so the orbit keeps turning for as long as the state lasts.
				calculateRotationPositionFromAzimuth(ref m_cameraCoordsDest, m_initialRotateAzimuthF + m_camStateTime * ROTATE_SPEED_F, m_cameraDist);
				midp.System.arraycopy(m_cameraCoordsDest, 0, c, 0, 6);
				break;
			case CameraState.CAM_STATE_FIXED:
				midp.System.arraycopy(m_cameraCoordsDest, 0, c, 0, 6);
				break;
			case CameraState.CAM_STATE_FREE_LOOK:
				{
					// Velocity eases a quarter of the way to its target on each update: current 0
					// and target 400 give 100, 175, 231 and so on.
					m_freeLookVelocityCurrent += (m_freeLookVelocityDest - m_freeLookVelocityCurrent) >> 2;
					// In free look the From array holds azimuth, pitch and distance in slots 0 to
					// 2, not coordinates. The azimuth advances by velocity times timeStep.
					m_cameraInterpFromCoords[0] += MathExt.Fmul(m_freeLookVelocityCurrent, timeStep << 6) >> 6;
					// Distance eases a quarter of the remaining gap toward the zoom target on each
					// update.
					m_cameraInterpFromCoords[2] += (m_cameraInterpToCoords[2] - m_cameraInterpFromCoords[2]) >> 2;
					int az = MathExt.Fmul(m_cameraInterpFromCoords[0], DEG_TO_RAD_F);
					// Only the value used is clamped to MIN_PITCH..MAX_PITCH; the stored pitch in
					// slot 1 keeps whatever it had.
					int el = MathExt.Fmul(midp.Math.max(MIN_PITCH, midp.Math.min(MAX_PITCH, m_cameraInterpFromCoords[1])), DEG_TO_RAD_F);
					// Spherical to Cartesian: xz = dist cos(el), x = xz cos(az), y = dist sin(el),
					// z = xz sin(az). The target is copied from the To array's slots 3 to 5.
					int xz = MathExt.Fmul(m_cameraInterpFromCoords[2], MathExt.Fcos(el));
					c[0] = MathExt.Fmul(xz, MathExt.Fcos(az));
					c[1] = MathExt.Fmul(m_cameraInterpFromCoords[2], MathExt.Fsin(el));
					c[2] = MathExt.Fmul(xz, MathExt.Fsin(az));
					c[3] = m_cameraInterpToCoords[3];
					c[4] = m_cameraInterpToCoords[4];
					c[5] = m_cameraInterpToCoords[5];
					// The destination copy means a later switch to FIXED starts from where free
					// look left the camera.
					midp.System.arraycopy(c, 0, m_cameraCoordsDest, 0, 6);
					break;
				}
			default:
				{
					// t is the elapsed fraction of the duration, with 65536 as one and capped
					// there: duration 500 and time 250 give 32768. A duration of 0 or less
					// finishes at once.
					int t = (m_camInterpolationDuration <= 0) ? 65536
						: midp.Math.min(65536, MathExt.Fdiv(m_camStateTime << 16, m_camInterpolationDuration << 16));
					int[] f = m_cameraInterpFromCoords;
					int[] to = m_cameraInterpToCoords;
					if (m_camState == CameraState.CAM_STATE_INTERPOLATING_AROUND)
					{
						// eye on a sphere: angles and radius interpolate, the target moves straight
						int r = MathExt.Fmul(MathExt.Fmul(m_interpolateAroundParaAF, t), t) + MathExt.Fmul(m_interpolateAroundParaBF, t) + f[2];
						// Azimuth and elevation move linearly in the From and To arrays' slots 0
						// and 1.
						int az = f[0] + MathExt.Fmul(to[0] - f[0], t);
						int el = f[1] + MathExt.Fmul(to[1] - f[1], t);
						int xz = MathExt.Fmul(r, MathExt.Fcos(el));
						c[0] = MathExt.Fmul(xz, MathExt.Fcos(az));
						c[1] = MathExt.Fmul(r, MathExt.Fsin(el));
						c[2] = MathExt.Fmul(xz, MathExt.Fsin(az));
						for (int i = 3; i < 6; i++)
						{
							c[i] = f[i] + MathExt.Fmul(to[i] - f[i], t);
						}
					}
					else
					{
						// eye moves straight (over a curve in height for OVER), the view turns by angle
						for (int i = 0; i < 3; i++)
						{
							// Here slots 0 to 2 are the eye position and move in a straight line.
							c[i] = f[i] + MathExt.Fmul(to[i] - f[i], t);
						}
						if (m_camState == CameraState.CAM_STATE_INTERPOLATING_OVER)
						{
							// OVER replaces the straight height with the same quadratic in t,
							// starting from f[1].
							c[1] = MathExt.Fmul(MathExt.Fmul(m_interpolateAroundParaAF, t), t) + MathExt.Fmul(m_interpolateAroundParaBF, t) + f[1];
						}
						// In these states slots 3 to 5 of From and To hold view azimuth, elevation
						// and distance. The target is then placed that far from the eye in that
						// direction.
						int az = f[3] + MathExt.Fmul(to[3] - f[3], t);
						int el = f[4] + MathExt.Fmul(to[4] - f[4], t);
						int dist = f[5] + MathExt.Fmul(to[5] - f[5], t);
						int xz = MathExt.Fmul(dist, MathExt.Fcos(el));
						c[3] = c[0] + MathExt.Fmul(xz, MathExt.Fcos(az));
						c[4] = c[1] + MathExt.Fmul(dist, MathExt.Fsin(el));
						c[5] = c[2] + MathExt.Fmul(xz, MathExt.Fsin(az));
					}
					midp.System.arraycopy(c, 0, m_cameraCoordsDest, 0, 6);
					// At t = 65536 the state hands over to m_camNextState and the state clock
					// restarts.
					if (t == 65536)
					{
						m_camState = m_camNextState;
						m_camStateTime = 0;
					}
					break;
				}
			}
			// The transform is still null before initializeCarSelect has run.
			if (m_carCameraTransform != null)
			{
				AppEngine.helperCreateLookAtTransform(m_carCameraTransform, c[0], c[1], c[2], c[3], c[4], c[5]);
				m_carCameraTransformPreRotate.@set(m_carCameraTransform);
				m_carCameraTransform.postRotate(90f, 0f, 0f, 1f);
			}
		}

		private void initStateMainMenu()
		{
			// Re-entering the main menu from itself keeps the car and the camera; coming from any
			// other state reloads the active car, if there is one, and restarts the orbit.
			if (m_prevState != STATE_MAINMENU)
			{
				m_carSelectOwned = true;
				m_carGarage.setEnvironment(SceneMenuGarage.ENV_GARAGE);
				if (m_engine.rmsGetActiveCarIndex() != -1)
				{
					m_carGarage.loadCar(m_engine.rmsGetActiveCarIndex());
				}
				cameraRotate(false, ROTATE_FROM_HEIGHT_STANDARD, ROTATE_AT_HEIGHT_STANDARD, DEFAULT_CAMERA_DIST);
			}
			// the string items that processMenuSelect acts on: race, quick race, garage, options,
			// help, more games, the upsell in the trial, and the drift events once open
			AppEngine.menuClear(m_menuMain);
			// The second item is the plain string id 188; the others come from MAIN_MENU_STRINGS.
			AppEngine.menuAppendItem(m_menuMain, MAIN_MENU_STRINGS[MENU_ICON_RACE]);
			AppEngine.menuAppendItem(m_menuMain, 188);
			AppEngine.menuAppendItem(m_menuMain, MAIN_MENU_STRINGS[MENU_ICON_MY_CARS]);
			AppEngine.menuAppendItem(m_menuMain, MAIN_MENU_STRINGS[MENU_ICON_OPTIONS]);
			AppEngine.menuAppendItem(m_menuMain, MAIN_MENU_STRINGS[MENU_ICON_HELP]);
			AppEngine.menuAppendItem(m_menuMain, MAIN_MENU_STRINGS[MENU_ICON_MORE_GAMES]);
			if (Game1.IsTrialMode)
			{
				AppEngine.menuAppendItem(m_menuMain, 501);
			}
			// The drift item is added only after every career event has been cleared.
			if (m_engine.getEventClearedCount() >= AppEngine.NUM_CAREER_EVENTS)
			{
				AppEngine.menuAppendItem(m_menuMain, MAIN_MENU_STRINGS[MENU_ICON_DRIFTMODE]);
			}
			AppEngine.menuSetSelection(m_menuMain, 0);
			// The unlock button is created once, in trial mode, and kept afterwards.
			if (Game1.IsTrialMode && btnUnlock == null)
			{
				btnUnlock = new XNAUnlockFullVersion.Button(618, m_engine.getWidth() - 70, 40, showUnlockFullGamePopup);
			}
			// curX is set after initMenuMain, so it uses the icon count that call leaves. The
			// icons start one spacing per icon to the left and scroll on.
			initMenuMain();
			itemSelected = -1;
			itemToProcess = -1;
			scrollState = SCROLL_STATE_SCROLL_ON;
			curX = -SCROLL_X_SPACING * curNumIcons;
		}

		private void initVolumesState()
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			qem.setGroupVisible(QuadEffectManager.GROUP_VOLUMES, true);
			qem.playAnim(QuadEffectManager.ANIM_VOLUMES_FADE, 0);
			setVolumeBars();
			// -1 means that no volume bar is held.
			m_volumePressedBar = -1;
			m_engine.initTitle(230, 181);
		}

		private void initIntro()
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			// The result of loading the intro quads is kept in m_introQuadsLoaded.
			m_introQuadsLoaded = qem.loadQuads(QuadEffectManager.GROUP_LOAD_INTRO, 0);
			qem.setGroupVisible(QuadEffectManager.GROUP_LOAD_INTRO, true);
			qem.playAnim(QuadEffectManager.ANIM_LOAD_INTRO_START, 0);
			qem.playAnim(QuadEffectManager.ANIM_LOAD_INTRO_COP_LIGHTS, 0);
			m_engine.startFadeIn();
		}

		/// <summary>
		/// Saving failed: the answer to the file-save-error confirm goes on with the race or back
		/// to the menu.
		/// </summary>
		private void initStateFileSaveError()
		{
			confirm(CONFIRM_FILESAVEERROR);
		}

		private void initConfirmBlankBg()
		{
			// A pending confirm type is used once and then reset to CONFIRM_INVALID, so entering
			// the state again opens no dialog.
			if (m_confirmTypeBlankBg != CONFIRM_INVALID)
			{
				confirm((byte) m_confirmTypeBlankBg);
				m_confirmTypeBlankBg = CONFIRM_INVALID;
			}
		}

		private void initStatePSA()
		{
			// This state only fades in; it sets up nothing else.
			m_engine.startFadeIn();
		}

		private void initStateCallToAction()
		{
			// Like the PSA state, this state only fades in.
			m_engine.startFadeIn();
		}

		/// <summary>
		/// Shows an SMS window with the text stringId; the state goes on when it is dismissed. p1
		/// and p2 are not strings, and nothing here tells what else they select: they are not read.
		/// </summary>
		private void showSms(int stringId, int p1, int p2)
		{
			// setupSoftkeys is not called here; while m_showingSms is true its next call blanks
			// both keys.
			m_showingSms = true;
			m_smsDismissed = false;
			m_engine.initWindowSms(stringId);
		}

		/// <summary>
		/// The cars on sale: every buyable car not owned, selected at the first.
		/// </summary>
		private void initMenuCareerBuyCar()
		{
			// The menu is sized for every buyable car, enough for all of them, since owned cars
			// are left out.
			int numTotal = m_engine.getNumCarsBuyable();
			if (m_menuCarBuy == null)
			{
				m_menuCarBuy = AppEngine.menuMake(numTotal);
			}
			AppEngine.menuClear(m_menuCarBuy);
			for (int i = 0; i < numTotal; i++)
			{
				bool owned = false;
				// Each buyable car is checked against every owned slot: 6 buyable with 0 and 3
				// owned gives the items 1, 2, 4 and 5.
				for (int j = 0; j < m_engine.getCareerNumCarsOwned(); j++)
				{
					owned |= m_engine.getNthOwnedCar((sbyte) j) == i;
				}
				if (!owned)
				{
					AppEngine.menuAppendItem(m_menuCarBuy, i);
				}
			}
			m_noMoreCarsToPurchase = AppEngine.menuGetLength(m_menuCarBuy) == 0;
			// m_menuCarChoose now refers to the same menu object as m_menuCarBuy.
			m_menuCarChoose = m_menuCarBuy;
			// With an empty menu no car is loaded, and the garage keeps whatever it showed before.
			if (!m_noMoreCarsToPurchase)
			{
				AppEngine.menuSetSelection(m_menuCarBuy, 0);
				m_carGarage.loadCar(AppEngine.menuGetSelectedItem(m_menuCarBuy));
			}
		}

		/// <summary>
		/// The price of carIndex on the cost backing, or the locked mark for a locked car.
		/// </summary>
		private void setCarPrice(byte carIndex)
		{
			// A locked car returns before the price buffer is written, so that buffer keeps its
			// previous text.
			if (!m_engine.isCarUnlocked(carIndex))
			{
				m_carPriceOffset = COST_BACKING_LOCKED;
				return;
			}
			m_carPriceOffset = COST_BACKING_NO_STRING;
			// While selling the price is the car's career worth; otherwise it is the shop price.
			int price = (m_state == STATE_CAREER_SELL_CAR) ? m_engine.getCareerCarWorth(carIndex) : m_engine.getCarPrice(carIndex);
			m_stringBufferCarPrice.toString();
			m_engine.copyString(m_stringBufferCarPrice, "");
			m_engine.moneyToSDKString(price, m_stringBufferCarPrice);
		}

		private void setPlayerCashString()
		{
			m_engine.copyString(m_stringBufferTotalCash, "");
			m_engine.moneyToSDKString(m_engine.rmsGetCareerMoney(), m_stringBufferTotalCash);
		}

		private void initCareerTunerShop()
		{
			// m_menuTunershop is used as it is; nothing here builds it.
			m_engine.initIconMenu(ref m_menuTunershop, ref m_menuTunershopIcons, m_engine.getHeight() - 40);
			m_engine.initTitle(250, 84);
			cameraRotate(false, ROTATE_FROM_HEIGHT_TUNERSHOP, ROTATE_AT_HEIGHT_TUNERSHOP, TUNER_CAMERA_DIST);
		}

		private void initCareerTunerShopSubMenu()
		{
			common.UpgradeType type = m_engine.getTunershopType(m_tunershopUpgradeType);
			// A new icon array is made on every entry, one per group. It is passed by ref together
			// with type.menu, so initIconMenu may replace either.
			int[] icons = new int[type.groupArray.Length];
			m_engine.initIconMenu(ref type.menu, ref icons, m_engine.getHeight() - 40);
			m_engine.initTitle(m_tunershopUpgradeType == TUNERSHOP_GROUP_PERFORMANCE ? 251 : 252, 250);
			cameraRotate(false, ROTATE_FROM_HEIGHT_TUNERSHOP_VISUALS_MENU, ROTATE_AT_HEIGHT_TUNERSHOP_VISUALS_MENU, TUNER_CAMERA_DIST);
		}

		private void initTunerShopPerformanceUpgrade()
		{
			setPlayerCashString();
			initCarUpgradeStats(m_engine.rmsGetActiveCarIndex());
			m_engine.initTitle(251, 250);
		}

		/// <summary>
		/// The visual upgrades start from what the car has fitted, seen from the camera of the
		/// part, with the cash and the price shown.
		/// </summary>
		private void initCareerTunerShopVisual(int titleId, int level, int camera)
		{
			// The fitted level is kept as the starting value of the visual upgrade.
			m_tunershopLastValue = level;
			setPlayerCashString();
			m_carPriceOffset = COST_BACKING_NO_STRING;
			m_engine.copyString(m_stringBufferCarPrice, "");
			m_engine.moneyToSDKString(getCurrentCarUpgradePrice(), m_stringBufferCarPrice);
			m_engine.initTitle(titleId, 252);
			// Camera -1 orbits at the no-menu heights; any other value is a fixed camera point.
			if (camera == -1)
			{
				cameraRotate(false, ROTATE_FROM_HEIGHT_TUNERSHOP_VISUALS_NOMENU, ROTATE_AT_HEIGHT_TUNERSHOP_VISUALS_NOMENU, TUNER_CAMERA_DIST);
			}
			else
			{
				cameraMoveToFixedPoint(camera, false);
			}
		}

		private void initCareerTunerShopBodyKit()
		{
			bool bodyKit = m_engine.rmsGetCurrentCarBodyKit();
			// Model and reflection show the opposite of what is fitted: the kit appears when none
			// is fitted and disappears when one is.
			m_carGarage.getCarModel().setVisibilityBodykit(!bodyKit);
			m_carGarage.getCarModelReflection().setVisibilityBodykit(!bodyKit);
			initCareerTunerShopVisual(bodyKit ? 543 : 274, bodyKit ? 1 : 0, -1);
		}

		private void initCareerTunerShopPaintJob()
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			// The quads are loaded before the group is made visible and its animation starts.
			qem.loadQuads(QuadEffectManager.GROUP_UPGRADE_PAINTJOB);
			qem.setGroupVisible(QuadEffectManager.GROUP_UPGRADE_PAINTJOB, true);
			qem.playAnim(QuadEffectManager.ANIM_UPGRADE_PAINTJOB_TRANS_IN, 0);
			// -1 means that no slider is held.
			m_tunershopPaintJobPressedSlider = -1;
			initCareerTunerShopVisual(276, m_engine.rmsGetCurrentCarColor(), -1);
		}

		private void initCareerTunerShopSpoiler()
		{
			initCareerTunerShopVisual(278, m_engine.getTunershopCurrentGroupLevel(TUNERSHOP_GROUP_STYLE, AppEngine.ACC_VIS_SPOILER), CAM_ANIM_TSHOP_SPOILER);
		}

		private void initCareerTunerShopSusHeight()
		{
			m_tunershopSusHeightDragStartY = -1;
			initCareerTunerShopVisual(296, m_engine.rmsGetCurrentCarSusHeight(), CAM_ANIM_WALL);
		}

		private void initCareerTunerShopVinyls()
		{
			initCareerTunerShopVisual(298, m_engine.getTunershopCurrentGroupLevel(TUNERSHOP_GROUP_STYLE, TUNERSHOP_GROUP_STYLE_VINYLS), CAM_ANIM_TSHOP_VINYLS);
		}

		private void initCareerTunerShopWheels()
		{
			initCareerTunerShopVisual(313, m_engine.rmsGetCurrentCarWheelIndex(), CAM_ANIM_TSHOP_WHEELS);
		}

		/// <summary>
		/// A visual part is locked until the events that unlock its level are cleared: one level per
		/// sector of 8 events.
		/// </summary>
		private bool isVisUpgradeLocked(int group, int level)
		{
			// With 17 events cleared, 17 >> 3 = 2, so levels up to 2 are open and level 3 is
			// locked; the colour group is never locked.
			return (m_engine.getEventClearedCount() >> 3) < level && group != TUNERSHOP_GROUP_STYLE_COLOR;
		}

		/// <summary>
		/// The colour from the three sliders: hue, saturation and value, each the knob's place on
		/// its bar from the bottom.
		/// </summary>
		private void applyPaintJobSlidersToCarColor()
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			int[] hsv = new int[TSHOP_COLOR_BAR_NUM];
			for (int i = 0; i < TSHOP_COLOR_BAR_NUM; i++)
			{
				// Each bar's mesh id is one below its knob's.
				int bar = PAINT_JOB_SLIDER_IDS[i] - 1;
				int half = qem.getMeshHeight(PAINT_JOB_SLIDER_IDS[i]) >> 1;
				// The range is the bar height less the knob height, and at least 1, so the
				// division below cannot be by zero.
				int range = midp.Math.max(1, qem.getMeshHeight(bar) - (half << 1));
				// The value is 0 when the knob's getMeshY equals the bar bottom minus half the
				// knob height, and 255 when it is a full range higher.
				hsv[i] = ((qem.getMeshBottom(bar) - half - qem.getMeshY(PAINT_JOB_SLIDER_IDS[i])) * 255) / range;
			}
			// Hue 0..255 times 6 gives 0..1530. The sector is h / 256, capped at 5, and frac is
			// the rest; hue 128 gives sector 3 and frac 0.
			int h = hsv[TSHOP_COLOR_BAR_H] * 6;
			int s = hsv[TSHOP_COLOR_BAR_S];
			int v = hsv[TSHOP_COLOR_BAR_V];
			int sector = midp.Math.min(5, h / 256);
			int frac = h - sector * 256;
			// p, q and t are the usual HSV-to-RGB mixes. With s = v = 255 and frac 0, sector 3
			// gives (0, 255, 255).
			int p = v * (255 - s) / 255;
			int q = v * (255 - s * frac / 255) / 255;
			int t = v * (255 - s * (255 - frac) / 255) / 255;
			int[][] rgb = { new int[] { v, t, p }, new int[] { q, v, p }, new int[] { p, v, t },
			                new int[] { p, q, v }, new int[] { t, p, v }, new int[] { v, p, q } };
			// The colour is packed as 0xRRGGBB and stored as the last value, then applied to the
			// car and its reflection.
			int color = (rgb[sector][0] << 16) | (rgb[sector][1] << 8) | rgb[sector][2];
			m_tunershopLastValue = color;
			m_carGarage.getCarModel().setCarColor(color);
			m_carGarage.getCarModelReflection().setCarColor(color);
		}

		private void initEventSelect()
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			int secIndex = m_engine.getCurrentRaceSectorIndex();
			common.Sector sector = m_engine.getSector(secIndex);
			qem.setGroupVisible(QuadEffectManager.GROUP_MAP, true);
			qem.setGroupVisible(sector.mapGroup, true);
			initMapScreen();
			qem.playAnim(sector.mapTransEventInAnim, 0);
			// Each sector remembers the event last chosen in it; -1 means it has none yet.
			int evtIndex = m_sectorSelectedEventIndex[secIndex];
			if (evtIndex == -1)
			{
				// the first event still to clear, else the last one
				evtIndex = 0;
				// The index advances while the current event is cleared and the next is unlocked:
				// with 0 and 1 cleared and 2 unlocked, it stops at 2. With everything cleared, it
				// stops at the last event.
				while (evtIndex < sector.eventArray.Length - 1 && m_engine.getEventClearedStatus(secIndex, evtIndex)
					&& m_engine.isEventUnlocked(secIndex, evtIndex + 1))
				{
					evtIndex++;
				}
			}
			// The current event is set before the track display and the window values, both of
			// which read it from the engine.
			m_engine.setCurrentRaceEventIndex(evtIndex);
			m_sectorSelectedEventIndex[secIndex] = evtIndex;
			resetEventSelectTrackDisplay();
			setEventSelectWindowValues();
			// The media call comes last, after the event texts are set.
			m_engine.getMediaManager().playMedia(MediaManager.GROUP_MENU, 4, 100);
		}

		/// <summary>
		/// Only the chosen event shows its track and end point; every event shows its start.
		/// </summary>
		private void resetEventSelectTrackDisplay()
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			common.Sector sector = m_engine.getCurrentSector();
			int chosen = m_engine.getCurrentRaceEventIndex();
			// all hidden first: events may share a track or finish mesh
			for (int i = 0; i < sector.eventArray.Length; i++)
			{
				common.Event evt = sector.eventArray[i];
				qem.setMeshVisible(evt.mapTrackStart, true);
				qem.setMeshVisible(evt.mapTrackMesh, false);
				qem.setMeshVisible(evt.mapTrackEnd, false);
			}
			// The chosen index from the engine must lie inside eventArray.
			qem.setMeshVisible(sector.eventArray[chosen].mapTrackMesh, true);
			qem.setMeshVisible(sector.eventArray[chosen].mapTrackEnd, true);
			qem.playAnim(QuadEffectManager.ANIM_MAP_EVENT_TRACK, 0);
		}

		/// <summary>
		/// The texts of the chosen event's details: number, laps, reward and the records.
		/// </summary>
		private void setEventSelectWindowValues()
		{
			int secIndex = m_engine.getCurrentRaceSectorIndex();
			int evtIndex = m_engine.getCurrentRaceEventIndex();
			common.Event evt = m_engine.getCurrentEvent();
			m_engine.copyString(m_stringBufferEventNum, 226);
			m_engine.appendString(m_stringBufferEventNum, " ");
			m_engine.appendInt(m_stringBufferEventNum, evtIndex + 1);
			m_engine.copyString(m_stringBufferLaps, 222);
			m_engine.appendString(m_stringBufferLaps, " ");
			m_engine.appendInt(m_stringBufferLaps, evt.laps);
			m_engine.copyString(m_stringBufferCashReward, 223);
			m_engine.appendString(m_stringBufferCashReward, " ");
			// The money text goes into a borrowed buffer, which is returned once it has been
			// appended.
			dravonix.SDKStringIM money = AppEngine.getStringBuffer();
			m_engine.moneyToSDKString(evt.purse, money);
			m_engine.appendString(m_stringBufferCashReward, money);
			AppEngine.releaseStringBuffer(money);
			m_engine.copyString(m_stringBufferReqTakedowns, "");
			m_engine.appendInt(m_stringBufferReqTakedowns, evt.requiredTakedowns);
			m_engine.copyString(m_stringBufferTargetBounty, "");
			m_engine.appendInt(m_stringBufferTargetBounty, evt.costTarget);
			m_engine.copyString(m_stringBufferBestTime, "");
			// The record is written once and copied into three more buffers, so all four show the
			// same text; the length text stays empty.
			m_engine.setRecordForEventToString(m_stringBufferBestTime, secIndex, evtIndex);
			m_engine.copyString(m_stringBufferBestRaceTime, m_stringBufferBestTime);
			m_engine.copyString(m_stringBufferFastestLap, m_stringBufferBestTime);
			m_engine.copyString(m_stringBufferBestBounty, m_stringBufferBestTime);
			m_engine.copyString(m_stringBufferLength, "");
		}

		/// <summary>
		/// The last career event is cleared: the banner of group 12 slides in over the garage seen
		/// from the roof camera of updateGameComplete.
		/// </summary>
		private void initGameComplete()
		{
			QuadEffectManager qem = m_engine.getQuadEffectManager();
			qem.loadQuads(QuadEffectManager.GROUP_GAME_COMPLETE);
			qem.setGroupVisible(QuadEffectManager.GROUP_GAME_COMPLETE, true);
			// The banner starts at the screen's right edge, scaled by 65536 (<<16), and
			// updateGameComplete slides it left from there.
			qem.setMeshPosition(QuadEffectManager.MESH_GAME_COMPLETE_BANNER, m_engine.getWidth() << 16, GAME_COMPLETE_BANNER_TOP, GAME_COMPLETE_BANNER_ANCHOR);
			qem.playAnim(QuadEffectManager.ANIM_GAME_COMPLETE_FLASH, 0);
			m_carGarage.getCarModel().setVisibilityShadow(false);
			m_carGarage.getCarModelReflection().getRenderGroup().setRenderingEnable(false);
			m_carGarage.setEnvironment(SceneMenuGarage.ENV_ALLEY);
			m_gameCompleteState = GAME_COMPLETE_STATE_INITIAL_FLASH;
			// A zero timer means nothing counts down until the first flash ends.
			m_gameCompleteTimer = 0;
			// The text is wrapped once here; renderGameComplete only draws it.
			m_engine.wrapString(562, GAME_COMPLETE_FONT, GAME_COMPLETE_LINE_WIDTH);
		}

		/// <summary>
		/// The about links open in the browser screen; the task opens the address set on the WebView.
		/// </summary>
		private void initAboutBrowser()
		{
			// The task is created before the scene leaves for STATE_ABOUT_BROWSER.
			m_browserTask = new BrowserTask(m_webView);
			stateTransitionOut(STATE_ABOUT_BROWSER);
		}
	}
}
