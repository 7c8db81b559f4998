/*
 * Drives the menu scene's camera and draws every menu screen. Camera placement works on six
 * fixed-point values per pose: the eye at elements 0 to 2 and the look-at point at 3 to 5. Each
 * move either snaps straight into m_cameraCoords and m_cameraCoordsDest, or fills
 * m_cameraInterpFromCoords and m_cameraInterpToCoords and calls initInterpolation.
 * initInterpolation picks a linear, around or over path, rewrites both arrays into angles and sets
 * the duration and state. render switches on m_state to a per-screen routine, most of which draw
 * the garage car first and lay quads, titles and text over it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using dravonix;

namespace nf9_xna
{
    public partial class SceneMenu : Scene
    {
        #region Camera Helpers
        /// <summary>
        /// Sets up a move to entry index of CARCAMERA_ANIMS, either at once when snap is set or by
        /// interpolation. Index 10 is built from the car's own locator instead of a fixed table
        /// row. m_lastFixedCamera is recorded at the end so that a repeat call for the same index
        /// while the camera is still moving does not restart the move.
        /// </summary>
        private void cameraMoveToFixedPoint(int index, bool snap)
        {
            // Index 10 follows the current car model, so only the first three table values are
            // used, as an eye offset from the car's locator.
            if (index == 10)
            {
                int[] carLocator = new int[3];
                // Locator 32 of the car model, when present, gives the look-at point; its Y gets a
                // fixed lift before all three axes are scaled by the same Fmul factor.
                if (m_carGarage.getCarModel().getLocatorTranslation(ref carLocator, 32))
                {
                    carLocator[0] = MathExt.Fmul(carLocator[0], 8388);
                    carLocator[1] = MathExt.Fmul(carLocator[1] + MathExt.Fmul(340787, 6553), 8388);
                    carLocator[2] = MathExt.Fmul(carLocator[2], 8388);
                }
                else
                {
                    // Fallback look-at point used when the car model has no locator 32.
                    carLocator[0] = -9830;   // X
                    carLocator[1] = 3276;    // Y
                    carLocator[2] = 17039;   // Z
                }

                // Eye position is the look-at point plus the table's offset, so the camera keeps
                // the same framing whatever the car's size.
                int[] destination = new int[3];
                destination[0] = carLocator[0] + CARCAMERA_ANIMS[index][0];
                destination[1] = carLocator[1] + CARCAMERA_ANIMS[index][1];
                destination[2] = carLocator[2] + CARCAMERA_ANIMS[index][2];

                // A snap writes eye and target into the destination, copies all six values into
                // the live coordinates and enters the fixed state with its clock reset.
                if (snap)
                {
                    midp.System.arraycopy(destination, 0, m_cameraCoordsDest, 0, 3);
                    midp.System.arraycopy(carLocator, 0, m_cameraCoordsDest, 3, 3);
                    midp.System.arraycopy(m_cameraCoordsDest, 0, m_cameraCoords, 0, 6);
                    m_camState = CameraState.CAM_STATE_FIXED;
                    m_camStateTime = 0;
                }
                else if (!isCameraInterpolating() || m_lastFixedCamera != index)
                {
                    midp.System.arraycopy(m_cameraCoordsDest, 0, m_cameraInterpFromCoords, 0, 6);
                    midp.System.arraycopy(destination, 0, m_cameraInterpToCoords, 0, 3);
                    midp.System.arraycopy(carLocator, 0, m_cameraInterpToCoords, 3, 3);
                    m_camNextState = CameraState.CAM_STATE_FIXED;
                    initInterpolation();
                }
            }
            else
            {
                if (snap)
                {
                    // Other indices use all six table values directly: eye from elements 0 to 2,
                    // look-at from 3 to 5.
                    midp.System.arraycopy(CARCAMERA_ANIMS[index], 0, m_cameraCoordsDest, 0, 6);
                    midp.System.arraycopy(CARCAMERA_ANIMS[index], 0, m_cameraCoords, 0, 6);
                    m_camState = CameraState.CAM_STATE_FIXED;
                    m_camStateTime = 0;
                }
                else if (!isCameraInterpolating() || m_lastFixedCamera != index)
                {
                    midp.System.arraycopy(m_cameraCoordsDest, 0, m_cameraInterpFromCoords, 0, 6);
                    midp.System.arraycopy(CARCAMERA_ANIMS[index], 0, m_cameraInterpToCoords, 0, 6);
                    m_camNextState = CameraState.CAM_STATE_FIXED;
                    initInterpolation();
                }
            }

            m_lastFixedCamera = index;
        }

        /// <summary>
        /// Replaces the eye position in elements 0 to 2 with angles around the origin: element 0
        /// becomes the azimuth from atan2(z, x) and element 1 the elevation from atan2(y,
        /// horizontal length). Element 2 is left as it was, and initInterpolationAround overwrites
        /// it with the distance afterwards.
        /// </summary>
        private void convertLookFromToAngles(ref int[] lookFrom)
        {
            int lfx = lookFrom[0];
            int lfy = lookFrom[1];
            int lfz = lookFrom[2];
            int magXZ = MathExt.Fmag2(lfx, lfz);

            lookFrom[0] = MathExt.Fatan2(lfz, lfx);
            lookFrom[1] = MathExt.Fatan2(lfy, magXZ);
        }

        /// <summary>
        /// Replaces the look-at point in elements 3 to 5 with the direction from the eye to it:
        /// element 3 is the azimuth of that direction and element 4 its elevation. Elements 0 to 2
        /// keep the eye position and element 5 is left as it was.
        /// </summary>
        private void convertLookAtToAngles(ref int[] lookAt)
        {
            int dirX = lookAt[3] - lookAt[0];
            int dirY = lookAt[4] - lookAt[1];
            int dirZ = lookAt[5] - lookAt[2];
            int magXZ = MathExt.Fmag2(dirX, dirZ);

            lookAt[3] = MathExt.Fatan2(dirZ, dirX);
            lookAt[4] = MathExt.Fatan2(dirY, magXZ);
        }

        /// <summary>
        /// Lifts the smaller of two angles by 411774 when the pair is more than 205887 apart, so
        /// that stepping from one to the other takes the short way. Example: 10000 and 400000
        /// differ by more than 205887, so the first becomes 421774 and the gap shrinks to 21774.
        /// The larger angle is never changed.
        /// </summary>
        private void fixupRadAngles(ref int angle1F, ref int angle2F)
        {
            if (angle1F < angle2F)
            {
                if (angle1F + 205887 < angle2F)
                {
                    angle1F += 411774;
                }
            }
            else
            {
                if (angle2F + 205887 < angle1F)
                {
                    angle2F += 411774;
                }
            }
        }

        /// <summary>
        /// Sends the camera into the orbiting state at distance toDistF, eye height fixFromHeightF,
        /// looking at (0, fixToHeightF, 0). Nothing happens when the camera is already rotating
        /// with the same three values, so calling this every frame is harmless.
        /// </summary>
        private void cameraRotate(bool snap, int fixFromHeightF, int fixToHeightF, int toDistF)
        {
            if (m_camState != CameraState.CAM_STATE_ROTATING ||
                m_cameraRotateFromHeight != fixFromHeightF ||
                m_cameraRotateToHeight != fixToHeightF || m_cameraDist != toDistF)
            {
                m_cameraRotateFromHeight = fixFromHeightF;
                m_cameraRotateToHeight = fixToHeightF;
                m_cameraDist = toDistF;

                /// if we're at the front-ish of the car we want to always
                /// go CCW from there, avoiding the interior of the car
                if (-16 <= m_cameraCoordsDest[0] && m_cameraCoordsDest[0] <= 16 &&
                      -16 <= m_cameraCoordsDest[2] && m_cameraCoordsDest[2] <= 16)
                {
                    // Near the origin the azimuth of the destination is unstable, so a fixed start
                    // azimuth is used.
                    m_initialRotateAzimuthF = 205887;
                }
                else if (snap)
                {
                    // A snap also starts from that fixed azimuth rather than from wherever the
                    // camera was.
                    m_initialRotateAzimuthF = 205887;
                }
                else
                {
                    // Otherwise the orbit starts at the azimuth the camera already has, so the
                    // move into rotation does not swing around the car.
                    m_initialRotateAzimuthF = MathExt.Fatan2(m_cameraCoordsDest[2], m_cameraCoordsDest[0]);
                }

                if (snap)
                {
                    // Only X and Z come from the azimuth and distance; height and look-at are set
                    // separately, and the look-at is kept on the vertical axis at the target
                    // height.
                    calculateRotationPositionFromAzimuth(ref m_cameraCoordsDest, m_initialRotateAzimuthF, m_cameraDist);
                    m_cameraCoordsDest[1] = fixFromHeightF;
                    m_cameraCoordsDest[3] = 0;
                    m_cameraCoordsDest[4] = fixToHeightF;
                    m_cameraCoordsDest[5] = 0;
                    midp.System.arraycopy(m_cameraCoordsDest, 0, m_cameraCoords, 0, 6);
                    m_camState = CameraState.CAM_STATE_ROTATING;
                    m_camStateTime = 0;
                    // Runs one camera update with no elapsed time so the live camera matches the
                    // snapped pose in the same frame.
                    updateCamera(0);
                }
                else
                {
                    // Non-snap path: interpolate from the current destination to the first orbit
                    // pose, then hand over to the rotating state once done.
                    midp.System.arraycopy(m_cameraCoordsDest, 0, m_cameraInterpFromCoords, 0, 6);
                    calculateRotationPositionFromAzimuth(ref m_cameraInterpToCoords, m_initialRotateAzimuthF, m_cameraDist);
                    m_cameraInterpToCoords[1] = fixFromHeightF;
                    m_cameraInterpToCoords[3] = 0;
                    m_cameraInterpToCoords[4] = fixToHeightF;
                    m_cameraInterpToCoords[5] = 0;
                    m_camNextState = CameraState.CAM_STATE_ROTATING;
                    initInterpolation();
                }
            }
        }

        /// <summary>
        /// Switches to free look, keeping the previous state in m_camNextState so it can be
        /// returned to later. The current destination is turned into spherical values in
        /// m_cameraInterpFromCoords: [2] distance, [0] azimuth and [1] elevation, both in degrees.
        /// </summary>
        private void cameraFreeLook()
        {
            m_camNextState = m_camState;
            m_camState = CameraState.CAM_STATE_FREE_LOOK;
            m_camStateTime = 0;
            m_freeLookVelocityCurrent = 0;

            m_cameraInterpFromCoords[2] = MathExt.Fmag3(m_cameraCoordsDest);
            int magXZ = MathExt.Fmag2(m_cameraCoordsDest[0], m_cameraCoordsDest[2]);
            int angle = MathExt.Fatan2(m_cameraCoordsDest[2], m_cameraCoordsDest[0]);
            m_cameraInterpFromCoords[0] = MathExt.radiansToDegreesF(angle);
            m_cameraInterpFromCoords[1] = MathExt.radiansToDegreesF(MathExt.Fatan2(m_cameraCoordsDest[1], magXZ));

            // The target pose starts equal to the current one, except that distance is clamped to
            // MIN_ZOOM..MAX_ZOOM, so a camera outside the zoom range eases back into it.
            m_freeLookVelocityDest = 0;
            m_cameraInterpToCoords[2] = midp.Math.max(MIN_ZOOM, midp.Math.min(MAX_ZOOM, m_cameraInterpFromCoords[2]));
            m_cameraInterpToCoords[0] = m_cameraInterpFromCoords[0];
            m_cameraInterpToCoords[1] = m_cameraInterpFromCoords[1];

            // Free look always aims at a fixed point on the vertical axis.
            m_cameraInterpToCoords[3] = 0;
            m_cameraInterpToCoords[4] = 9830;
            m_cameraInterpToCoords[5] = 0;
        }


        /// <summary>
        /// Places the eye on a circle of radius distF around the vertical axis: X from the cosine
        /// and Z from the sine of the azimuth. Y and the look-at values are not touched, so callers
        /// set them.
        /// </summary>
        private void calculateRotationPositionFromAzimuth(ref int[] cameraCoord, int azimuthF, int distF)
        {
            cameraCoord[0] = MathExt.Fmul(distF, MathExt.Fcos(azimuthF));
            cameraCoord[2] = MathExt.Fmul(distF, MathExt.Fsin(azimuthF));
        }

        /// <summary>
        /// Chooses how to move between m_cameraInterpFromCoords and m_cameraInterpToCoords, which
        /// must both hold six raw position values on entry. The chosen init routine converts them
        /// in place to angles, so they must not be read as positions afterwards.
        /// </summary>
        private void initInterpolation()
        {
            int lookFromX1 = m_cameraInterpFromCoords[0];
            int lookFromX2 = m_cameraInterpToCoords[0];
            int lookFromZ1 = m_cameraInterpFromCoords[2];
            int lookFromZ2 = m_cameraInterpToCoords[2];
            // When both eyes are well off to the same side in X (beyond 16384) or in Z (beyond
            // 32768), a straight path cannot cross the car, so the simple linear move is used.
            if (lookFromX1 < -16384 &&
                 lookFromX2 < -16384 ||
                 lookFromX1 > 16384 &&
                 lookFromX2 > 16384 ||
                 lookFromZ1 < -32768 &&
                 lookFromZ2 < -32768 ||
                 lookFromZ1 > 32768 &&
                 lookFromZ2 > 32768)
            {
                initInterpolationLinear();
            }
            else
            {
                // Otherwise each pose is compared with its look-at part. Fmag3 of the full array
                // is set against Fmag3 of a copy of elements 3 to 5, and the pose counts as inside
                // when the second is smaller.
                int fromMag1 = MathExt.Fmag3(m_cameraInterpFromCoords);


                int[] fromTempXYZ = new int[m_cameraInterpFromCoords.Length - 3];
                System.Array.Copy(m_cameraInterpFromCoords, 3, fromTempXYZ, 0, m_cameraInterpFromCoords.Length - 3);
                int fromMag2 = MathExt.Fmag3(fromTempXYZ);

                bool firstIsInside = (fromMag2 < fromMag1);

                int toMag1 = MathExt.Fmag3(m_cameraInterpToCoords);

                int[] toTempXYZ = new int[m_cameraInterpToCoords.Length - 3];
                System.Array.Copy(m_cameraInterpToCoords, 3, toTempXYZ, 0, m_cameraInterpToCoords.Length - 3);
                int toMag2 = MathExt.Fmag3(toTempXYZ);

                bool secondIsInside = (toMag2 < toMag1);

                // Only when both poses are inside does the camera orbit around; any other mix goes
                // over the top.
                if (firstIsInside && secondIsInside)
                {
                    initInterpolationAround();
                }
                else
                {
                    initInterpolationOver();
                }
            }
            // Restarts the clock for the chosen interpolation.
            m_camStateTime = 0;
        }

        /// <summary>
        /// Linear move: the eyes stay as positions and only the view direction is turned into
        /// angles, with the azimuths brought within range of each other. Duration is the largest of
        /// 200, 200 per unit of eye travel and 200 per unit of angle between the two view vectors.
        /// Example: an eye travel of 2.0 (131072) with a small turn gives 400.
        /// </summary>
        private void initInterpolationLinear()
        {
            convertLookAtToAngles(ref m_cameraInterpFromCoords);
            convertLookAtToAngles(ref m_cameraInterpToCoords);
            fixupRadAngles(ref m_cameraInterpFromCoords[3], ref m_cameraInterpToCoords[3]);
            int dX = m_cameraInterpFromCoords[0] - m_cameraInterpToCoords[0];
            int dY = m_cameraInterpFromCoords[1] - m_cameraInterpToCoords[1];
            int dZ = m_cameraInterpFromCoords[2] - m_cameraInterpToCoords[2];
            int mag = MathExt.Fsqrt(MathExt.Fmag3Sqr(dX, dY, dZ));
            // Fmul by 200 in fixed point and a shift by 16 yield a whole number of duration units
            // from the distance.
            int timeDistanceBased = MathExt.Fmul(mag, 200 << 16) >> 16;
            int[] from = new int[3];
            int[] to = new int[3];
            // View vectors are rebuilt from the raw difference of elements 3 to 5 and 0 to 2.
            // After the angle conversion, elements 3 and 4 are angles, so these vectors mix angle
            // and position values as the code stands.
            from[0] = m_cameraInterpFromCoords[3] - m_cameraInterpFromCoords[0];
            from[1] = m_cameraInterpFromCoords[4] - m_cameraInterpFromCoords[1];
            from[2] = m_cameraInterpFromCoords[5] - m_cameraInterpFromCoords[2];
            to[0] = m_cameraInterpToCoords[3] - m_cameraInterpToCoords[0];
            to[1] = m_cameraInterpToCoords[4] - m_cameraInterpToCoords[1];
            to[2] = m_cameraInterpToCoords[5] - m_cameraInterpToCoords[2];
            int angle = MathExt.angleBetweenVectors3D(from, to);
            int timeAngleBased = MathExt.Fmul(angle, 200 << 16) >> 16;
            m_camInterpolationDuration = midp.Math.max(200,
                                                       midp.Math.max(timeDistanceBased,
                                                                     timeAngleBased));
            m_camState = CameraState.CAM_STATE_INTERPOLATING_LINEAR;
            m_camStateTime = 0;
        }

        /// <summary>
        /// Orbiting move: both eyes become azimuth and elevation, and element 2 of each becomes its
        /// distance from the origin, so the camera can sweep around at varying range. The distance
        /// curve mag1 + B·t + A·t² is stored as A and B, and B is always chosen so that A + B
        /// equals mag2 − mag1, ending the curve at mag2.
        /// </summary>
        private void initInterpolationAround()
        {
            int mag1 = MathExt.Fmag3(m_cameraInterpFromCoords);
            int mag2 = MathExt.Fmag3(m_cameraInterpToCoords);
            convertLookFromToAngles(ref m_cameraInterpFromCoords);
            convertLookFromToAngles(ref m_cameraInterpToCoords);
            fixupRadAngles(ref m_cameraInterpFromCoords[0], ref m_cameraInterpToCoords[0]);
            // When both distances are under 32768, the curve is bent so the camera swings out
            // while passing. ut is the share of mag1's shortfall from 32768 in the total
            // shortfall. Example: mag1 = mag2 = 16384 gives ut = 32768, b = 8192, a = −16384, A =
            // −32768 and B = 32768.
            if (mag1 < 32768 &&
                 mag2 < 32768)
            {
                int u1 = 32768 - mag1;
                int uTotal = u1 + (32768 - mag2);
                int ut = MathExt.Fdiv(u1, uTotal);
                int b = 32768 -
                          MathExt.Fmul(mag2, ut) - mag1;
                int a = MathExt.Fmul(ut, ut - 65536);
                m_interpolateAroundParaAF = MathExt.Fdiv(b, a);
                m_interpolateAroundParaBF = mag2 - m_interpolateAroundParaAF - mag1;
            }
            else
            {
                // Otherwise the distance simply changes in a straight line from mag1 to mag2.
                m_interpolateAroundParaAF = 0;
                m_interpolateAroundParaBF = mag2 - mag1;
            }
            m_cameraInterpFromCoords[2] = mag1;
            m_cameraInterpToCoords[2] = mag2;
            // Orbit moves always last 750, whatever the distance.
            m_camInterpolationDuration = 750;
            m_camState = CameraState.CAM_STATE_INTERPOLATING_AROUND;
            m_camStateTime = 0;
        }

        /// <summary>
        /// Over-the-top move: like the linear move the eyes stay positions and the view direction
        /// becomes angles. A height curve dY1 + B·t + A·t² is stored, with A + B = dY2 − dY1 so it
        /// ends at the target height. Example: dY1 = dY2 = 0 gives A = −83886 and B = 83886.
        /// </summary>
        private void initInterpolationOver()
        {
            convertLookAtToAngles(ref m_cameraInterpFromCoords);
            convertLookAtToAngles(ref m_cameraInterpToCoords);
            fixupRadAngles(ref m_cameraInterpFromCoords[3], ref m_cameraInterpToCoords[3]);
            int dY1 = m_cameraInterpFromCoords[1];
            int dY2 = m_cameraInterpToCoords[1];
            int b = 40 * dY1 + 24 * dY2 - 1258240;
            m_interpolateAroundParaAF = MathExt.Fdiv(b, 983040);
            m_interpolateAroundParaBF = dY2 - m_interpolateAroundParaAF - dY1;
            int dX = m_cameraInterpFromCoords[0] - m_cameraInterpToCoords[0];
            int dY = m_cameraInterpFromCoords[1] - m_cameraInterpToCoords[1];
            int dZ = m_cameraInterpFromCoords[2] - m_cameraInterpToCoords[2];
            int mag = MathExt.Fsqrt(MathExt.Fmag3Sqr(dX, dY, dZ));
            // Duration is 500 units per unit of eye travel, with no minimum, so two nearly equal
            // poses give a near-zero duration.
            m_camInterpolationDuration = MathExt.Fmul(mag, 500 << 16) >> 16;
            m_camState = CameraState.CAM_STATE_INTERPOLATING_OVER;
            m_camStateTime = 0;
        }
        #endregion

        #region Rendering


        /// <summary>
        /// Draws the scene for the current m_state. The states that end the switch with return skip
        /// the confirm and SMS overlays, while every other branch falls through to them. Those
        /// overlays are drawn last so they sit on top of the screen.
        /// </summary>
        public override void render(midp.Graphics g)
        {
            if (m_state == STATE_EXITGAME)
            {
                return;
            }
            // While loading only the progress screen is drawn over a cleared screen.
            if (m_state == STATE_LOADING)
            {
                clearScreen(g);
                m_engine.renderLoading(g, m_loadingProgress);
                return;
            }

            switch (m_state)
            {
                case STATE_CYLENOR:
                    {
                        renderCyleNor(g);
                    }
                    break;
                case STATE_INTRO:
                    {
                        renderIntro(g);
                    }
                    break;
                case STATE_FILESAVEERROR:
                    {
                        renderFileSaveError(g);
                    }
                    break;
                case STATE_CONFIRM_BLANK_BG:
                case STATE_NEW_CAREER_TRANSITION:
                    {
                        // Both states show a plain filled screen; the Begin/End pair brackets the
                        // 2D drawing.
                        g.Begin();
                        g.setColor(-16777216);
                        g.fillRect(0, 0, 800, 480);
                        g.End();
                    }
                    break;
                case STATE_PSA_MESSAGE:
                    {
                        renderPSA(g);
                    }
                    break;
                case STATE_CALLTOACTION:
                    {
                        renderCallToAction(g);
                    }
                    break;
                // SMS and view-car states show only the car; the buying, selling and choosing
                // states add the car list and stats on top.
                case STATE_INITIAL_BUY_CAR_SMS:
                case STATE_CAREER_VIEW_CAR:
                    {
                        renderCarWindow(g);
                    }
                    break;
                case STATE_INITIAL_BUY_CAR:
                case STATE_CAREER_BUY_CAR:
                case STATE_CAREER_SELL_CAR:
                case STATE_CAREER_CHOOSE_CAR:
                case STATE_MULTIPLAYER_CARSELECT:
                    {
                        renderCarWindow(g);
                        renderCarSelect(g);
                    }
                    break;
                case STATE_SAFEHOUSE_INTRO:
                case STATE_SAFEHOUSE_DRIFT_INTRO:
                case STATE_SAFEHOUSE_DRIFT_FINISHED:
                case STATE_MAINMENU:
                case STATE_MOREGAMES:
                    {
                        renderMainMenu(g);
                    }
                    break;
                case STATE_OPTIONS:
                    {
                        renderOptions(g);
                    }
                    break;
                case STATE_OPTIONS_SOUND:
                    {
                        renderOptionsSound(g);
                    }
                    break;
                case STATE_HELP:
                case STATE_ABOUT:
                    {
                        renderHelpAbout(g);
                    }
                    break;
                case STATE_ABOUT_MENU:
                    {
                        renderAboutMenu(g);
                    }
                    break;
                case STATE_ABOUT_BROWSER:
                    {
                        renderAboutBrowser(g);
                    }
                    break;
                case STATE_CAREER_GARAGE:
                    {
                        renderCarWindow(g);
                        m_engine.renderIconMenu(g);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP:
                    {
                        renderCareerTunerShop(g);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_TYPEMENU:
                    {
                        renderCareerTunerShopSubmenu(g);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_PERFORMANCE:
                    {
                        renderTunerShopPerformanceUpgrade(g);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_BODYKIT:
                    {
                        renderCareerTunerShopBodyKit(g);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_PAINTJOB:
                    {
                        renderCareerTunerShopPaintJob(g);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_SPOILER:
                    {
                        renderCareerTunerShopSpoiler(g);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_SUSHEIGHT:
                    {
                        renderCareerTunerShopSusHeight(g);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_VINYLS:
                    {
                        renderCareerTunerShopVinyls(g);
                    }
                    break;
                case STATE_CAREER_TUNERSHOP_WHEELS:
                    {
                        renderCareerTunerShopWheels(g);
                    }
                    break;
                case STATE_CAREER_SECTORSELECT:
                    {
                        // While the camera is still moving in from another state, only the car is
                        // drawn; the map appears once the move ends. STATE_INVALID as the previous
                        // state skips this wait.
                        if (isCameraInterpolating() && m_prevState != STATE_INVALID)
                        {
                            renderCarWindow(g);
                        }
                        else
                        {
                            renderSectorSelect(g);
                        }
                    }
                    break;
                case STATE_CAREER_EVENTSELECT:
                    {
                        if (isCameraInterpolating() && m_prevState != STATE_INVALID)
                        {
                            renderCarWindow(g);
                        }
                        else
                        {
                            renderEventSelect(g);
                        }
                    }
                    break;
                case STATE_CAREER_EVENTSELECTPLAYMOVIE:
                    {
                        clearScreen(g);
                    }
                    break;
                // Nothing is drawn in this state, but the overlays below still run.
                case STATE_MULTIPLAYER_WAIT:
                    break;
                case STATE_UPSELL:
                    {
                        m_engine.renderUpsell(g);
                    }
                    break;
                case STATE_LEADERBOARD:
                    {
                        renderLeaderboard(g);
                    }
                    break;
                case STATE_GAME_COMPLETE:
                    {
                        renderGameComplete(g);
                    }
                    break;
                case STATE_LEADERBOARDS:
                    {
                        renderLeaderboards(g);
                    }
                    break;
                case STATE_ACHIEVEMENTS:
                    {
                        renderAchievements(g);
                    }
                    break;
                case STATE_PURCHASE_FULL_VERSION:
                    {
                        xnaUnlockFullVersion.Render(g);
                    }
                    break;
                case STATE_EXITGAME:
                case STATE_CAREER_BOSSBEATEN:
                case STATE_CAREER_BOSSUNLOCKED:
                case STATE_START_GAME:
                // Listed states and any unknown state clear the screen and return before the
                // overlays.
                default:
                    {
                        clearScreen(g);
                    }
                    return;
            }

            // Confirm window first, then the SMS window; the SMS window only shows in the active
            // phase.
            if (waitingForConfirm())
            {
                renderConfirm(g);
            }
            if (m_showingSms && m_statePhase == STATE_PHASE_ACTIVE)
            {
                m_engine.renderWindow(g);
            }
        }

        private void renderFileSaveError(midp.Graphics g)
        {
            clearScreen(g);
        }

        /// <summary>
        /// Shows message 101 wrapped to the screen width less 40, centred vertically together with
        /// a header band two lines tall above it, and draws string 100 at the top of that band.
        /// Example: a 480-high screen and 4 lines of 20 give height 80 and redHeight 40, so offsetY
        /// = 180 + 40 = 220 and the header sits at 180.
        /// </summary>
        private void renderPSA(midp.Graphics g)
        {
            int maxWidth = m_engine.getWidth() - 40;
            clearScreen(g);
            m_engine.wrapString(101, 1, maxWidth);
            int redHeight = (m_engine.getLineHeight(1) << 1);
            int height = (m_engine.getNumWrappedLines() * m_engine.getLineHeight(1));
            int offsetY = ((m_engine.getHeight() - height - redHeight) >> 1) + redHeight;
            int endOfBlackY = offsetY - redHeight;
            m_engine.drawWrappedString(g, 1, m_engine.getHalfWidth(), offsetY, 10);
            m_engine.drawString(g, 100, 1, m_engine.getHalfWidth(), endOfBlackY, 10);
        }

        /// <summary>
        /// Black fill first, then the intro's quad effects over it.
        /// </summary>
        private void renderIntro(midp.Graphics g)
        {
            g.Begin();
            g.setColor(-16777216);
            g.fillRect(0, 0, 800, 480);
            g.End();


            QuadEffectManager qm = m_engine.getQuadEffectManager();
            qm.render(g);
        }

        /// <summary>
        /// Centres string 40, wrapped to the screen width less 20, vertically on a cleared screen.
        /// </summary>
        private void renderCallToAction(midp.Graphics g)
        {
            int maxWidth = m_engine.getWidth() - 20;

            clearScreen(g);
            m_engine.wrapString(40, 1, maxWidth);
            int height = (m_engine.getNumWrappedLines() * m_engine.getLineHeight(1));
            int offsetY = ((m_engine.getHeight() - height) >> 1);
            m_engine.drawWrappedString(g, 1, m_engine.getHalfWidth(), offsetY, 10);
        }

        private void renderAchievements(midp.Graphics g)
        {
            renderCarWindow(g);
            renderAchievementsMenu(g);
        }

        private void renderLeaderboards(midp.Graphics g)
        {
            renderCarWindow(g);
            renderLeaderboardsMenu(g);
        }
        /// <summary>
        /// Main menu: car view, quads and title, then a black strip of 89 pixels at the bottom
        /// unless an SMS is showing, then the icon row. The label above the selected icon is
        /// stretched from a three-part image using clip rectangles.
        /// </summary>
        private void renderMainMenu(midp.Graphics g)
        {
            renderCarWindow(g);
            m_engine.getQuadEffectManager().render(g);
            g.Begin();
            m_engine.renderTitle(g);
            if (!m_showingSms)
            {
                g.setColor(Color.Black);
                g.fillRect(0, m_engine.getHeight() - 89, m_engine.getWidth(),
                    89);
            }
            if (menuItems != null)
            {
                int iconOffsetX = 122; // hardcoded until layout is ported to XNA
                int curX = this.curX + START_X;
                // With no scroll in progress the row shows at most MENU_MAIN_NUM_ICONS items;
                // while scrolling it uses curNumIcons.
                int n = (scrollState == SCROLL_STATE_NONE) ? midp.Math.min(menuItems.Count, MENU_MAIN_NUM_ICONS) : curNumIcons;
                // Drawing starts at menu index 1, so menuItems[0] is never drawn as an icon here.
                for (int i = 1; i < n; i++)
                {
                    // Item id 0 has its own button images; every other item uses the shared on/off
                    // buttons.
                    if (menuItems[i] == 0)
                    {
                        if (menuItems[i] == itemSelected)
                        {
                            g.drawImage(imgButtonMoreGamesOn, curX, 436f, 18);
                        }
                        else
                        {
                            g.drawImage(imgButtonMoreGamesOff, curX, 436f, 18);
                        }
                    }
                    else if (menuItems[i] == itemSelected)
                    {
                        g.drawImage(imgButtonOn, curX, 436f, 18);
                    }
                    else
                    {
                        g.drawImage(imgButtonOff, curX, 436f, 18);
                    }

                    if (i <= curNumIcons && menuItems[i] == itemSelected)
                    {
                        // The label spans two ninths of the screen width. imgLabel is treated as
                        // three equal slices of width len: left cap, repeatable middle, right cap.
                        int labelContainerLength = (2 * m_engine.getWidth() / 9);
                        int len = imgLabel.getWidth() / 3;
                        int labelX = curX - (labelContainerLength >> 1) - (len >> 1);
                        int startLabelX = labelX;
                        // Each clip window is one slice wide, and the image is offset so only the
                        // wanted slice shows: offset 0 for the left cap, −len for the middle,
                        // −2·len for the right cap.
                        g.setClip(labelX, 0, len, m_engine.getHeight());
                        g.drawImage(imgLabel, labelX, 361 - imgArrow.getHeight() - 2, 17);
                        startLabelX += len;
                        while (startLabelX < labelX + labelContainerLength)
                        {
                            g.setClip(startLabelX, 0, len, m_engine.getHeight());
                            g.drawImage(imgLabel, startLabelX - len, 361 - imgArrow.getHeight() - 2, 17);
                            startLabelX += len;
                        }

                        g.setClip(startLabelX, 0, len, m_engine.getHeight());
                        g.drawImage(imgLabel, startLabelX - (len * 2), 361 - imgArrow.getHeight() - 2, 17);

                        // Clip is reset to the full screen before the arrow and text so they are
                        // not cut off.
                        g.setClip(0, 0, m_engine.getWidth(), m_engine.getHeight());
                        g.drawImage(imgArrow, curX, 395, 34);
                        m_engine.drawString(g, MAIN_MENU_STRINGS[menuItems[i]], 1, curX, 356, 66);
                    }

                    // The icon goes on after its button so it sits on top of it.
                    g.drawImage(imgIcons[menuItems[i]], curX, 436f, 18);
                    curX += iconOffsetX;
                }
                g.setClip(0, 0, m_engine.getWidth(), m_engine.getHeight());
                g.setColor(0);

                g.fillRect(0, (MENU_BACKER_Y_POS >> 16) - (menu_gradient.getHeight() >> 1), 0, menu_gradient.getHeight());
                g.fillRect(m_engine.getWidth(), (MENU_BACKER_Y_POS >> 16) - (menu_gradient.getHeight() >> 1), 0, menu_gradient.getHeight());
                
            }

            // With seven or more icons the row scrolls, so edge gradients and arrows are drawn;
            // the left arrow is the same image turned by pi.
            if (curNumIcons >= 7)
            {
                g.drawImage(menu_gradient, 0, (MENU_BACKER_Y_POS >> 16), 81);
                g.drawImage(menu_gradient, m_engine.getWidth(), (MENU_BACKER_Y_POS >> 16),
                            20);
                g.drawImage(imgMainMenuArrow, 2, 436f, 17, (float)(Math.PI), 0xFF);
                g.drawImage(imgMainMenuArrow, AppEngine.getCanvas().getWidth() - 2, 436f,
                            20);
            }

            // The unlock button only appears in trial mode, once the main menu has made it.
            if (Game1.IsTrialMode && btnUnlock != null)
            {
                btnUnlock.render(g);
            }

            // The Begin opened before the title is closed here for the whole menu.
            g.End();
        }


        private void renderOptions(midp.Graphics g)
        {
            renderCarWindow(g);
            m_engine.renderIconMenu(g);
        }
        private void renderHelpAbout(midp.Graphics g)
        {
            renderCarWindow(g);
            m_engine.renderWindow(g);
            m_engine.getQuadEffectManager().render(g);
            g.Begin();
            m_engine.renderTitle(g);
            g.End();
        }

        private void renderAboutMenu(midp.Graphics g)
        {
            QuadEffectManager qm = m_engine.getQuadEffectManager();
            renderCarWindow(g);
            m_engine.renderWindow(g);
            qm.render(g);
            g.Begin();
            m_engine.renderTitle(g);
            if (m_statePhase == STATE_PHASE_ACTIVE)
            {
                renderAboutMenuButtonLabel(g, 391, 28);
                renderAboutMenuButtonLabel(g, 396, 576);
                renderAboutMenuButtonLabel(g, 401, 577);
                renderAboutMenuButtonLabel(g, 406, 578);
                int strId = 580;
                if (m_engine.getTrackingEnabled())
                {
                    strId = 579;
                }
                renderAboutMenuButtonLabel(g, 411, strId);
            }
            g.End();
        }

        /// <summary>
        /// Draws a label at the position of quad mesh quadMeshID, using the small font when the big
        /// font would be wider than the mesh.
        /// </summary>
        void renderAboutMenuButtonLabel(midp.Graphics g, int quadMeshID, int labelStringID)
        {
            QuadEffectManager qm = m_engine.getQuadEffectManager();
            const int fontType = 6;//big
            const int fontTypeAlt = 0;//small
            int font = fontType;
            int quadWidth, quadX, quadY;
            quadWidth = qm.getMeshWidth(quadMeshID);
            quadX = qm.getMeshX(quadMeshID);
            quadY = qm.getMeshY(quadMeshID);
            if (m_engine.getStringWidth(labelStringID, fontType) > quadWidth)
            {
                font = fontTypeAlt;
            }
            m_engine.drawString(g, labelStringID, font, quadX, quadY, 18);
        }
    
        private void renderAboutBrowser(midp.Graphics g)
        {
            renderCarWindow(g);
        }

        /// <summary>
        /// Returns false only when a car is selected and its price is above the career money. A
        /// null menu or no selection (-1) counts as affordable.
        /// </summary>
        private bool canPurchaseSelectedCar(ref short[] menu)
        {
            if (menu != null)
            {
                int selectedItem = AppEngine.menuGetSelectedItem(menu);
                if (selectedItem != -1)
                {
                    int money = m_engine.rmsGetCareerMoney();
                    int price = m_engine.getCarPrice(selectedItem);

                    if (money < price)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Car list and stats, then the purse and cost. For a locked car it also adds a line saying
        /// what unlocks it: either the missing style points or the event and sector to clear. Every
        /// string buffer taken from AppEngine is handed back after use.
        /// </summary>
        private void renderCarSelect(midp.Graphics g)
        {
            m_engine.renderCarMenu(g);
            renderCarStats(g);
            g.Begin();

            renderCarPurseCostTextOnBacking(g);
            int itemSelected = AppEngine.menuGetSelectedItem(m_menuCarChoose);
            if (!m_engine.isCarUnlocked(itemSelected))
            {
                int neededStylepoints = m_engine.getRequiredStylePointsForCar(itemSelected);
                int eventNeededToUnlock = m_engine.getCarUnlockEvent(itemSelected);
                int sectorNeededToUnlock = m_engine.getCarUnlockSector(itemSelected);
                SDKStringIM requiredstr = AppEngine.getStringBuffer();
                if (neededStylepoints > 0)
                {
                    int curstylepoints = m_engine.rmsGetCareerStylepoints();
                    SDKStringIM template = AppEngine.getStringBuffer();
                    SDKStringIM diffStr = AppEngine.getStringBuffer();
                    m_engine.appendString(template, 562);
                    // The shortfall is needed minus current style points and is written into the
                    // first placeholder of template 562.
                    m_engine.intToSDKString(neededStylepoints - curstylepoints, true, diffStr);
                    SDKStringIM filled = template.replaceFirst(diffStr);
                    m_engine.appendString(requiredstr, filled);
                    AppEngine.releaseStringBuffer(template);
                    AppEngine.releaseStringBuffer(diffStr);
                }
                else
                {
                    common.Sector sector = m_engine.getSector(sectorNeededToUnlock);
                    common.Event @event = sector.eventArray[eventNeededToUnlock];
                    SDKStringIM template = AppEngine.getStringBuffer();
                    SDKStringIM eventStr = AppEngine.getStringBuffer();
                    SDKStringIM sectorStr = AppEngine.getStringBuffer();
                    template.toString();
                    eventStr.toString();
                    sectorStr.toString();
                    m_engine.appendString(template, 563);
                    m_engine.appendString(eventStr, (int)@event.titleId);
                    m_engine.appendString(sectorStr, (int)sector.nameId);
                    template.toString();
                    eventStr.toString();
                    sectorStr.toString();
                    SDKStringIM[] replaceStrs = new SDKStringIM[2];
                    replaceStrs[0] = eventStr;
                    replaceStrs[1] = sectorStr;
                    // Template 563 takes two values in order: the event title, then the sector
                    // name.
                    SDKStringIM filled = template.replace(replaceStrs);
                    filled.toString();
                    m_engine.appendString(requiredstr, filled);
                    AppEngine.releaseStringBuffer(template);
                    AppEngine.releaseStringBuffer(eventStr);
                    AppEngine.releaseStringBuffer(sectorStr);
                }
                m_engine.drawString(g, requiredstr, 1, m_engine.getHalfWidth(), 340, 66);
                AppEngine.releaseStringBuffer(requiredstr);
            }

            g.End();
        }

        /// <summary>
        /// A sector unlocks for every full 8 events cleared. Example: 17 cleared gives 2, so
        /// sectors 0 to 2 are open and sector 3 is locked.
        /// </summary>
        private bool isSectorLocked(byte sectorIndex)
        {
            int totalEventsCleared = m_engine.getEventClearedCount();
            return ((totalEventsCleared >> 3) < sectorIndex);
        }

        /// <summary>
        /// Events are counted as 8 per sector in one running order, and an event is locked while
        /// fewer events are cleared than its place in that order. Example: with 17 cleared, sector
        /// 2 event 1 (place 17) is open and event 2 (place 18) is locked.
        /// </summary>
        private bool isEventLocked(byte sectorIndex, byte eventIndex)
        {
            int totalEventsCleared = m_engine.getEventClearedCount();
            return (totalEventsCleared < ((sectorIndex << 3) + eventIndex));
        }

        /// <summary>
        /// Map quads, the sector title text, then a second quad pass with argument 64 drawn after
        /// the text.
        /// </summary>
        private void renderSectorSelect(midp.Graphics g)
        {
            QuadEffectManager qm = m_engine.getQuadEffectManager();
            qm.render(g);
            g.Begin();
            m_engine.drawString(g, 224, 10, 10, MAP_SECTOR_TITLE_TEXT_Y, 65);
            g.End();
            qm.render(g, 64);

        }

        /// <summary>
        /// Shows one page of up to 8 event records. The header and rows are drawn only in the
        /// active phase; before that only the quads and title appear.
        /// </summary>
        private void renderLeaderboard(midp.Graphics g)
        {
            QuadEffectManager qm = m_engine.getQuadEffectManager();
            qm.render(g);
            qm.render(g, 64);
            g.Begin();
            m_engine.renderTitle(g);
            if (m_statePhase != STATE_PHASE_ACTIVE)
            {
                g.End();
                return;
            }
            int top = qm.getMeshTop(361);
            int left = qm.getMeshLeft(361);
            int y = top + 8;
            // On page 3 the type and style point columns are left out and the title column moves
            // right by 66.
            bool needsFiveColumns = m_leaderboardCurPage == 3;
            int start = 8 * m_leaderboardCurPage;
            int yOffset = m_engine.getLineHeight(1);
            int offsetAY = y + m_engine.getLineHeightAllCaps(10) + 8;
            int offsetB = yOffset >> 1;
            int columnCHintX = left + 266;
            int columnDHintX = columnCHintX + 16;
            int columnEHintX = columnDHintX + 183;
            int columnFHintX = columnEHintX + 133;
            if (needsFiveColumns)
            {
                columnCHintX += 66;
            }
            m_engine.drawString(g, (int)m_engine.getSector(m_leaderboardCurPage).nameId, 10, m_engine.getWidth() >> 1, y, 10);
            int rowY = offsetAY;
            m_engine.drawString(g, 558, 1, columnCHintX, rowY, 12);
            if (!needsFiveColumns)
            {
                m_engine.drawString(g, 559, 1, columnDHintX, rowY, 9);
            }
            m_engine.drawString(g, 560, 1, columnEHintX, rowY, 9);
            if (!needsFiveColumns)
            {
                m_engine.drawString(g, 567, 1, columnFHintX, rowY, 9);
            }
            rowY += yOffset + offsetB;
            // The events counted past the normal set are listed only once at least 24 events are
            // cleared.
            bool unlockedOk = m_engine.getEventClearedCount() >= 24;
            int total = unlockedOk ? m_engine.getTotalEventsAndDrift() : m_engine.getTotalEvents();
            for (int i = start; i - start < 8 && i < total; i++)
            {
                // Turns the running index i into sector j and event k by subtracting whole sector
                // sizes. Example: with sectors of 8 events, i = 10 gives j = 1 and k = 2.
                int j = 0, k = i;
                int sectorMax = m_engine.getSector(j).eventArray.Length;
                while (k >= sectorMax)
                {
                    common.Sector sector = m_engine.getSector(j);
                    k -= sector.eventArray.Length;
                    ++j;
                    sectorMax = m_engine.getSector(j).eventArray.Length;
                }
                common.Event evt = m_engine.getEvent(j, k);
                m_engine.drawString(g, (int)evt.titleId, 1, columnCHintX, rowY, 12);
                if (!needsFiveColumns)
                {
                    m_engine.drawString(g, (int)m_engine.getEventName(evt.type), 1, columnDHintX, rowY, 9);
                }
                SDKStringIM sb = AppEngine.getStringBuffer();
                m_engine.setRecordForEventToString(sb, j, k);
                m_engine.drawString(g, sb, 1, columnEHintX, rowY, 9);
                if (!needsFiveColumns)
                {
                    int record = m_engine.rmsGetTrackBiggestStylepoints(evt.trackId);
                    m_engine.intToSDKString(record, true, sb);
                    m_engine.drawString(g, sb, 1, columnFHintX, rowY, 9);
                }
                AppEngine.releaseStringBuffer(sb);
                rowY += yOffset;
            }
            SDKStringIM pageHint = AppEngine.getStringBuffer();
            m_engine.appendString(pageHint, 182);
            m_engine.appendString(pageHint, " ");
            m_engine.appendInt(pageHint, m_leaderboardCurPage + 1);
            m_engine.appendString(pageHint, 177);
            m_engine.appendInt(pageHint, m_leaderboardMaxPages);
            int pageX = m_engine.getWidth() >> 1;
            // Page hint sits below the header row and eight rows, whether or not the page is full.
            int pageY = offsetAY + yOffset + offsetB + (yOffset << 3) + offsetB;
            m_engine.drawString(g, pageHint, 1, pageX, pageY, 10);
            AppEngine.releaseStringBuffer(pageHint);
            g.End();
        }

        /// <summary>
        /// Picks which stat lines an event type shows. Any type not listed, such as 9, gets 0, so
        /// only the lines the caller adds itself appear.
        /// </summary>
        private int getEventStatsRenderFlags(int eventType)
        {
            int flags = 0;
            if (eventType == 0)
            {
                flags = RENDER_LENGTH | RENDER_NUM_LAPS | RENDER_BEST_RACE_TIME | RENDER_FASTEST_LAP;
            }
            else if (eventType == 1)
            {
                flags = RENDER_LENGTH | RENDER_BEST_RACE_TIME;
            }
            else if (eventType == 2)
            {
                flags = RENDER_LENGTH | RENDER_BEST_RACE_TIME | RENDER_FASTEST_LAP;
            }
            else if (eventType == 3)
            {
                flags = RENDER_BEST_TIME | RENDER_REQ_TAKEDOWNS;
            }
            else if (eventType == 4)
            {
                flags = RENDER_BEST_TIME;
            }
            else if (eventType == 6)
            {
                flags = RENDER_BEST_BOUNTY | RENDER_TARGET_BOUNTY;
            }
            else if (eventType == 5)
            {
                flags = RENDER_BEST_TIME;
            }
            else if (eventType == 7)
            {
                flags = RENDER_BEST_TIME;
            }
            else if (eventType == 8)
            {
                flags = RENDER_TARGET_DRIFT | RENDER_BEST_DRIFT;
            }
            return flags;
        }
        #endregion

        #region Rendering of the remaining screens

        /// <summary>
        /// Scene root for the car view, created on first use and kept across frames.
        /// </summary>
        private m3g.World m_carWorld;
        /// <summary>
        /// The car render group currently attached to m_carWorld, tracked so it can be removed when
        /// the car changes.
        /// </summary>
        private m3g.Group m_carWorldGroup;

        /// <summary>
        /// Black fill over the whole engine screen size inside its own Begin/End.
        /// </summary>
        private void clearScreen(midp.Graphics g)
        {
            g.Begin();
            g.setColor(-16777216);
            g.fillRect(0, 0, m_engine.getWidth(), m_engine.getHeight());
            g.End();
        }

        /// <summary>
        /// The start-up logo screen: the quads of the splash over black.
        /// </summary>
        private void renderCyleNor(midp.Graphics g)
        {
            clearScreen(g);
            m_engine.getQuadEffectManager().render(g);
        }

        /// <summary>
        /// The garage with the current car, seen through the menu camera, under the quads of the
        /// menus. The car's render group holds its reflection and the setting.
        /// </summary>
        private void renderCarWindow(midp.Graphics g)
        {
            // The screen is cleared even when there is no car or camera to draw.
            clearScreen(g);
            CarModel car = m_carGarage.getCarModel();
            if (car == null || m_carCamera == null)
            {
                return;
            }
            if (m_carWorld == null)
            {
                m_carWorld = new m3g.World();
            }
            m3g.Group group = car.getRenderGroup();
            // When the car's render group changes, the old one is detached before the new one is
            // attached, so the world holds one car group at a time.
            if (group != m_carWorldGroup)
            {
                if (m_carWorldGroup != null)
                {
                    m_carWorld.removeChild(m_carWorldGroup);
                }
                m_carWorld.addChild(group);
                m_carWorldGroup = group;
            }
            m3g.Graphics3D g3D = m_engine.getGraphics3D();
            // Every bindTarget is paired with the releaseTarget below after the world is rendered.
            g3D.bindTarget(g, midp.JavaLib.GraphicsDevice);
            g3D.setCamera(m_carCamera, ref m_carCameraTransform);
            g3D.render(m_carWorld);
            g3D.releaseTarget();
        }

        private void renderConfirm(midp.Graphics g)
        {
            m_engine.renderWindow(g);
        }

        private void renderOptionsSound(midp.Graphics g)
        {
            renderCarWindow(g);
            m_engine.getQuadEffectManager().render(g);
            g.Begin();
            m_engine.renderTitle(g);
            g.End();
        }

        /// <summary>
        /// The tuner shop screens: the car, the icon menu or the quads of the upgrade, the stat
        /// bars where the state shows them, and the cash and cost.
        /// </summary>
        private void renderCareerTunerShop(midp.Graphics g)
        {
            renderCarWindow(g);
            m_engine.renderIconMenu(g);
            renderTunerShopOverlay(g);
        }

        private void renderCareerTunerShopSubmenu(midp.Graphics g)
        {
            renderCarWindow(g);
            m_engine.renderIconMenu(g);
            renderTunerShopOverlay(g);
        }

        private void renderTunerShopPerformanceUpgrade(midp.Graphics g)
        {
            renderCarWindow(g);
            m_engine.renderIconMenu(g);
            renderCarStats(g);
            renderTunerShopOverlay(g);
        }

        private void renderCareerTunerShopBodyKit(midp.Graphics g)
        {
            renderCarWindow(g);
            renderTunerShopOverlay(g);
        }

        private void renderCareerTunerShopPaintJob(midp.Graphics g)
        {
            renderCarWindow(g);
            renderTunerShopOverlay(g);
        }

        private void renderCareerTunerShopSpoiler(midp.Graphics g)
        {
            renderCarWindow(g);
            renderTunerShopOverlay(g);
        }

        private void renderCareerTunerShopSusHeight(midp.Graphics g)
        {
            renderCarWindow(g);
            renderTunerShopOverlay(g);
        }

        private void renderCareerTunerShopVinyls(midp.Graphics g)
        {
            renderCarWindow(g);
            renderTunerShopOverlay(g);
        }

        private void renderCareerTunerShopWheels(midp.Graphics g)
        {
            renderCarWindow(g);
            renderTunerShopOverlay(g);
        }

        /// <summary>
        /// Quads and title over the shop. Purse and cost appear only inside an upgrade screen, not
        /// in the top shop menu or the type menu.
        /// </summary>
        private void renderTunerShopOverlay(midp.Graphics g)
        {
            m_engine.getQuadEffectManager().render(g);
            g.Begin();
            m_engine.renderTitle(g);
            if (m_state != STATE_CAREER_TUNERSHOP && m_state != STATE_CAREER_TUNERSHOP_TYPEMENU)
            {
                renderCarPurseCostTextOnBacking(g);
            }
            g.End();
        }

        /// <summary>
        /// The player's cash on the purse backing and, when there is one, the price on the cost
        /// backing; a locked item shows the unknown price.
        /// </summary>
        private void renderCarPurseCostTextOnBacking(midp.Graphics g)
        {
            // Cash goes just after the left edge of the purse backing. The cost is centred on the
            // middle cost backing and skipped when m_carPriceOffset is COST_NONE.
            QuadEffectManager qm = m_engine.getQuadEffectManager();
            int purseY = qm.getMeshY(QuadEffectManager.MESH_PURSE_BACKING);
            int purseX = qm.getMeshLeft(QuadEffectManager.MESH_PURSE_BACKING);
            m_engine.drawString(g, m_stringBufferTotalCash, 1, purseX + STAT_PURSE_LABEL_X, purseY, 1 | 16);
            if (m_carPriceOffset == COST_NONE)
            {
                return;
            }
            int costX = qm.getMeshX(QuadEffectManager.MESH_CAR_COST_BACKING_MIDDLE);
            int costY = qm.getMeshY(QuadEffectManager.MESH_CAR_COST_BACKING_MIDDLE);
            SDKStringIM price = (m_carPriceOffset == COST_BACKING_LOCKED) ? m_stringBufferUnknownCash : m_stringBufferCarPrice;
            m_engine.drawString(g, price, 1, costX, costY + STAT_COST_Y, 2 | 16);
        }

        /// <summary>
        /// The map of the chosen sector with its events, and the details of the chosen event.
        /// </summary>
        private void renderEventSelect(midp.Graphics g)
        {
            // Map quads, then sector title and a right-aligned stack of event details starting at
            // y 96, then a second quad pass with argument 64 over the text. Title and cash reward
            // are always added to the type's flags.
            QuadEffectManager qm = m_engine.getQuadEffectManager();
            qm.render(g);
            g.Begin();
            common.Sector sector = m_engine.getCurrentSector();
            m_engine.drawString(g, (int) sector.nameId, 10, MAP_SECTOR_TITLE_TEXT_X, MAP_SECTOR_TITLE_TEXT_Y, 65);
            common.Event evt = m_engine.getCurrentEvent();
            int flags = getEventStatsRenderFlags(evt.type) | RENDER_TITLE | RENDER_CASH_REWARD;
            int x = m_engine.getWidth() - 24;
            int y = 96;
            int line = m_engine.getLineHeight(1);
            if ((flags & RENDER_TITLE) != 0)
            {
                m_engine.drawString(g, (int) evt.titleId, 10, x, y, 4 | 8);
                y += m_engine.getLineHeight(10);
            }
            // The event number line is drawn whatever the flags.
            m_engine.drawString(g, m_stringBufferEventNum, 1, x, y, 4 | 8);
            y += line;
            SDKStringIM[] values = { m_stringBufferLength, m_stringBufferLaps, m_stringBufferBestTime, m_stringBufferBestRaceTime,
                                     m_stringBufferFastestLap, m_stringBufferCashReward, m_stringBufferReqTakedowns,
                                     m_stringBufferTargetBounty, m_stringBufferBestBounty };
            int[] valueFlags = { RENDER_LENGTH, RENDER_NUM_LAPS, RENDER_BEST_TIME, RENDER_BEST_RACE_TIME, RENDER_FASTEST_LAP,
                                 RENDER_CASH_REWARD, RENDER_REQ_TAKEDOWNS, RENDER_TARGET_BOUNTY, RENDER_BEST_BOUNTY };
            // Lines are stacked in the order of this table, not the order of the flags, and each
            // shown line moves y down one line height.
            for (int i = 0; i < values.Length; i++)
            {
                if ((flags & valueFlags[i]) != 0)
                {
                    m_engine.drawString(g, values[i], 1, x, y, 4 | 8);
                    y += line;
                }
            }
            g.End();
            qm.render(g, 64);
        }

        private void renderAchievementsMenu(midp.Graphics g)
        {
            // Window, then title inside its own Begin/End.
            m_engine.renderWindow(g);
            g.Begin();
            m_engine.renderTitle(g);
            g.End();
        }

        private void renderLeaderboardsMenu(midp.Graphics g)
        {
            m_engine.renderWindow(g);
            g.Begin();
            m_engine.renderTitle(g);
            g.End();
        }

        #endregion
    }
}
