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
        public const int STYLEPOINTS_TYPE_NUM = 8;
        public const int STYLEPOINTS_TYPE_SLIPSTREAM_BOOST = 8;
        public const int START_PAUSE = 750;
        public const int TWEEN_STAT_PAUSE = 500;
        public StatEntry[] entryArray;
        public int totalStylePoints;
        public int zeroingProgress;
        public int pauseTime;

        /// <summary>
        /// Rebuilds every entry and resets totals, so calling it again discards points from an
        /// earlier event. Relies on the constructor having allocated the eight-slot array.
        /// </summary>
        public void init(int eventType)
        {
            this.entryArray[0] = new StatEntry(241, 0, 3, false);
            this.entryArray[1] = new StatEntry(237, 0, 3, true);
            this.entryArray[2] = new StatEntry(244, 0, 3, false);
            this.entryArray[3] = new StatEntry(240, 0, 3, false);
            this.entryArray[4] = new StatEntry(239, 0, 3, true);
            this.entryArray[5] = new StatEntry(242, 0, 3, true);
            this.entryArray[6] = new StatEntry(236, 0, 3, true);
            this.entryArray[7] = new StatEntry(238, 0, 3, true);

            // Any other event type keeps the activation each entry was just constructed with.
            switch (eventType)
            {
                case 0:
                case 2:
                case 1:
                    {
                        this.entryArray[0].active = true;
                        this.entryArray[2].active = true;
                        // Event type 1 gets clean lap and high speed but not lap winner; types 0
                        // and 2 get all three.
                        if (eventType != 1)
                        {
                            this.entryArray[3].active = true;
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
            this.entryArray = new StatEntry[8];
            this.totalStylePoints = 0;
            this.zeroingProgress = 0;
            this.pauseTime = START_PAUSE;
        }

        /// <summary>
        /// Hides point types the player earned nothing in, so numActiveStats and
        /// getTotalStylePoints skip them afterwards.
        /// </summary>
        public void deactivateZeroStats()
        {
            for (int i = 0; i != StylePointStats.STYLEPOINTS_TYPE_NUM; i++)
            {
                if (this.entryArray[i].value == 0)
                {
                    this.entryArray[i].active = false;
                }
            }
        }

        public int numActiveStats()
        {
            int num = 0;
            for (int i = 0; i != StylePointStats.STYLEPOINTS_TYPE_NUM; i++)
            {
                if (this.entryArray[i].active)
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// Starts from totalStylePoints and adds only active entries, so a deactivated entry's
        /// points never count.
        /// </summary>
        public int getTotalStylePoints()
        {
            int value = this.totalStylePoints;
            for (int i = 0; i != StylePointStats.STYLEPOINTS_TYPE_NUM; i++)
            {
                if (this.entryArray[i].active)
                {
                    value += this.entryArray[i].value;
                }
            }
            return value;
        }

        /// <summary>
        /// Integer division drops the remainder, for example 1234 points give 123 cash and 9 points
        /// give none.
        /// </summary>
        public static int getCashBonus(int stylePoints)
        {
            return stylePoints / 10;
        }
    }
}
