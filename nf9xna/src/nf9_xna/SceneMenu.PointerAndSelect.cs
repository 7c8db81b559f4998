/*
 * Routes touch input for the menu scene. processPointer filters pointer messages, then sends
 * releases to the current menu state, where they go to soft-key checks, mesh hit tests and
 * tunershop previews; presses and drags on the tunershop paint and suspension screens go to the
 * slider helpers instead. processMenuSelect acts on each state's current selection, mostly by
 * opening a confirm dialog or starting a state transition. The helpers share fields with
 * processPointer: m_tunershopPaintJobPressedSlider and m_tunershopSusHeightDragStartY are set on
 * press, used during drags and reset to -1 on release, while m_tunershopLastValue holds the
 * previewed item or suspension value that processMenuSelect later checks and prices.
 */
using System;
using System.Linq;
using midp;


namespace nf9_xna
{
    public partial class SceneMenu: Scene
    {
        /// <summary>
        /// Handles one pointer message at screen pixel x, y for pointer pointerNum; tapCount is not
        /// read. The checks run in a fixed order: empty message, non-release messages, SMS overlay,
        /// running transition, open confirm dialog, and only then the per-state switch. A dialog or
        /// transition therefore always takes a tap before the screen under it does.
        /// </summary>
        public override void processPointer(int message, int x, int y, int pointerNum, int tapCount)
        {
            // The media and effect managers and the screen height are fetched once here and shared
            // by the tunershop preview, map, page-flip and leaderboard cases below.
            MediaManager mgrMedia = m_engine.getMediaManager();
            QuadEffectManager mgrFX = m_engine.getQuadEffectManager();
            int i_height = m_engine.getHeight();

            // POINTER_EVENT_NONE carries no action and is dropped before any state is read or
            // changed.
            if (message == (int) PointerEvent.POINTER_EVENT_NONE)
            {
                return;
            }

            // A touch acts on its release (a press would act again on the screen it leads to);
            // the main menu, the volume bars and the purchase buttons follow presses and drags
            // themselves, and the tuner shop's sliders are dragged.
            if (message != (int) PointerEvent.POINTER_EVENT_RELEASED && m_state != STATE_MAINMENU
                && m_state != STATE_OPTIONS_SOUND && m_state != STATE_PURCHASE_FULL_VERSION)
            {
                // Presses and drags reach the slider helpers only while the state is fully active
                // and no confirm is open, so a slider cannot move during a transition or under a
                // dialog. Either way these messages return here and never reach the release
                // handling below.
                if (m_statePhase == STATE_PHASE_ACTIVE && !waitingForConfirm())
                {
                    processPointerSliders(message, x, y);
                }
                return;
            }

            // While the SMS overlay is up and not yet dismissed it swallows every tap. Only a soft
            // key whose ID is exactly 2 dismisses it and advances the page, and the dismissed flag
            // keeps the overlay from being handled a second time.
            if (m_showingSms && !m_smsDismissed)
            {
                if (m_engine.getSoftKeyCommandIDAt(x, y) == 2)
                {
                    m_smsDismissed = true;
                    m_engine.nextPage();
                }
                return;
            }

            // A tap during a state transition is ignored, so a second selection cannot start while
            // the screen is still changing.
            if (inStateTransition()) {
                return;
            }

            // With a confirm dialog open the tap goes only to the dialog's handler, never to the
            // screen behind it.
            if (waitingForConfirm())
            {
                processPointerReleaseConfirm(x, y, pointerNum);
                return;
            }

            switch (m_state)
            {
                // These list-style states share one path. Main menu messages, which include
                // presses and drags for that state, go to processMainMenu first; the other states
                // rely only on the icon menu and the back soft key.
                case STATE_MAINMENU:
                case STATE_OPTIONS:
                case STATE_CAREER_GARAGE:
                case STATE_CAREER_TUNERSHOP:
                case STATE_CAREER_TUNERSHOP_TYPEMENU:
                    if (m_state == STATE_MAINMENU)
                    {
                        processMainMenu(message, x, y);
                    }
                    // If the icon menu was being dragged, this release ends the drag and the
                    // soft-key check is skipped, so letting go over the back key after a drag does
                    // not also go back.
                    if (m_engine.isIconMenuDragging())
                    {
                        m_engine.iconMenuReleased(x, y, pointerNum);
                        break;
                    }
                    // Soft-key IDs at a point are a bit set; bit 1 set at the touch point runs the
                    // back action.
                    if ((m_engine.getSoftKeyCommandIDAt(x, y) & 1) != 0)
                    {
                        processMenuBack();
                    }
                    break;
                // Bit 8 is tested before bit 1, so a point reporting both bits selects rather than
                // goes back.
                case STATE_CAREER_TUNERSHOP_PERFORMANCE:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 8) != 0)
                        {
                            processMenuSelect();
                        }
                        else if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                        }
                        break;
                    }
                // The sound options handler gets every message kind, so it sees presses and drags
                // as well as releases.
                case STATE_OPTIONS_SOUND:
                    processPointerOptionsSound(message, x, y, pointerNum);
                    break;
                // Body kit screen uses the same select-before-back soft-key order as the
                // performance screen, with no free look preview.
                case STATE_CAREER_TUNERSHOP_BODYKIT:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 8) != 0)
                        {
                            processMenuSelect();
                        }
                        else if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                        }
                        break;
                    }
                case STATE_CAREER_TUNERSHOP_PAINTJOB:
                    // Released from dragging paint job slider?
                    if (m_tunershopPaintJobPressedSlider != -1)
                    {
                        // Ending a slider drag only clears the held slider, so lifting a finger
                        // over a soft key after dragging does not also buy or go back.
                        m_tunershopPaintJobPressedSlider = -1;
                    }
                    else
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 8) != 0)
                        {
                            processMenuSelect();
                        }
                        else if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                        }
                    }
                    break;
                // Besides the soft keys, a tap strictly inside the free look band, below
                // FREE_LOOK_TOP and above the screen height minus FREE_LOOK_BOTTOM, cycles the
                // previewed spoiler.
                case STATE_CAREER_TUNERSHOP_SPOILER:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 8) != 0)
                        {
                            processMenuSelect();
                        }
                        else if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                        }
                        else if ((y > FREE_LOOK_TOP) && (y < i_height - FREE_LOOK_BOTTOM))
                        {
                            // Reads the level fitted to the active car for visual type 1 at the
                            // type menu's current selection, so the cycle below can skip the item
                            // already fitted.
                            int cIndex = m_engine.rmsGetActiveCarIndex();
                            common.UpgradeType tt = m_engine.getTunershopType(1);
                            int vIndex = AppEngine.menuGetSelection(tt.menu);
                            int vCurrent = m_engine.getCarAccessoryLevel(cIndex, 1, vIndex);
                            common.UpgradeGroup ug_spoilers = m_engine.getTunershopGroup(1, 2);
                            // Advances m_tunershopLastValue by one modulo the spoiler group's item
                            // count and repeats while it equals the fitted level. Example: 4
                            // spoilers, last value 1, fitted 2: the first step gives 2, which
                            // matches, so it moves on to 3; a later tap from 3 wraps to 0.
                            do
                            {
                                m_tunershopLastValue = (m_tunershopLastValue + 1) % ug_spoilers.itemArray.Length;
                            }
                            while (m_tunershopLastValue == vCurrent);
                            // The car model and its reflection load the same spoiler so the
                            // mirrored image matches the car.
                            m_carGarage.getCarModel().loadSpoiler(m_tunershopLastValue);
                            m_carGarage.getCarModelReflection().loadSpoiler(m_tunershopLastValue);
                            // Shows group 56 at the touch point, with pixels turned into 16.16
                            // fixed point by the shift left of 16, and restarts the touch flash
                            // animation there.
                            mgrFX.setGroupVisible(56, true);
                            mgrFX.setGroupPosition(56, x << 16, y << 16, 18);
                            mgrFX.playAnim(QuadEffectManager.ANIM_TOUCH_FLASH, AnimPlayerQuad.PLAY_RESTART);
                            // Animation 38 is driven to 1 when showPadlock() is true for the new
                            // preview and to 0 otherwise.
                            mgrFX.playAnimTo(38, showPadlock() ? 1 : 0);
                            // Stopping sound 28 before playing it restarts the sound from its
                            // start on quick repeated taps.
                            mgrMedia.stopMedia(1, 28);
                            mgrMedia.playMedia(1, 28, 100);
                        }
                        break;
                    }
                case STATE_CAREER_TUNERSHOP_SUSHEIGHT:
                    // Released from dragging susheight slider?
                    if (m_tunershopSusHeightDragStartY != -1)
                    {
                        m_tunershopSusHeightDragStartY = -1;
                    }
                    else
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 8) != 0)
                        {
                            processMenuSelect();
                        }
                        else if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                        }
                    }
                    break;
                // Vinyl screen: same soft keys and free look cycle as the spoiler screen, over
                // tunershop group 4, applied through setVinyls on both models.
                case STATE_CAREER_TUNERSHOP_VINYLS:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 8) != 0)
                        {
                            processMenuSelect();
                        }
                        else if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                        }
                        else if ((y > FREE_LOOK_TOP) && (y < i_height - FREE_LOOK_BOTTOM))
                        {
                            int cIndex = m_engine.rmsGetActiveCarIndex();
                            common.UpgradeType tt = m_engine.getTunershopType(1);
                            int vIndex = AppEngine.menuGetSelection(tt.menu);
                            int vCurrent = m_engine.getCarAccessoryLevel(cIndex, 1, vIndex);
                            common.UpgradeGroup ug_vinyls = m_engine.getTunershopGroup(1, 4);
                            // The item count is read once; the fitted vinyl is skipped by the
                            // loop, so a tap never previews the item already on the car.
                            int vNumItems = ug_vinyls.itemArray.Length;
                            do
                            {
                                m_tunershopLastValue = (m_tunershopLastValue + 1) % vNumItems;
                            }
                            while (m_tunershopLastValue == vCurrent);
                            m_carGarage.getCarModel().setVinyls(m_tunershopLastValue);
                            m_carGarage.getCarModelReflection().setVinyls(m_tunershopLastValue);
                            mgrFX.setGroupVisible(56, true);
                            mgrFX.setGroupPosition(56, x << 16, y << 16, 18);
                            mgrFX.playAnim(QuadEffectManager.ANIM_TOUCH_FLASH, AnimPlayerQuad.PLAY_RESTART);
                            mgrFX.playAnimTo(38, showPadlock() ? 1 : 0);
                            mgrMedia.stopMedia(1, 28);
                            mgrMedia.playMedia(1, 28, 100);
                        }
                        break;
                    }
                // Wheel screen: same cycle over tunershop group 5, loading the wheels on the car
                // and on its reflection.
                case STATE_CAREER_TUNERSHOP_WHEELS:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 8) != 0)
                        {
                            processMenuSelect();
                        }
                        else if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                        }
                        else if ((y > FREE_LOOK_TOP) && (y < i_height - FREE_LOOK_BOTTOM))
                        {
                            int cIndex = m_engine.rmsGetActiveCarIndex();
                            common.UpgradeType tt = m_engine.getTunershopType(1);
                            int vIndex = AppEngine.menuGetSelection(tt.menu);
                            int vCurrent = m_engine.getCarAccessoryLevel(cIndex, 1, vIndex);
                            common.UpgradeGroup ug_wheels = m_engine.getTunershopGroup(1, 5);
                            do
                            {
                                m_tunershopLastValue = (m_tunershopLastValue + 1) % ug_wheels.itemArray.Length;
                            }
                            while (m_tunershopLastValue == vCurrent);
                            m_carGarage.getCarModel().loadWheels(m_tunershopLastValue);
                            m_carGarage.getCarModelReflection().loadWheels(m_tunershopLastValue);
                            mgrFX.setGroupVisible(56, true);
                            mgrFX.setGroupPosition(56, x << 16, y << 16, 18);
                            mgrFX.playAnim(QuadEffectManager.ANIM_TOUCH_FLASH, AnimPlayerQuad.PLAY_RESTART);
                            mgrFX.playAnimTo(38, showPadlock() ? 1 : 0);
                            mgrMedia.stopMedia(1, 28);
                            mgrMedia.playMedia(1, 28, 100);
                        }
                        break;
                    }
                // Sector map: bit 4 goes back and bit 16 opens the leaderboard; any other release
                // is hit-tested against each sector's touch rectangle.
                case STATE_CAREER_SECTORSELECT:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 4) != 0)
                        {
                            processMenuBack();
                        }
                        else if ((i_skIDs & 16) != 0)
                        {
                            stateTransitionOut(STATE_LEADERBOARD);
                        }
                        else if (message == (int) PointerEvent.POINTER_EVENT_RELEASED)
                        {
                            int i_max = m_engine.getNumSectorsInCareer();
                            for (int i = 0; i != i_max; i++)
                            {
                                common.Sector sector = m_engine.getSector(i);
                                // Bounds are inclusive on all sides: a sector with mapTouchX 100
                                // and mapTouchW 40 takes x from 100 to 140. Locked sectors are
                                // skipped, and the break makes the first unlocked match in index
                                // order win.
                                if (sector.mapTouchX <= x && x <= sector.mapTouchX + sector.mapTouchW
                                    && sector.mapTouchY <= y && y <= sector.mapTouchY + sector.mapTouchH
                                    && !isSectorLocked((byte)i))
                                {
                                    // The sector index is stored before processMenuSelect, which
                                    // reads it back through getCurrentRaceSectorIndex to choose
                                    // that sector's flash animation.
                                    m_engine.setCurrentRaceSectorIndex(i);
                                    playSoundSelect();
                                    processMenuSelect();
                                    break;
                                }
                            }
                        }
                        break;
                    }
                // Event map: bit 2 selects, bit 1 or bit 4 goes back and bit 16 opens the
                // leaderboard, tested in that order, so a point carrying several bits takes the
                // first match.
                case STATE_CAREER_EVENTSELECT:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 2) != 0)
                        {
                            processMenuSelect();
                        }
                        else if ((i_skIDs & 5) != 0)
                        {
                            processMenuBack();
                        }
                        else if ((i_skIDs & 16) != 0)
                        {
                            stateTransitionOut(STATE_LEADERBOARD);
                        }
                        else if (message == (int) PointerEvent.POINTER_EVENT_RELEASED)
                        {
                            int secIndex = m_engine.getCurrentRaceSectorIndex();
                            common.Sector sec = m_engine.getSector(secIndex);
                            // The current event is read before the loop so that its map meshes can
                            // be hidden if the selection moves to another event.
                            common.Event curEvent = m_engine.getCurrentEvent();
                            int i_max = sec.eventArray.Length;
                            for (int i = 0; i != i_max; i++)
                            {
                                common.Event evt = sec.eventArray[i];
                                int mx = mgrFX.getMeshX(evt.mapTrackStart);
                                int my = mgrFX.getMeshY(evt.mapTrackStart);
                                // Each event's hit box is a 50 by 50 square centred on its start
                                // mesh, with open edges: a start mesh at 200, 120 takes x from 176
                                // to 224 and y from 96 to 144. Locked events never match.
                                if (x > mx - 25 && x < mx + 25 && y > my - 25 && y < my + 25 && m_engine.isEventUnlocked(secIndex, i))
                                {
                                    // Tapping the event that is already current starts it; tapping
                                    // another unlocked event only moves the selection to that
                                    // event.
                                    if (i == m_engine.getCurrentRaceEventIndex())
                                    {
                                        playSoundSelect();
                                        processMenuSelect();
                                    }
                                    else
                                    {
                                        // The old event's track and end meshes are hidden and its
                                        // start marker left visible. The new index is then stored
                                        // in the engine and in m_sectorSelectedEventIndex for this
                                        // sector, before the track display and the info window are
                                        // refreshed from it.
                                        mgrFX.setMeshVisible(curEvent.mapTrackMesh, false);
                                        mgrFX.setMeshVisible(curEvent.mapTrackEnd, false);
                                        mgrFX.setMeshVisible(curEvent.mapTrackStart, true);
                                        m_engine.setCurrentRaceEventIndex(i);
                                        m_sectorSelectedEventIndex[secIndex] = i;
                                        resetEventSelectTrackDisplay();
                                        setEventSelectWindowValues();
                                        // Sound 4 restarts only when the new event's title differs
                                        // from the old event's title.
                                        if (evt.titleId != curEvent.titleId)
                                        {
                                            mgrMedia.stopMedia(1, 4);
                                            mgrMedia.playMedia(1, 4, 100);
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    }
                case STATE_CAREER_CHOOSE_CAR:
                case STATE_MULTIPLAYER_CARSELECT:
                    // A release counts only when the state is active and the car was not dragged,
                    // so finishing a swipe does not also pick a car.
                    if (m_statePhase == STATE_PHASE_ACTIVE && !m_carWasDragged)
                    {
                        // The swipe is closed first, and the back soft key is then checked through
                        // processPointerRotateMenu.
                        m_engine.swipeRelease(x, y, pointerNum);
                        processPointerRotateMenu(ref m_menuCarChoose, x, y, pointerNum);

                        // A tap below MENU_ITEM_HEIGHT while the car menu is still is sent to the
                        // car menu as a press and release at the position of mesh 82 rather than
                        // at the touch point.
                        if (y > MENU_ITEM_HEIGHT && !m_engine.isCarMenuAnimating())
                        {
                            int menuX = mgrFX.getMeshX(82);
                            int menuY = mgrFX.getMeshY(82);
                            m_engine.carMenuPressed(menuX, menuY, pointerNum);
                            m_engine.carMenuReleased(menuX, menuY, pointerNum);

                            playSoundSelect();
                            // In the choose-car states the tap also confirms the choice.
                            processMenuSelect();
                        }
                    }
                    break;
                case STATE_INITIAL_BUY_CAR:
                case STATE_CAREER_BUY_CAR:
                case STATE_CAREER_SELL_CAR:
                    {
                        // Buy and sell screens: same drag guard, swipe close and back-key check as
                        // the choose-car states.
                        if (m_statePhase == STATE_PHASE_ACTIVE && !m_carWasDragged)
                        {
                            m_engine.swipeRelease(x, y, pointerNum);
                            processPointerRotateMenu(ref m_menuCarChoose, x, y, pointerNum);

                            if (y > MENU_ITEM_HEIGHT && !m_engine.isCarMenuAnimating())
                            {
                                // Same press and release at mesh 82's position as in the
                                // choose-car states.
                                int menuX = mgrFX.getMeshX(82);
                                int menuY = mgrFX.getMeshY(82);
                                m_engine.carMenuPressed(menuX, menuY, pointerNum);
                                m_engine.carMenuReleased(menuX, menuY, pointerNum);

                                playSoundSelect();
                                // The buy and sell states have no soft key for it: the tap opens
                                // their confirm, unless it was the back key's.
                                if (!inStateTransition())
                                {
                                    processMenuSelect();
                                }
                            }
                        }
                        break;
                    }
                // A release away from the back key marks pointer 0 or 1 as lifted and stores where
                // it ended; releases from any other pointer number change nothing here.
                case STATE_CAREER_VIEW_CAR:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                        }
                        else
                        {
                            if (pointerNum == 0)
                            {
                                m_pointer0Pressed = false;
                                m_pointer0PosX = x;
                                m_pointer0PosY = y;
                            }
                            else if (pointerNum == 1)
                            {
                                m_pointer1Pressed = false;
                                m_pointer1PosX = x;
                                m_pointer1PosY = y;
                            }
                        }
                        break;
                    }
                // Back takes precedence; otherwise a tap inside mesh 353 flips to the next page,
                // with the navigate sound and the touch flash shown at the tap point.
                case STATE_HELP:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                            break;
                        }

                        if (mgrFX.isPointWithinMesh(353, x, y))
                        {
                            playSoundNavigate();
                            m_engine.nextPage();
                            mgrFX.setGroupVisible(56, true);
                            mgrFX.setGroupPosition(56, x << 16, y << 16, 18);
                            mgrFX.playAnim(QuadEffectManager.ANIM_TOUCH_FLASH, AnimPlayerQuad.PLAY_RESTART);
                        }
                        break;
                    }
                // Same page flip on mesh 353 as the help screen, with back checked first.
                case STATE_ABOUT:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                            break;
                        }

                        if (mgrFX.isPointWithinMesh(353, x, y))
                        {
                            playSoundNavigate();
                            m_engine.nextPage();
                            mgrFX.setGroupVisible(56, true);
                            mgrFX.setGroupPosition(56, x << 16, y << 16, 18);
                            mgrFX.playAnim(QuadEffectManager.ANIM_TOUCH_FLASH, AnimPlayerQuad.PLAY_RESTART);
                        }
                        break;
                    }
                // Four mesh hit areas are checked in order and the first match wins. Three of them
                // set the web view's address from a fixed string, play their own button animation
                // and open the about browser; the last one opens the opt-out confirm.
                case STATE_ABOUT_MENU:
                    {
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                            break;
                        }

                        if (mgrFX.isPointWithinMesh(391, x, y))
                        {
                            playSoundNavigate();
                            // The transition to STATE_ABOUT starts before button animation 125 is
                            // played.
                            stateTransitionOut(STATE_ABOUT);
                            mgrFX.playAnim(125, 2);
                        }
                        else if (mgrFX.isPointWithinMesh(396, x, y))
                        {
                            // new string builds a fresh string from the literal's characters, and
                            // that string is what setURLToDisplay receives; the address is set
                            // before initAboutBrowser runs.
                            string cstr = new string("http://legal.example/legalapp/mobileeula/US/%s/OTHER/".ToCharArray());
                            m_webView.setURLToDisplay(cstr);
                            cstr = null;
                            playSoundNavigate();
                            mgrFX.playAnim(126, 2);

                            initAboutBrowser();
                        }
                        else if (mgrFX.isPointWithinMesh(401, x, y))
                        {
                            string cstr = new string("http://legal.example/legalapp/WEBPRIVACY/US/%s/PC/".ToCharArray());
                            m_webView.setURLToDisplay(cstr);
                            cstr = null;
                            playSoundNavigate();
                            mgrFX.playAnim(127, 2);

                            initAboutBrowser();
                        }
                        else if (mgrFX.isPointWithinMesh(406, x, y))
                        {
                            string cstr = new string("http://legal.example/legalapp/WEBTERMS/US/%s/PC/".ToCharArray());
                            m_webView.setURLToDisplay(cstr);
                            cstr = null;
                            playSoundNavigate();
                            mgrFX.playAnim(128, 2);

                            initAboutBrowser();
                        }
                        else if (mgrFX.isPointWithinMesh(411, x, y))
                        {
                            playSoundNavigate();
                            mgrFX.playAnim(129, 2);
                            confirm(CONFIRM_OPTOUT);
                        }
                        break;
                    }
                case STATE_UPSELL:
                    // Taps are ignored while animation 32 or 33 is playing, so one cannot start
                    // while the other runs. A hit on any of meshes 72 to 74 plays 32, and a hit on
                    // any of meshes 69 to 71 plays 33.
                    if (message == (int) PointerEvent.POINTER_EVENT_RELEASED)
                    {
                        if (!mgrFX.isAnimating(32) && !mgrFX.isAnimating(33))
                        {
                            if ((mgrFX.isPointWithinMesh(72, x, y)
                                 || mgrFX.isPointWithinMesh(73, x, y)
                                 || mgrFX.isPointWithinMesh(74, x, y)))
                            {
                                mgrFX.playAnim(32, 2);
                            }
                            else if ((mgrFX.isPointWithinMesh(69, x, y)
                                 || mgrFX.isPointWithinMesh(70, x, y)
                                 || mgrFX.isPointWithinMesh(71, x, y)))
                            {
                                mgrFX.playAnim(33, 2);
                            }
                        }
                    }
                    break;
                case STATE_LEADERBOARD:
                    {
                        // Back runs processMenuBack, clears the title and then transitions to
                        // m_prevState, the state saved before the leaderboard was shown.
                        int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
                        if ((i_skIDs & 1) != 0)
                        {
                            processMenuBack();
                            m_engine.clearTitle();
                            stateTransitionOut((byte) m_prevState);
                        }
                        else if (mgrFX.isPointWithinMesh(361, x, y))
                        {
                            playSoundNavigate();
                            // Pages wrap around: with 3 pages, page 2 goes to page 0.
                            // m_leaderboardMaxPages must be above zero for this modulo.
                            m_leaderboardCurPage = (m_leaderboardCurPage + 1) % m_leaderboardMaxPages;
                            mgrFX.setGroupVisible(56, true);
                            mgrFX.setGroupPosition(56, x << 16, y << 16, 18);
                            mgrFX.playAnim(QuadEffectManager.ANIM_TOUCH_FLASH, AnimPlayerQuad.PLAY_RESTART);
                        }
                        break;
                    }
                case STATE_GAME_COMPLETE:
                    // Only a soft key whose ID is exactly 2 acts here, not a bit test; the out and
                    // in transitions are both started at once to reach the drift intro.
                    if (m_engine.getSoftKeyCommandIDAt(x, y) == 2)
                    {
                        stateTransitionOut(STATE_SAFEHOUSE_DRIFT_INTRO);
                        stateTransitionIn();
                    }
                    break;
                case STATE_PURCHASE_FULL_VERSION:
                    // Both purchase buttons receive every message kind, since this state is exempt
                    // from the release-only filter above, and each button tests the point against
                    // itself.
                    xnaUnlockFullVersion.btnMenu.handleInput(message, x, y);
                    xnaUnlockFullVersion.btnStore.handleInput(message, x, y);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds and initializes the unlock popup only on first use and keeps that instance for
        /// later calls, then moves to the purchase state whose pointer handling drives the popup's
        /// two buttons.
        /// </summary>
        public void showUnlockFullGamePopup()
        {
            if (xnaUnlockFullVersion == null)
            {
                xnaUnlockFullVersion = new XNAUnlockFullVersion(m_engine);
                xnaUnlockFullVersion.Initialize();
            }
            stateTransitionOut(SceneMenu.STATE_PURCHASE_FULL_VERSION);
        }

        /// <summary>
        /// A press on a paint slider's knob takes that slider, and one in the free look area starts
        /// a suspension height drag; drags then move them until the release.
        /// </summary>
        private void processPointerSliders(int message, int x, int y)
        {
            // Only non-release messages reach this method, so any message that is not a press is
            // treated as a drag.
            bool pressed = message == (int) PointerEvent.POINTER_EVENT_PRESSED;
            if (m_state == STATE_CAREER_TUNERSHOP_PAINTJOB)
            {
                // On the paint job screen drags move the held slider. A press tests every slider
                // knob mesh; if knobs overlap, the last matching index is kept, and a press on no
                // knob leaves the held slider as it was.
                if (!pressed)
                {
                    processPointerDragPaintJob(x, y);
                    return;
                }
                for (int i = 0; i < PAINT_JOB_SLIDER_IDS.Length; i++)
                {
                    if (m_engine.getQuadEffectManager().isPointWithinMesh(PAINT_JOB_SLIDER_IDS[i], x, y))
                    {
                        m_tunershopPaintJobPressedSlider = i;
                    }
                }
            }
            else if (m_state == STATE_CAREER_TUNERSHOP_SUSHEIGHT)
            {
                // A suspension drag starts only with a press inside the free look band, which
                // records the start y and the value at that moment. Drags with no recorded start,
                // still -1, are ignored.
                if (pressed && y > FREE_LOOK_TOP && y < m_engine.getHeight() - FREE_LOOK_BOTTOM)
                {
                    m_tunershopSusHeightDragStartY = y;
                    m_tunershopSusHeightDragStartValue = m_tunershopLastValue;
                }
                else if (!pressed && m_tunershopSusHeightDragStartY != -1)
                {
                    processPointerDragSusHeight(x, y);
                }
            }
        }

        /// <summary>
        /// Moves the held paint slider knob to the finger's y, kept inside its bar; with no slider
        /// held (-1) nothing happens.
        /// </summary>
        private void processPointerDragPaintJob(int x, int y)
        {
            if (m_tunershopPaintJobPressedSlider != -1)
            {
                MediaManager mgrMedia = m_engine.getMediaManager();
                QuadEffectManager mgrFX = m_engine.getQuadEffectManager();

                int slideMeshId = PAINT_JOB_SLIDER_IDS[m_tunershopPaintJobPressedSlider];
                // The knob's travel is bar mesh 303 shortened at each end by half the height of
                // mesh 304. Example: bar top 100, bar bottom 300 and mesh 304 height 20 give a
                // range of 110 to 290, so a touch at y 50 puts the knob at 110.
                int halfBarHeight = mgrFX.getMeshHeight(304) >> 1;
                int yLower = mgrFX.getMeshTop(303) + halfBarHeight;
                int yUpper = mgrFX.getMeshBottom(303) - halfBarHeight;
                // The knob's old y is read before it moves, so the sound below can follow the drag
                // direction.
                int yCur = mgrFX.getMeshY(slideMeshId);
                // x stays at the mesh's base x, which is already fixed point, while y is turned
                // into 16.16 by the shift.
                int xPos = mgrFX.getMesh(slideMeshId).baseXF;

                y = midp.Math.max(yLower, midp.Math.min(yUpper, y));
                mgrFX.setMeshPosition(slideMeshId, xPos, y << 16, 18);

                // Moving up plays sound 30 and moving down plays sound 29; no sound plays when the
                // clamped y equals the old one.
                if (y < yCur)
                {
                    mgrMedia.playMedia(1, 30, 100);
                }
                else if (yCur < y)
                {
                    mgrMedia.playMedia(1, 29, 100);
                }

                // The car colour is recomputed after every knob move, so the preview follows the
                // drag.
                applyPaintJobSlidersToCarColor();
            }
        }

        /// <summary>
        /// Sets the suspension height preview from the vertical drag distance since the press; it
        /// is called only while a drag start is recorded.
        /// </summary>
        private void processPointerDragSusHeight(int x, int y)
        {
            MediaManager mgrMedia = m_engine.getMediaManager();

            int cIndex = m_engine.rmsGetActiveCarIndex();
            bool bodyKit = m_engine.rmsGetCurrentCarBodyKit();
            // The allowed range comes from the active car and whether its current body kit is
            // fitted.
            int chassisYMin = m_engine.getCarChassisYMinF(cIndex, bodyKit);
            int chassisYMax = m_engine.getCarChassisYMaxF(cIndex, bodyKit);
            int prevValue = m_tunershopLastValue;

            // The offset is measured from the press point, not from the previous drag message, so
            // the value depends only on the total drag. The pixel offset is turned into 16.16,
            // scaled with MathExt.Fmul by 64, subtracted from the value saved at the press and
            // clamped to the chassis minimum and maximum.
            m_tunershopLastValue = ((y - m_tunershopSusHeightDragStartY) << 16);
            m_tunershopLastValue = MathExt.Fmul(m_tunershopLastValue, 64);
            m_tunershopLastValue = m_tunershopSusHeightDragStartValue - m_tunershopLastValue;
            m_tunershopLastValue = midp.Math.max(chassisYMin, midp.Math.min(chassisYMax, m_tunershopLastValue));

            // The car and its reflection get the same chassis height.
            m_carGarage.getCarModel().setChassisYF(m_tunershopLastValue);
            m_carGarage.getCarModelReflection().setChassisYF(m_tunershopLastValue);


            // Sound 32 plays when the value fell and sound 31 when it rose; no sound plays when
            // clamping left it unchanged.
            if (m_tunershopLastValue < prevValue)
            {
                mgrMedia.playMedia(1, 32, 100);
            }
            else if (prevValue < m_tunershopLastValue)
            {
                mgrMedia.playMedia(1, 31, 100);
            }
        }

        /// <summary>
        /// Runs the back action when the soft-key IDs at the touch point include bit 1.
        /// </summary>
        public void processPointerRotateMenu(ref short[] menu, int x, int y, int pointerNum)
        {
            int i_skIDs = m_engine.getSoftKeyCommandIDAt(x, y);
            if ((i_skIDs & 1) != 0)
            {
                processMenuBack();
            }
        }

        /// <summary>
        /// Acts on the current state's selection after a tap or soft key in processPointer. Most
        /// states end in a confirm dialog, whose answer is handled outside this method, or in a
        /// state transition; states with no case here do nothing.
        /// </summary>
        private void processMenuSelect()
        {
            QuadEffectManager mgrFX = m_engine.getQuadEffectManager();

            switch (m_state)
            {
                case STATE_MAINMENU:
                    //SceneMenuMain
                    {
                        // Branches on the selected item's ID, not on its position in the menu; IDs
                        // not listed do nothing.
                        int menuId = AppEngine.menuGetSelectedItem(m_menuMain);
                        switch (menuId)
                        {
                            // The two quick race entries both play sound 8 and then call startRace
                            // with different first arguments.
                            case 188:
                                    m_engine.getMediaManager().playMedia(1, 8, 100);
                                    startRace(1, false);
                                break;
                            case 189:
                                m_engine.getMediaManager().playMedia(1, 8, 100);
                                startRace(3, false);
                                break;
                            // Both IDs lead to the sector map.
                            case 86:
                            case 502:
                                stateTransitionOut(STATE_CAREER_SECTORSELECT);
                                break;
                            case 84:
                                stateTransitionOut(STATE_CAREER_GARAGE);
                                break;
                            case 169:
                                stateTransitionOut(STATE_MOREGAMES);
                                // This entry calls stateTransitionIn right after
                                // stateTransitionOut, unlike the other main menu entries.
                                stateTransitionIn();
                                break;
                            case 181:
                                stateTransitionOut(STATE_OPTIONS);
                                break;
                            case 157:
                                stateTransitionOut(STATE_HELP);
                                break;
                            case 493:
                                m_engine.endGame();
                                break;
                            case 501:
                                stateTransitionOut(STATE_UPSELL);
                                break;
                            case 544:
                                // Sets sector 3 and race parameters 2, then goes straight to event
                                // select without passing through the sector map.
                                m_engine.setCurrentRaceSectorIndex(3);
                                m_engine.setRaceParameters(2);
                                stateTransitionOut(STATE_CAREER_EVENTSELECT);
                                break;
                        }
                        break;
                    }
                case STATE_OPTIONS:
                    {
                        //SceneMenuOptions
                        int menuId = AppEngine.menuGetSelectedItem(m_menuOptions);
                        // The selection position is read along with the item ID because the
                        // toggles are read and stored by position.
                        int menuSelection = AppEngine.menuGetSelection(m_menuOptions);

                        switch (menuId)
                        {
                            case 230:
                                stateTransitionOut(STATE_OPTIONS_SOUND);
                                break;
                            case 56:
                                {
                                    // 56 = options main menu: car markers
                                    bool toggled = !AppEngine.menuItemIsToggled(m_menuOptions, menuSelection);
                                    AppEngine.menuSetItemToggled(m_menuOptions, menuSelection, toggled);
                                    m_engine.setCarMarkersEnabled(toggled);
                                    // Mesh 341's texture is swapped to match the new toggle state:
                                    // 180 when on, 179 when off.
                                    int texIndex = toggled ? 180 : 179;
                                    mgrFX.setMeshTexture(341, texIndex);
                                }
                                break;
                            case 529:
                                {
                                    // 529 = options main menu: mph/kph 
                                    bool toggled = !AppEngine.menuItemIsToggled(m_menuOptions, menuSelection);
                                    AppEngine.menuSetItemToggled(m_menuOptions, menuSelection, toggled);
                                    m_engine.setUnitsMiles(toggled);
                                    // Mesh 343's texture is swapped to match: 181 when on, 182
                                    // when off.
                                    int texIndex = toggled ? 181 : 182;
                                    mgrFX.setMeshTexture(343, texIndex);
                                }
                                break;
                            case 191:
                                // 191 = options main menu: reset game data
                                confirm(CONFIRM_NEWCAREER);
                                break;
                            case 184:
                                // 184 = options main menu: play the tutorial
                                confirm(CONFIRM_PLAYTUTORIAL);
                                break;
                            case 28:
                                // 28 = options main menu: About
                                stateTransitionOut(STATE_ABOUT_MENU);
                                break;
                        }
                        // Settings are saved after every options selection, including ones that
                        // only open another screen or a confirm.
                        m_engine.saveRMSAppSettings();
                    }
                    break;
                case STATE_OPTIONS_SOUND:
                    // options -> sound
                    m_engine.saveRMSAppSettings();
                    // Sound settings are saved before going back to the options list.
                    stateTransitionOut(STATE_OPTIONS);
                    break;
                case STATE_MULTIPLAYER_CARSELECT:
                    {
                        // The selected item's ID is used as the car index, narrowed to sbyte.
                        int nextSelection = AppEngine.menuGetSelectedItem(m_menuCarChoose);
                        m_engine.rmsSetActiveCarIndex((sbyte)nextSelection);
                        startRace(3, false);
                    }
                    break;
                case STATE_CAREER_GARAGE:
                    {
                        short menuId = AppEngine.menuGetSelectedItem(m_menuGarage);
                        switch (menuId)
                        {
                            case 85:
                                stateTransitionOut(STATE_CAREER_CHOOSE_CAR);
                                break;
                            case 39:
                                // Buying is entered through stateTransitionFade instead of
                                // stateTransitionOut.
                                stateTransitionFade(STATE_CAREER_BUY_CAR);
                                break;
                            case 499:
                                stateTransitionOut(STATE_CAREER_SELL_CAR);
                                break;
                            case 87:
                                stateTransitionOut(SceneMenu.STATE_CAREER_TUNERSHOP);
                                break;
                        }
 
                    } 
                    break;
                case STATE_INITIAL_BUY_CAR:
                case STATE_CAREER_BUY_CAR:
                    {
                        int money = m_engine.rmsGetCareerMoney();
                        int nextSelection = AppEngine.menuGetSelectedItem(m_menuCarBuy);
                        int cIndex = m_engine.rmsGetActiveCarIndex();
                        int cPrice = m_engine.getCarPrice(nextSelection);
                        int cWorth = m_engine.getCareerCarWorth(cIndex);
                        // First check whether the car can be paid for in cash. Next check cash
                        // plus the value of the current car. Otherwise show the not-enough-money
                        // dialog. Example: money 5000, price 8000, worth 4000 gives 8000 <= 9000,
                        // so the trade-in confirm is shown.
                        if (cPrice <= money)
                        {
                            // A cash purchase gets the career or the initial buy confirm depending
                            // on the state; the trade-in and no-money confirms are shared by both
                            // states.
                            if (m_state == STATE_CAREER_BUY_CAR)
                            {
                                confirm(CONFIRM_BUYCAR);
                            }
                            else
                            {
                                confirm(CONFIRM_BUY_INITIAL);
                            }
                        }
                        else if (cPrice <= (money + cWorth))
                        {
                            confirm(CONFIRM_TRADEIN_CAR);
                        }                        
                        else
                        {
                            confirm(CONFIRM_NO_MONEY);
                        }
                    }
                    break;
                case STATE_CAREER_SELL_CAR:
                    // Selling always goes to its confirm with no money check.
                    confirm(CONFIRM_SELLCAR);
                    break;
                case STATE_CAREER_CHOOSE_CAR:
                    {
                        short nextSelection = AppEngine.menuGetSelectedItem(m_menuCarSelect);
                        // The new active car is saved at once, before returning to the garage.
                        m_engine.rmsSetActiveCarIndex((sbyte)nextSelection);
                        m_engine.saveRMSGameData();
                        stateTransitionOut(SceneMenu.STATE_CAREER_GARAGE);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP:
                    {
                        //SceneMenuTunershop
                        int menuSelection = AppEngine.menuGetSelectedItem(m_menuTunershop);
                        switch (menuSelection)
                        {
                            case 251:
                                // m_tunershopUpgradeType records the chosen category; the type
                                // menu case below reads it.
                                m_tunershopUpgradeType = 0;
                                stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
                                break;
                            case 252:
                                m_tunershopUpgradeType = 1;
                                stateTransitionOut(STATE_CAREER_TUNERSHOP_TYPEMENU);
                                break;
                            case 566:
                                stateTransitionOut(STATE_MAINMENU);
                                break;
                        }
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_TYPEMENU:
                    // The performance type goes straight to its screen whatever item is selected;
                    // the visual type maps its selected item ID to one screen.
                    if (m_tunershopUpgradeType == 0)
                    {   // Performance
                        stateTransitionOut(STATE_CAREER_TUNERSHOP_PERFORMANCE);
                    }
                    else
                    {
                        // 1 = visual
                        common.UpgradeType tt = m_engine.getTunershopType(m_tunershopUpgradeType);
                        int menuSelection = AppEngine.menuGetSelectedItem(tt.menu);
                        switch (menuSelection)
                        {
                            case 274: /* shifter */
                            // IDs 274 and 543 both open the body kit screen.
                            case 543:
                                stateTransitionOut(STATE_CAREER_TUNERSHOP_BODYKIT);
                                break;
                            case 276:
                                stateTransitionOut(STATE_CAREER_TUNERSHOP_PAINTJOB);
                                break;
                            case 278:
                                stateTransitionOut(STATE_CAREER_TUNERSHOP_SPOILER);
                                break;
                            case 296:
                                stateTransitionOut(STATE_CAREER_TUNERSHOP_SUSHEIGHT);
                                break;
                            case 298:
                                stateTransitionOut(STATE_CAREER_TUNERSHOP_VINYLS);
                                break;
                            case 313:
                                stateTransitionOut(STATE_CAREER_TUNERSHOP_WHEELS);
                                break;
                        }
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_PERFORMANCE:
                    // SceneMenuTunershopGrip
                    if (m_engine.rmsGetCareerMoney() < getCurrentCarUpgradePrice())
                    {
                        confirm(CONFIRM_NO_MONEY);
                    }
                    else
                    {
                        confirm(CONFIRM_BUYUPGRADE_PERF);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_BODYKIT:
                    {
                        // SceneMenuTunershopTransmission
                        int cIndex = m_engine.rmsGetActiveCarIndex();
                        // Level of visual type 1, slot 0, on the active car.
                        int bodyKitLevel = m_engine.getCarAccessoryLevel(cIndex, 1, 0);
                        // If any body kit level is already fitted, a different dialog is shown
                        // before price is checked.
                        if (bodyKitLevel > 0)
                        {
                            confirm(CONFIRM_SELL_BODYKIT);
                        }
                        else
                        {
                            if (m_engine.rmsGetCareerMoney() < getCurrentCarUpgradePrice())
                            {
                                confirm(CONFIRM_NO_MONEY);
                            }
                            else
                            {
                                confirm(CONFIRM_BUYUPGRADE_BODYKIT);
                            }
                        }
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_PAINTJOB:
                    // SceneMenuTunershopPaintJob
                    if (m_engine.rmsGetCareerMoney() < getCurrentCarUpgradePrice())
                    {
                        confirm(CONFIRM_NO_MONEY);
                    }
                    else
                    {
                        confirm(CONFIRM_BUYUPGRADE_PAINT);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_SPOILER:
                    // SceneMenuTunershopSpoiler
                    if (isVisUpgradeLocked(2, m_tunershopLastValue))
                    {
                        confirm(CONFIRM_DEMO_ONLY);
                    }
                    else
                    {
                        if (m_engine.rmsGetCareerMoney() < getCurrentCarUpgradePrice())
                        {
                            confirm(CONFIRM_NO_MONEY);
                        }
                        else
                        {
                            confirm(CONFIRM_BUYUPGRADE_VISUAL);
                        }
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_SUSHEIGHT:
                    // SceneMenuTunershopSusHeight
                    if (m_engine.rmsGetCareerMoney() < getCurrentCarUpgradePrice())
                    {
                        confirm(CONFIRM_NO_MONEY);
                    }
                    else
                    {
                        confirm(CONFIRM_BUYUPGRADE_SUSHEIGHT);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_VINYLS:
                    // SceneMenuTunershopVinyls
                    if (isVisUpgradeLocked(4, m_tunershopLastValue))
                    {
                        confirm(CONFIRM_DEMO_ONLY);
                    }
                    else
                    {
                        // Vinyls are priced by the previewed item, passed in as
                        // m_tunershopLastValue.
                        if (m_engine.rmsGetCareerMoney() < getCurrentCarUpgradePrice(m_tunershopLastValue))
                        {
                            confirm(CONFIRM_NO_MONEY);
                        }
                        else
                        {
                            confirm(CONFIRM_BUYUPGRADE_VISUAL);
                        }
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_WHEELS:
                    // SceneMenuTunershopWheels
                    if (isVisUpgradeLocked(5, m_tunershopLastValue))
                    {
                        confirm(CONFIRM_DEMO_ONLY);
                    }
                    else
                    {
                        if (m_engine.rmsGetCareerMoney() < getCurrentCarUpgradePrice())
                        {
                            confirm(CONFIRM_NO_MONEY);
                        }
                        else
                        {
                            confirm(CONFIRM_BUYUPGRADE_VISUAL);
                        }
                    }
                    break;
                case STATE_CAREER_SECTORSELECT:
                    // SceneMenuSectorSelect
                    {
                        int secIndex = m_engine.getCurrentRaceSectorIndex();
                        common.Sector sec = m_engine.getSector(secIndex);
                        // The chosen sector's flash animation plays and the soft keys are cleared
                        // before the move to event select.
                        mgrFX.playAnim(sec.mapTransFlashAnim, 2);
                        m_engine.setSoftKeys(0, 0);
                        stateTransitionOut(STATE_CAREER_EVENTSELECT);
                    }
                    break;
                case STATE_CAREER_EVENTSELECT:
                    // SceneMenuEventSelect
                    {
                        int secIndex = m_engine.getCurrentRaceSectorIndex();
                        int evtIndex = m_engine.getCurrentRaceEventIndex();

                        // In trial mode only event 0 of sector 0 can be played; any other choice
                        // opens the unlock popup.
                        if (Game1.IsTrialMode && (secIndex > 0 || evtIndex > 0))
                        {
                            showUnlockFullGamePopup();
                        }
                        else
                        {
                            // Otherwise sound 8 plays, the movie state is entered and a fade out
                            // begins.
                            m_engine.getMediaManager().playMedia(1, 8, 100);
                            stateTransitionOut(SceneMenu.STATE_CAREER_EVENTSELECTPLAYMOVIE);
                            m_engine.startFadeOut();
                        }
                    }
                    break;
            }
            return;
        }
    }
}
