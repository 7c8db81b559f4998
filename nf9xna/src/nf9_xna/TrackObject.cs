/*
 * A car on the track: its place on the track spline (distance along it and lateral offset from the
 * centre line), its speed and gear from its car's tables (gear accelerations and top speeds), its
 * steering, braking, damage, flags, CarModel and minimap marker. The player, the opponents, the
 * cops and the traffic all move by update() under the same rules; only the input differs.
 * Distances and speeds are 16.16 fixed point, in track units and track units per second.
 */
using common;

namespace nf9_xna
{
	public class TrackObject
	{
		// flags
		public const int FLAG_PLAYER = 1;
		public const int FLAG_RACER = 2;
		/// <summary>
		/// The object flag of an attacker (a cop): its lights animate.
		/// </summary>
		public const int FLAG_COP = 4;
		public const int FLAG_CIVILIAN = 8;
		public const int FLAG_FINISHED = 16;
		public const int FLAG_DYING = 32;
		public const int FLAG_DEAD = 64;

		// braking and rolling losses, in speed units per second
		const int BRAKE_DECEL_F = (int)((12f) * G.FX_BASE_F);
		const int ROLL_DECEL_F = (int)((1.5f) * G.FX_BASE_F);
		const int DYING_DECEL_F = (int)((6f) * G.FX_BASE_F);
		const int FULL_HEALTH_F = (int)((100f) * G.FX_BASE_F);

		private SceneGame m_scene;
		private NonUniformSpline m_spline;
		private int m_objectType;
		private int m_carIndex;
		private int m_flags;
		private bool m_initialised;
		private CarModel m_carModel;
		private MiniMapNode m_miniMapNode;
		private int m_trackingId;

		private int m_raceDistanceF;
		private int m_lateralPosF;
		private int m_targetLateralPosF;
		private int m_speedF;
		private int m_gear;
		private int m_numGears;
		private int m_topSpeedScaleF;
		private bool m_braking;
		private int m_steerF;
		private int m_healthF;
		private int m_distanceFromPlayerF;
		private int m_finishTime;

		public TrackObject(SceneGame scene, NonUniformSpline spline, int objectType, int carIndex, CarModel carModel)
		{
			m_scene = scene;
			m_spline = spline;
			m_objectType = objectType;
			m_carIndex = carIndex;
			m_carModel = carModel;
			m_miniMapNode = new MiniMapNode();
			m_trackingId = spline.startTracking();
			m_numGears = AppEngine.getCanvas().getCarNumGears(carIndex);
			m_topSpeedScaleF = G.FX_BASE_F;
		}

		/// <summary>
		/// Places the object at a distance along the spline and a lateral offset, standing still in
		/// first gear with full health. raceDistanceF is its distance from the start line.
		/// </summary>
		public void init(int splineDistanceF, int raceDistanceF, int lateralPosF, int flags)
		{
			m_raceDistanceF = raceDistanceF;
			m_spline.setTrackingDistance(m_trackingId, splineDistanceF);
			m_lateralPosF = lateralPosF;
			m_targetLateralPosF = lateralPosF;
			m_speedF = 0;
			m_gear = 0;
			m_braking = false;
			m_steerF = 0;
			m_healthF = FULL_HEALTH_F;
			m_flags = flags;
			m_finishTime = 0;
			m_initialised = true;
			if (m_carModel != null)
			{
				m_carModel.setVisibilityAll(true);
			}
		}

		/// <summary>
		/// The scale of the car's top speed in 16.16 (the opponents' difficulty); 1.0 by default.
		/// </summary>
		public void setTopSpeedScale(int scaleF)
		{
			m_topSpeedScaleF = scaleF;
		}

		public int getGearMaxSpeed(int gear)
		{
			return AppEngine.getCanvas().getCarGearMaxSpeed(m_carIndex, (sbyte)gear);
		}

		public int getGearAccel(int gear)
		{
			return AppEngine.getCanvas().getCarGearAccel(m_carIndex, gear);
		}

		public int getTopSpeed()
		{
			return MathExt.Fmul(getGearMaxSpeed(m_numGears - 1), m_topSpeedScaleF);
		}

		/// <summary>
		/// One step of driving. The car accelerates in its gear while accelerating and not braking,
		/// shifts up at the gear's top speed and down below the previous gear's, brakes or rolls to a
		/// stop otherwise, and moves along the spline by its speed. Steering moves it sideways, by the
		/// steering rate scaled by its share of its top speed, within maxLateralF of the centre line.
		/// boostF adds to the acceleration and the top speed (nitro).
		/// </summary>
		public void update(int timeStep, bool accelerate, bool brake, int steerDir, int steerIncF, int steerMaxF, int steerRecentreIncF, int maxLateralF, int boostF)
		{
			int timeF = (timeStep << 16) / 1000;
			m_braking = brake;
			int topSpeedF = getTopSpeed() + boostF;
			if ((m_flags & FLAG_DYING) != 0)
			{
				m_speedF = midp.Math.max(0, m_speedF - MathExt.Fmul(DYING_DECEL_F, timeF));
				if (m_speedF == 0)
				{
					m_flags |= FLAG_DEAD;
				}
			}
			else if (brake)
			{
				m_speedF = midp.Math.max(0, m_speedF - MathExt.Fmul(BRAKE_DECEL_F, timeF));
			}
			else if (accelerate)
			{
				int accelF = getGearAccel(m_gear) + boostF;
				m_speedF = midp.Math.min(topSpeedF, m_speedF + MathExt.Fmul(accelF, timeF));
			}
			else
			{
				m_speedF = midp.Math.max(0, m_speedF - MathExt.Fmul(ROLL_DECEL_F, timeF));
			}
			if (m_speedF > topSpeedF)
			{
				m_speedF = midp.Math.max(topSpeedF, m_speedF - MathExt.Fmul(BRAKE_DECEL_F, timeF));
			}
			while (m_gear < m_numGears - 1 && m_speedF >= MathExt.Fmul(getGearMaxSpeed(m_gear), m_topSpeedScaleF))
			{
				m_gear++;
			}
			while (m_gear > 0 && m_speedF < MathExt.Fmul(getGearMaxSpeed(m_gear - 1), m_topSpeedScaleF) - (1 << 14))
			{
				m_gear--;
			}

			// steering: the wheel turns at the steering rate and recentres when let go
			if (steerDir != 0)
			{
				m_steerF = midp.Math.max(-steerMaxF, midp.Math.min(steerMaxF, m_steerF + steerDir * MathExt.Fmul(steerIncF, timeF)));
			}
			else if (m_steerF > 0)
			{
				m_steerF = midp.Math.max(0, m_steerF - MathExt.Fmul(steerRecentreIncF, timeF));
			}
			else
			{
				m_steerF = midp.Math.min(0, m_steerF + MathExt.Fmul(steerRecentreIncF, timeF));
			}
			int speedShareF = topSpeedF > 0 ? MathExt.Fdiv(m_speedF, topSpeedF) : 0;
			m_lateralPosF += MathExt.Fmul(MathExt.Fmul(m_steerF, speedShareF), timeF);
			m_lateralPosF = midp.Math.max(-maxLateralF, midp.Math.min(maxLateralF, m_lateralPosF));

			int deltaF = MathExt.Fmul(m_speedF, timeF);
			m_raceDistanceF += deltaF;
			m_spline.updateTracking(m_trackingId, deltaF);
		}

		/// <summary>
		/// Driving of a car without a driver's input: it accelerates and steers toward its lane.
		/// </summary>
		public void updateAI(int timeStep, int steerIncF, int maxLateralF, int boostF)
		{
			int diff = m_targetLateralPosF - m_lateralPosF;
			int steerDir = diff > (1 << 13) ? 1 : (diff < -(1 << 13) ? -1 : 0);
			update(timeStep, true, false, steerDir, steerIncF, steerIncF, steerIncF << 1, maxLateralF, boostF);
		}

		public void setTargetLateralPos(int lateralPosF)
		{
			m_targetLateralPosF = lateralPosF;
		}

		/// <summary>
		/// The object's place on the track: dir gets the unit track direction in the ground plane,
		/// xz the world x and z (the spline position moved sideways by the lateral position); returns
		/// the spline position.
		/// </summary>
		public int[] getWorldPlacement(int[] dir, int[] xz)
		{
			int[] pos = m_spline.getTrackingPosition(m_trackingId);
			int[] tan = m_spline.getTrackingTangent(m_trackingId);
			dir[0] = tan[0];
			dir[1] = 0;
			dir[2] = tan[2];
			if (dir[0] == 0 && dir[2] == 0)
			{
				dir[2] = 65536;
			}
			MathExt.normalise3(dir);
			// the lateral axis is the tangent turned a quarter round in the ground plane
			xz[0] = pos[0] + MathExt.Fmul(dir[2], m_lateralPosF);
			xz[1] = pos[2] - MathExt.Fmul(dir[0], m_lateralPosF);
			return pos;
		}

		/// <summary>
		/// Places the CarModel at the object's spline position, turned along the track.
		/// </summary>
		public void updateNode()
		{
			if (m_carModel == null)
			{
				return;
			}
			int[] dir = s_tempDir;
			int[] xz = s_tempXZ;
			int[] pos = getWorldPlacement(dir, xz);
			m_carModel.setCarTranslationx(xz[0], pos[1], xz[1]);
			m_carModel.setCarYawx(MathExt.getVectorYawDeg(dir[0], 0, dir[2]));
			m_miniMapNode.setTranslationx(xz[0], xz[1]);
		}

		public void setDistanceFromPlayerF(int distanceF)
		{
			m_distanceFromPlayerF = distanceF;
		}

		public int getDistanceFromPlayerF()
		{
			return m_distanceFromPlayerF;
		}

		/// <summary>
		/// Damage in 16.16 health points; at no health the car starts dying. Returns whether this
		/// damage wrecked it.
		/// </summary>
		public bool addDamage(int damageF)
		{
			if ((m_flags & FLAG_DYING) != 0)
			{
				return false;
			}
			m_healthF -= damageF;
			if (m_healthF <= 0)
			{
				m_healthF = 0;
				startDying();
				return true;
			}
			return false;
		}

		public int getHealthF()
		{
			return m_healthF;
		}

		/// <summary>
		/// The car is wrecked or knocked out: it stops steering and driving and rolls to a halt.
		/// </summary>
		public void startDying()
		{
			m_flags |= FLAG_DYING;
		}

		public bool isDying()
		{
			return (m_flags & FLAG_DYING) != 0;
		}

		public void setFinished(int raceTime)
		{
			m_flags |= FLAG_FINISHED;
			m_finishTime = raceTime;
		}

		public int getFinishTime()
		{
			return m_finishTime;
		}

		public bool getFlags(int flag)
		{
			return (m_flags & flag) != 0;
		}

		public void setFlags(int flag, bool on)
		{
			m_flags = on ? (m_flags | flag) : (m_flags & ~flag);
		}

		public bool isInitialised()
		{
			return m_initialised;
		}

		public void setInitialised(bool initialised)
		{
			m_initialised = initialised;
			if (!initialised && m_carModel != null)
			{
				m_carModel.setVisibilityAll(false);
			}
		}

		public bool isBraking()
		{
			return m_braking;
		}

		public CarModel getCarModel()
		{
			return m_carModel;
		}

		public MiniMapNode getMiniMapNode()
		{
			return m_miniMapNode;
		}

		public int getObjectType()
		{
			return m_objectType;
		}

		public int getCarIndex()
		{
			return m_carIndex;
		}

		/// <summary>
		/// The distance along the spline, within one lap.
		/// </summary>
		public int getSplineDistance()
		{
			return m_spline.getTrackingDistance(m_trackingId);
		}

		/// <summary>
		/// The distance driven since the start of the race, laps included.
		/// </summary>
		public int getRaceDistanceF()
		{
			return m_raceDistanceF;
		}

		public int getLateralPosF()
		{
			return m_lateralPosF;
		}

		public int getSpeedF()
		{
			return m_speedF;
		}

		public void setSpeedF(int speedF)
		{
			m_speedF = speedF;
		}

		public int getGear()
		{
			return m_gear;
		}

		public int getSteerF()
		{
			return m_steerF;
		}

		public int getTrackingId()
		{
			return m_trackingId;
		}

		private static int[] s_tempDir = new int[3];
		private static int[] s_tempXZ = new int[2];
	}
}
