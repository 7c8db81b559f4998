/*
 * Drives the car shown in the garage menu, rolling it out of view and back in while new car models
 * load through a background load object. update advances the current environment's animation,
 * collects finished loads and steps a four-state transition: IDLE parks the car at 0, OFF eases it
 * away, NO_CAR hides it while the pending load runs, and ON eases the new car in. switchCar queues
 * threaded loads, while loadCar and driveIn(int) load on the caller's thread and cancel any
 * threaded result. The environment mesh and reflection map are attached to the current car's
 * render group, so they are moved on every model swap.
 */
using System;
using m3g;
using midp;

namespace nf9_xna
{
    public class SceneMenuGarage
    {
        /// <summary>
        /// Environment indices into m_envArray; ENV_NONE means no backdrop is attached and no
        /// reflection map is passed to car loads.
        /// </summary>
        public const int ENV_NONE=-1,
	                    ENV_GARAGE = 0,
                        ENV_ALLEY = 1,
                        ENV_NUM = 2;


        /// <summary>
        /// Transition states: NO_CAR hides the car, IDLE parks it at position 0, OFF rolls it away,
        /// ON rolls it in.
        /// </summary>
        private const int TRANS_STATE_NO_CAR = 0,
	                      TRANS_STATE_IDLE = 1,
	                      TRANS_STATE_OFF = 2,
	                      TRANS_STATE_ON = 3;

        /// <summary>
        /// Durations are in the same units as update's timeStep. Distances are 16.16 fixed point,
        /// so 524288 is 8.0. Directions multiply the position, so BACKWARD mirrors each roll.
        /// </summary>
        public const int CAR_ROLLOFF_DURATION = 400,
	                     CAR_ROLLON_DURATION = 400,
                         CAR_ROLLOFF_DISTANCE = 524288,
                         CAR_ROLLON_DISTANCE = 524288,
                         CAR_DIRECTION_FORWARD = 1,
                         CAR_DIRECTION_BACKWARD = -1;

        private Boolean m_loaded;
        private SceneMenuGarageEnvironment[] m_envArray;
        private int m_environmentIndex;
        private CarModel m_carModelCurrentNormal;
        private CarModel m_carModelCurrentReflection;
        private int m_currentCarIndex;
        /// <summary>
        /// Environment the shown car was loaded for; loadCar and driveIn(int) reload when either
        /// this or the car index differs from the request.
        /// </summary>
        private int m_currentCarEnvironment;

        private ThreadedMenuCarLoad m_carLoadThread;
        /// <summary>
        /// Set when a synchronous load replaces the car, so update drops the result of any threaded
        /// load still in flight.
        /// </summary>
        private Boolean m_carLoadThreadCancelled;
        /// <summary>
        /// Index the running load object is building versus the latest one requested; update starts
        /// another load when they differ.
        /// </summary>
        private int m_currentThreadCarIndex;
        private int m_nextThreadCarIndex;

        private int m_transState;
        private int m_transStateTime;
        /// <summary>
        /// Current car offset along its travel axis in 16.16 fixed point, compared in
        /// setCarPositionF to skip redundant model updates.
        /// </summary>
        private int m_carPositionF;
        /// <summary>
        /// The next direction is copied into the current one only when an ON or OFF roll begins, so
        /// a change made mid-roll waits for the next roll.
        /// </summary>
        private int m_carTransDirectionCurrent, m_carTransDirectionNext;

        public CarModel getCarModel() { return m_carModelCurrentNormal; }
        public CarModel getCarModelReflection() { return m_carModelCurrentReflection; }
        public int getCarIndex() { return m_currentCarIndex; }

        public SceneMenuGarage()
        {
            m_loaded = false;
            //Environment items
            m_envArray = new SceneMenuGarageEnvironment[ENV_NUM];
            m_environmentIndex = ENV_GARAGE;
            for (int i = 0; i != ENV_NUM; ++i)
                m_envArray[i] = new SceneMenuGarageEnvironment();
            //Car
            m_carModelCurrentNormal = null;
            m_carModelCurrentReflection = null;
            m_currentCarIndex = -1;
            m_currentCarEnvironment = ENV_GARAGE;
            //Loading Thread
            m_carLoadThread = null;
            m_carLoadThreadCancelled = false;
            m_currentThreadCarIndex = -1;
            m_nextThreadCarIndex = -1;
            //Transition
            m_transState = TRANS_STATE_IDLE;
            m_transStateTime = 0;
            m_carPositionF = 0;
            m_carTransDirectionCurrent = CAR_DIRECTION_FORWARD;
            m_carTransDirectionNext = CAR_DIRECTION_FORWARD;
        }

        public void Dispose()
        {
	        m_carLoadThread = null;
	        for (int i = 0; i!= ENV_NUM; ++i)
            {
		        m_envArray[i].Dispose();
                m_envArray[i] = null;
	        }
	        m_carModelCurrentNormal = null;
	        m_carModelCurrentReflection = null;
        }

        public Boolean isIdle() { return m_transState == TRANS_STATE_IDLE; }

        public Boolean isDoneTransitioning()
        {
            // True when no roll is in progress, whether the car is parked or hidden.
            return m_transState == TRANS_STATE_NO_CAR || m_transState == TRANS_STATE_IDLE;
        }

        public void setCarPositionF(int positionF)
        {
            // Returns early on no change, which is why setCarFromLoadObject nudges the stored
            // value before placing a new model.
            if (m_carPositionF == positionF)
                return;

            m_carPositionF = positionF;
            if (m_carModelCurrentNormal != null)
            {
                m_carModelCurrentNormal.setCarTranslationx(0, 0, positionF);
                // The reflection model gets the same offset and wheel angle so both stay in step.
                m_carModelCurrentReflection.setCarTranslationx(0, 0, positionF);

                // Wheel angle follows distance travelled: 5242880 is 80.0 in 16.16, so a move to
                // 2.0 (131072) gives 160 degrees before normalisation.
                int wheelRotationDegreesF = MathExt.normaliseAngleDegreesF(MathExt.Fmul(positionF, 5242880));
                m_carModelCurrentNormal.setWheelRotation(wheelRotationDegreesF);
                m_carModelCurrentReflection.setWheelRotation(wheelRotationDegreesF);
            }
        }

        public Boolean isLoaded() { return m_loaded; }
        public void load()
        {
            if (!m_loaded)
            {
                // The garage gets an animated mesh plus floor and decal appearances; the alley
                // passes -1 as its animation id, so only its background mesh is built.
                m_envArray[ENV_GARAGE].loadItems(115, 119, 339, 6, 340, 37, true, true);
                m_envArray[ENV_ALLEY].loadItems(112, 67, 330, 5, -1, -1, false, false);
                m_loaded = true;
            }
        }

        public void update(int timeStep)
        {
            SceneMenuGarageEnvironment env = null;
            // The environment is looked up first so its reflection map is at hand if a new
            // threaded load has to start below.
            if (m_environmentIndex != ENV_NONE)
            {
                env = m_envArray[m_environmentIndex];
                env.update(timeStep);
            }

            m_transStateTime += timeStep;
            // The finished load object is taken off m_carLoadThread before anything else, so a
            // cancelled result is simply dropped.
            if ((m_carLoadThread != null) && m_carLoadThread.isFinished())
            {
                ThreadedMenuCarLoad loadObject = m_carLoadThread;
                m_carLoadThread = null;
                if (!m_carLoadThreadCancelled)
                {
                    // Another car was chosen while this one loaded, so the result is discarded and
                    // the latest index is loaded. If the state is NO_CAR, setTransState ignores
                    // the request for OFF and the car stays hidden while the new load runs.
                    if (m_currentThreadCarIndex != m_nextThreadCarIndex)
                    {
                        m_currentThreadCarIndex = m_nextThreadCarIndex;
                        m_carLoadThread = new ThreadedMenuCarLoad(m_currentThreadCarIndex, env != null ? env.reflectionMap : null);
                        m_carLoadThread.start();
                        setTransState(TRANS_STATE_OFF);
                    }
                    else
                    {
                        // The model is placed at the roll-on distance, and the ON case below
                        // recomputes its position in this same call, starting at -8.0 times the
                        // direction.
                        setCarFromLoadObject(loadObject, m_currentThreadCarIndex, CAR_ROLLON_DISTANCE);
                        setTransState(TRANS_STATE_ON);
                    }
                }
            }

            switch (m_transState)
            {
                case TRANS_STATE_IDLE:
                    {
                        setCarPositionF(0);
                        break;
                    }
                case TRANS_STATE_OFF:
                    {
                        // When the roll-off ends the car is hidden and a queued load that is not
                        // yet loading is started, so loading happens out of view.
                        if (m_transStateTime >= CAR_ROLLOFF_DURATION)
                        {
                            setTransState(TRANS_STATE_NO_CAR);
                            if ((m_carLoadThread != null) && !m_carLoadThread.isLoading())
                            {
                                m_carLoadThread.start();
                            }
                        }
                        else
                        {
                            // Ease-in curve: t is elapsed over duration in 16.16, squared, then
                            // scaled by the distance. At 200 of 400, t is 0.5, then 0.25, giving
                            // 2.0 (131072) times the direction.
                            int t = MathExt.Fdiv(m_transStateTime<<16, CAR_ROLLOFF_DURATION<<16);
                            t = MathExt.Fmul(t, t);
                            t = MathExt.Fmul(t, CAR_ROLLOFF_DISTANCE);
                            setCarPositionF(m_carTransDirectionCurrent * t);
                        }
                        break;
                    }
                case TRANS_STATE_ON:
                    {
                        if (m_transStateTime >= CAR_ROLLON_DURATION)
                        {
                            // With no load pending the car settles at 0; if a switch was queued
                            // during the roll-in, it turns straight into a roll-off.
                            if (m_carLoadThread == null)
                            {
                                setCarPositionF(0);
                                setTransState(TRANS_STATE_IDLE);
                            }
                            else
                            {
                                setTransState(TRANS_STATE_OFF);
                            }
                        }
                        else
                        {
                            // Mirror of the roll-off: remaining time over duration is squared and
                            // negated, so the car eases from -8.0 toward 0. At 300 of 400, t is
                            // 0.25, then 0.0625, giving -0.5.
                            int t = MathExt.Fdiv((CAR_ROLLON_DURATION-m_transStateTime)<<16, CAR_ROLLOFF_DURATION<<16);
                            t = MathExt.Fmul(t, t);
                            t = -MathExt.Fmul(t, CAR_ROLLON_DISTANCE);
                            setCarPositionF(m_carTransDirectionCurrent * t);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Changes the transition state and resets its timer. A request is ignored when already in
        /// that state, for OFF while no car is shown, and for ON while the car is parked.
        /// </summary>
        void setTransState(int newState)
        {
            if (m_transState == newState)
                return;
            else if ((m_transState == TRANS_STATE_NO_CAR) && newState == TRANS_STATE_OFF)
                return;
            else if ((m_transState == TRANS_STATE_IDLE) && newState == TRANS_STATE_ON)
                return;

            // Leaving NO_CAR makes the car visible again; entering NO_CAR below hides it.
            if ((m_transState == TRANS_STATE_NO_CAR) && (m_carModelCurrentNormal != null))
            {
                m_carModelCurrentNormal.setVisibilityCar(true);
                m_carModelCurrentReflection.setVisibilityCar(true);
            }
            m_transState = newState;
            m_transStateTime = 0;
            if (newState == TRANS_STATE_NO_CAR)
            {
                if (m_carModelCurrentNormal != null)
                {
                    m_carModelCurrentNormal.setVisibilityCar(false);
                    m_carModelCurrentReflection.setVisibilityCar(false);
                }
            }
            else if (newState == TRANS_STATE_ON)
            {
                AppEngine engine = AppEngine.getCanvas();
                SceneMenu sceneMenu = engine.getSceneMenu();
                // Entering a roll-in for a car that is not owned plays the locked icon fade,
                // passing 1 or 0 from showPadlock.
                if (!sceneMenu.isCurrentCarOwned())
                {
                    QuadEffectManager qem = engine.getQuadEffectManager();
                    qem.playAnimTo(QuadEffectManager.ANIM_CAR_LOCKED_ICON_FADE_IN, sceneMenu.showPadlock() ? 1 : 0);
                }
            }

            if ((newState == TRANS_STATE_ON) || (newState == TRANS_STATE_OFF))
            {
                m_carTransDirectionCurrent = m_carTransDirectionNext;
            }
        }

        public void setEnvironment(int environmentIndex)
        {
            // Environment meshes are children of the car's render group, so without a car only the
            // index is stored and setCarFromLoadObject attaches the mesh later.
            if (m_carModelCurrentNormal != null)
            {
                SceneMenuGarageEnvironment oldEnv = (m_environmentIndex != ENV_NONE) ? m_envArray[m_environmentIndex] : null;
                if (environmentIndex == ENV_NONE)
                {
                    if (oldEnv != null)
                    {
                        Group renderGroup = m_carModelCurrentNormal.getRenderGroup();
                        renderGroup.removeChild(oldEnv.mesh);
                    }
                }
                else
                {
                    SceneMenuGarageEnvironment newEnv = m_envArray[environmentIndex];

                    Group renderGroup = m_carModelCurrentNormal.getRenderGroup();
                    if (oldEnv != null)
                    {
                        renderGroup.removeChild(oldEnv.mesh);
                    }
                    renderGroup.addChild(newEnv.mesh);
                    // The new environment's reflection map is applied to the car as well.
                    m_carModelCurrentNormal.addReflections(newEnv.reflectionMap);
                }
            }
            m_environmentIndex = environmentIndex;
        }

        public void loadCar(int carIndex)
        {
            if (carIndex != m_currentCarIndex || m_currentCarEnvironment != m_environmentIndex)	    //If cars are the same, don't need to load again! (also, avoids loading flicker)
            {
                // Loads synchronously on this thread rather than through the threaded loader, then
                // places the car at 0.
                ThreadedMenuCarLoad loadObject = new ThreadedMenuCarLoad(carIndex, m_environmentIndex != ENV_NONE ? m_envArray[m_environmentIndex].reflectionMap : null);
                loadObject.loadCar();
                setCarFromLoadObject(loadObject, carIndex, 0);
            }
            m_carTransDirectionNext = CAR_DIRECTION_FORWARD;
            // From NO_CAR the car rolls in; otherwise it snaps to idle, which also ends any roll
            // in progress.
            if (m_transState == TRANS_STATE_NO_CAR)
                setTransState(TRANS_STATE_ON);
            else
                setTransState(TRANS_STATE_IDLE);
            // Any threaded load still running is marked cancelled so update drops its result
            // instead of replacing this car.
            m_carLoadThreadCancelled = true;
        }

        public void driveOut()
        {
            m_carTransDirectionNext = CAR_DIRECTION_FORWARD;
            // Ignored by setTransState when no car is shown.
            setTransState(TRANS_STATE_OFF);
        }

        public void driveIn()
        {
            m_carTransDirectionNext = CAR_DIRECTION_FORWARD;
            // Takes effect only from NO_CAR or OFF; from IDLE setTransState ignores it.
            setTransState(TRANS_STATE_ON);
        }

        public void driveIn(int carIndex)
        {
            // When a reload happens, loadCar already sets the state: a visible car is left idle
            // and the ON request below is dropped, while from NO_CAR it rolls in.
            if ((carIndex != m_currentCarIndex) || (m_currentCarEnvironment!=m_environmentIndex))
            {
                loadCar(carIndex);
            }
            m_carLoadThreadCancelled = true;
            m_carTransDirectionNext = CAR_DIRECTION_FORWARD;
            setTransState(TRANS_STATE_ON);
        }

        public void switchCar(int carIndex, int direction)
        {
            // With no load object, one is created for carIndex: from IDLE the car first rolls off
            // and the load starts once it is hidden, from NO_CAR the load starts now, and during
            // ON update turns into a roll-off when the roll-in ends.
            if (m_carLoadThread == null)
            {
                m_carLoadThreadCancelled = false;
                m_currentThreadCarIndex = carIndex;
                m_nextThreadCarIndex = carIndex;
                m_carTransDirectionNext = direction;
                m_carLoadThread = new ThreadedMenuCarLoad(carIndex, m_environmentIndex != ENV_NONE ? m_envArray[m_environmentIndex].reflectionMap : null);
                if (m_transState == TRANS_STATE_IDLE)
                {
                    setTransState(TRANS_STATE_OFF);
                }
                else if (m_transState == TRANS_STATE_NO_CAR)
                {
                    m_carLoadThread.start();
                }
            }
            else
            {
                // A load object exists, so the newest index is recorded. While rolling off, the
                // load is retargeted through setCarIndex and the indices match; otherwise update
                // sees the mismatch when the load finishes and loads again.
                m_carLoadThreadCancelled = false;
                m_nextThreadCarIndex = carIndex;
                if (m_transState == TRANS_STATE_OFF)
                {
                    m_currentThreadCarIndex = carIndex;
                    m_carLoadThread.setCarIndex(m_currentThreadCarIndex);
                }
                else if (m_transState == TRANS_STATE_IDLE)
                {
                    setTransState(TRANS_STATE_OFF);
                }
            }
        }

        /// <summary>
        /// Installs a loaded model pair: detaches the environment mesh and reflection model from
        /// the old car's render group, swaps in the new models, then places them and reattaches the
        /// environment.
        /// </summary>
        private void setCarFromLoadObject(ThreadedMenuCarLoad carLoad, int carIndex, int carPositionF)
        {
            m_currentCarIndex = carIndex;
            m_currentCarEnvironment = m_environmentIndex;

            if (m_carModelCurrentNormal != null && m_carModelCurrentNormal.isLoaded())
            {
                Group renderGroup = m_carModelCurrentNormal.getRenderGroup();
                if (m_environmentIndex != ENV_NONE)
                    renderGroup.removeChild(m_envArray[m_environmentIndex].mesh);
                renderGroup.removeChild(m_carModelCurrentReflection.getRenderGroup());
            }
            m_carModelCurrentNormal = carLoad.getCarModel();
            m_carModelCurrentReflection = carLoad.getReflectionCarModel();
            // setCarPositionF skips equal values, so the stored position is nudged by one to make
            // the new models receive the translation and wheel angle.
            if (m_carPositionF == carPositionF)
                m_carPositionF++;

            setCarPositionF(carPositionF);
            // Reattaches the current environment mesh and reflection map to the new car's render
            // group.
            setEnvironment(m_environmentIndex);
        }
    }
}
