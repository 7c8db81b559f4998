/*
 * Tracks the style points earned in a race as eight StatEntry slots, one per style type, indexed
 * by the STYLEPOINTS_TYPE constants. The constructor allocates the array but leaves every slot
 * null, so init must run before any other method reads entries. init builds fresh entries and
 * turns some on by event type. The other methods then read each entry's active flag and value to
 * prune, count or total them. getCashBonus converts a points total into cash.
 */
namespace nf9_xna
{
    public class StylePointStats
    {
        public const int STYLEPOINTS_TYPE_CLEAN_LAP = 0;
        public const int STYLEPOINTS_TYPE_DRIFT = 1;
        public const int STYLEPOINTS_TYPE_HIGH_SPEED = 2;
        public const int STYLEPOINTS_TYPE_LAP_WINNER = 3;
        public const int STYLEPOINTS_TYPE_NEAR_MISS = 4;
        public const int STYLEPOINTS_TYPE_NUDGE = 5;
        public const int STYLEPOINTS_TYPE_SLIPSTREAM = 6;
        public const int STYLEPOINTS_TYPE_NO_BRAKES = 7;
        /// <summary>
        /// Sizes entryArray and bounds every loop in this class.
        /// </summary>
        public const int STYLEPOINTS_TYPE_NUM = 8;
        /// <summary>
        /// Has the same value, 8, as STYLEPOINTS_TYPE_NUM, so it is past the last index of
        /// entryArray and has no slot.
        /// </summary>
        public const int STYLEPOINTS_TYPE_SLIPSTREAM_BOOST = 8;
        public const int START_PAUSE = 750;
        public const int TWEEN_STAT_PAUSE = 500;
        public StatEntry[] entryArray;
        /// <summary>
        /// Base amount that getTotalStylePoints adds to the active entries' values. init and the
        /// constructor set it to 0.
        /// </summary>
        public int totalStylePoints;
        public int zeroingProgress;
        public int pauseTime;

        public void init(int eventType)
        {
            this.entryArray[STYLEPOINTS_TYPE_CLEAN_LAP] = new StatEntry(IStringConstants.STRING_STYLETYPE_CLEAN_LAP, 0, StatEntry.FORMAT_POINTS, false);
            this.entryArray[STYLEPOINTS_TYPE_DRIFT] = new StatEntry(IStringConstants.STRING_STYLETYPE_DRIFT, 0, StatEntry.FORMAT_POINTS, true);
            this.entryArray[STYLEPOINTS_TYPE_HIGH_SPEED] = new StatEntry(IStringConstants.STRING_STYLETYPE_HIGH_SPEED, 0, StatEntry.FORMAT_POINTS, false);
            this.entryArray[STYLEPOINTS_TYPE_LAP_WINNER] = new StatEntry(IStringConstants.STRING_STYLETYPE_LAP_WINNER, 0, StatEntry.FORMAT_POINTS, false);
            this.entryArray[STYLEPOINTS_TYPE_NEAR_MISS] = new StatEntry(IStringConstants.STRING_STYLETYPE_NEAR_MISS, 0, StatEntry.FORMAT_POINTS, true);
            this.entryArray[STYLEPOINTS_TYPE_NUDGE] = new StatEntry(IStringConstants.STRING_STYLETYPE_NUDGE, 0, StatEntry.FORMAT_POINTS, true);
            this.entryArray[STYLEPOINTS_TYPE_SLIPSTREAM] = new StatEntry(IStringConstants.STRING_STYLETYPE_SLIPSTREAM, 0, StatEntry.FORMAT_POINTS, true);
            this.entryArray[STYLEPOINTS_TYPE_NO_BRAKES] = new StatEntry(IStringConstants.STRING_STYLETYPE_NO_BRAKE, 0, StatEntry.FORMAT_POINTS, true);

            // Only circuit, lap knockout and sprint events force clean lap and high speed on. Lap
            // winner is forced on only for circuit and lap knockout, since sprints are excluded.
            // Any other event type keeps the flags passed to the StatEntry constructors above.
            switch (eventType)
            {
                case SceneGame.EVENT_TYPE_CIRCUIT:
                case SceneGame.EVENT_TYPE_LAP_KO:
                case SceneGame.EVENT_TYPE_SPRINT:
                    {
                        this.entryArray[STYLEPOINTS_TYPE_CLEAN_LAP].active = true;
                        this.entryArray[STYLEPOINTS_TYPE_HIGH_SPEED].active = true;
                        if (eventType != SceneGame.EVENT_TYPE_SPRINT)
                        {
                            this.entryArray[STYLEPOINTS_TYPE_LAP_WINNER].active = true;
                        }
                        break;
                    }
            }

            this.totalStylePoints = 0;
            this.zeroingProgress = 0;
            this.pauseTime = START_PAUSE;
        }

        public StylePointStats()
        {
            this.entryArray = new StatEntry[STYLEPOINTS_TYPE_NUM];
            this.totalStylePoints = 0;
            this.zeroingProgress = 0;
            this.pauseTime = START_PAUSE;
        }

        public void deactivateZeroStats()
        {
            // Reads every slot, so it throws if init has not filled the array.
            for (int i = 0; i != StylePointStats.STYLEPOINTS_TYPE_NUM; i++)
            {
                // Only turns entries off and never on, so an inactive entry stays inactive.
                if (this.entryArray[i].value == 0)
                {
                    this.entryArray[i].active = false;
                }
            }
        }

        public int numActiveStats()
        {
            int count = 0;
            for (int i = 0; i != StylePointStats.STYLEPOINTS_TYPE_NUM; i++)
            {
                if (this.entryArray[i].active)
                {
                    count++;
                }
            }
            return count;
        }

        public int getTotalStylePoints()
        {
            // Example: a base of 0 with active values 120 and 80 and an inactive 50 gives 200.
            int total = this.totalStylePoints;
            for (int i = 0; i != StylePointStats.STYLEPOINTS_TYPE_NUM; i++)
            {
                if (this.entryArray[i].active)
                {
                    total += this.entryArray[i].value;
                }
            }
            return total;
        }

        public static int getCashBonus(int stylePoints)
        {
            // Integer division truncates: 255 points gives 25, and anything under 10 gives 0.
            return stylePoints / 10;
        }
    }
}
