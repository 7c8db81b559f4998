/*
 * Builds a menu car as two CarModel objects, the visible car and a reflection copy, and applies
 * the same options to both. run() loads on the thread with threaded set to true, while loadCar()
 * loads on the caller's thread. Progress is tracked in m_loadingState, which moves from NO_LOAD to
 * LOADING to LOADED. The getters return the new models as soon as loading starts, so callers
 * should wait for isFinished() before using them.
 */
using midp;
using m3g;

namespace nf9_xna
{
    /**
     * This file handle the car loading process in the several menus.
     */
    public class ThreadedMenuCarLoad: Thread
    {
        /// <summary>
        /// The state is a plain int written by the loading thread and read by others with no lock;
        /// nothing shown sets it back to STATE_NO_LOAD.
        /// </summary>
        const int STATE_NO_LOAD = 0;
        const int STATE_LOADING = 1;
        const int STATE_LOADED = 2;

        int m_carIndex;
        CarModel m_carModel;
        CarModel m_carModelReflection;
        Image2D m_reflectionMap;

        int m_loadingState;

        public ThreadedMenuCarLoad( int carIndex, Image2D reflectionMap )
        {
            m_carIndex = carIndex;
            m_carModel = null;
            m_carModelReflection = null;
            m_reflectionMap = reflectionMap;
            m_loadingState = STATE_NO_LOAD;
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Only stores the index; it takes effect at the next load and does not clear the state or
        /// the models already built.
        /// </summary>
        public void setCarIndex( int carIndex )
        {
            m_carIndex = carIndex;
        }

        public override void run()
        {
            loadCar( true );
        }

        public void loadCar()
        {
            loadCar( false );
        }

        /// <summary>
        /// The threaded flag is passed only to the main model's load; the reflection copy always
        /// loads with false.
        /// </summary>
        private void loadCar( bool threaded )
        {
            m_loadingState = STATE_LOADING;

            AppEngine appEngine = AppEngine.getCanvas();
            SceneMenu sceneMenu = appEngine.getSceneMenu();
            int state = sceneMenu.getState();

            m_carModel = new CarModel();
            m_carModelReflection = new CarModel();

            // The locked model is used only when the car is locked and the menu state is 23 or 8;
            // a locked car in any other state loads as a regular car.
            if ( !appEngine.isCarUnlocked( m_carIndex ) && ( state == SceneMenu.STATE_CAREER_BUY_CAR || state == SceneMenu.STATE_INITIAL_BUY_CAR ) )
            {
                // for these menu states, load the locked car
                m_carModel.loadMenuLockedCar( m_carIndex, false, threaded );
                m_carModelReflection.loadMenuLockedCar( m_carIndex, true, false );
            }
            else
            {
                // for any other case, load the regular car
                m_carModel.loadMenuCar( m_carIndex, false, threaded );
                m_carModelReflection.loadMenuCar( m_carIndex, true, false );
            }

            if ( sceneMenu.isCurrentCarOwned() )
            {
                // The active car index is switched to this car so the rmsGetCurrentCar getters
                // read its saved settings, then restored at the end; if a call in between throws,
                // the switch is not undone.
                int origActiveCarIndex = appEngine.rmsGetActiveCarIndex();
                appEngine.rmsSetActiveCarIndex( (sbyte)m_carIndex );

                // get current set car details
                m_carModel.loadWheels( appEngine.rmsGetCurrentCarWheelIndex() );
                m_carModelReflection.loadWheels( appEngine.rmsGetCurrentCarWheelIndex() );

                int spoilerLevel = appEngine.getTunershopCurrentGroupLevel( 1, 2 );
                m_carModel.loadSpoiler( spoilerLevel );
                m_carModelReflection.loadSpoiler( spoilerLevel );

                int vinylLevel = appEngine.getTunershopCurrentGroupLevel( 1, 4 );
                m_carModel.setVinyls( vinylLevel );
                m_carModelReflection.setVinyls( vinylLevel );

                if ( appEngine.rmsGetCurrentCarSusHeightSet() )
                {
                    int susHeight = appEngine.rmsGetCurrentCarSusHeight();
                    m_carModel.setChassisYF( susHeight );
                    m_carModelReflection.setChassisYF( susHeight );
                }
                else
                {
                    // With no saved suspension height, the model's default chassis height is
                    // saved, and the switch above makes it apply to m_carIndex.
                    appEngine.rmsSetCurrentCarSusHeight( m_carModel.getChassisYF() );
                }

                common.UpgradeGroup bodyKitUpgradeGroup = appEngine.getTunershopGroup( 1, 0 );
                // The body kit is shown when this car's level in tuner group (1, 0) is nonzero.
                m_carModel.setVisibilityBodykit( bodyKitUpgradeGroup.carLevelArray[m_carIndex] == 0 ? false : true );
                m_carModelReflection.setVisibilityBodykit( bodyKitUpgradeGroup.carLevelArray[m_carIndex] == 0 ? false : true );

                m_carModel.setCarColor( appEngine.rmsGetCurrentCarColor() );
                m_carModelReflection.setCarColor( appEngine.rmsGetCurrentCarColor() );

                appEngine.rmsSetActiveCarIndex( (sbyte)origActiveCarIndex );
            }

            // Only the main model gets the reflection map; both models are committed before the
            // reflection's render group becomes a child of the main one, so drawing the main group
            // draws both.
            m_carModel.addReflections( m_reflectionMap );
            m_carModel.commit();
            m_carModelReflection.commit();

            m_carModel.getRenderGroup().addChild( m_carModelReflection.getRenderGroup() );

            // LOADED is set last, so isFinished() becomes true only after the reflection group is
            // attached.
            m_loadingState = STATE_LOADED;
        }

        public bool isLoading()
        {
            return ( m_loadingState == STATE_LOADING );
        }

        public bool isFinished()
        {
            return ( m_loadingState == STATE_LOADED );
        }

        public CarModel getCarModel()
        {
            return m_carModel;
        }

        public CarModel getReflectionCarModel()
        {
            return m_carModelReflection;
        }
    }
}
