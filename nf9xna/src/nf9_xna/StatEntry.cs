/*
 * Turns one stat row's integer value into display text chosen by its format constant.
 * setValueToStringBuffer clears the target buffer and writes the value with AppEngine canvas
 * helpers. addValueToStringBuffer formats into a pooled temporary and then appends it, so the
 * caller's existing text is kept. The state and timing fields are only initialised here.
 */
using dravonix;

namespace nf9_xna
{
    public class StatEntry
    {
        public SDKStringIM cachedString = new SDKStringIM();

        public const int FORMAT_NONE = -1;

        public const int FORMAT_INT = 0;

        public const int FORMAT_TIME = 1;

        public const int FORMAT_MONEY = 2;

        public const int FORMAT_POINTS = 3;

        public const int FORMAT_PERCENT = 4;

        public const int STATE_NONE = -1;

        public const int STATE_WAITING = 0;

        public const int STATE_ANIMATING = 1;

        public int state;

        public int stateTime;

        public long timeStamp;

        public int stringID;

        public int value;

        public int valueFormat;

        public bool active;

        public StatEntry(int sID, int val, int valFormat)
        {
            state = STATE_NONE;
            stateTime = 0;
            timeStamp = 0L;
            stringID = sID;
            value = val;
            valueFormat = valFormat;
            active = true;
            cachedString = new SDKStringIM();
        }

        public StatEntry(int sID, int val, int valFormat, bool actv)
        {
            state = STATE_NONE;
            stateTime = 0;
            timeStamp = 0L;
            stringID = sID;
            value = val;
            valueFormat = valFormat;
            active = actv;
            cachedString = new SDKStringIM();
        }

        /// <summary>
        /// Builds an inactive row with value -1 and FORMAT_NONE, so formatting it leaves the buffer
        /// empty.
        /// </summary>
        public StatEntry()
        {
            state = STATE_NONE;
            stateTime = 0;
            timeStamp = 0L;
            stringID = IStringConstants.STRING_NULL;
            value = -1;
            valueFormat = FORMAT_NONE;
            active = false;
            cachedString = new SDKStringIM();
        }

        public void setValueToStringBuffer(ref SDKStringIM sdkString)
        {
            // Clearing first makes each call replace the buffer's text; any format not handled
            // below, FORMAT_NONE included, leaves it empty.
            sdkString.setLength(0);
            AppEngine canvas = AppEngine.getCanvas();
            switch(valueFormat)
            {
                default:
                    break;

                case FORMAT_INT:
                case FORMAT_POINTS:
                    canvas.intToSDKString(value, true, sdkString);
                    break;

                case FORMAT_TIME:
                    // A value of -1 marks a time that was never set, so STRING_NA is shown
                    // instead of a formatted time.
                    if(value == -1)
                        canvas.appendString(sdkString, IStringConstants.STRING_NA);
                    else
                        canvas.timeToSDKString(value, 1, sdkString);
                    break;

                case FORMAT_MONEY:
                    canvas.moneyToSDKString(value, sdkString);
                    break;

                case FORMAT_PERCENT:
                    // The number goes into a borrowed buffer and is appended after "%", so a value
                    // of 75 gives "%75". The borrowed buffer is released once it has been
                    // appended.
                    SDKStringIM digits = AppEngine.getStringBuffer();
                    canvas.intToSDKString(value, false, digits);
                    canvas.appendString(sdkString, "%");
                    canvas.appendString(sdkString, digits);
                    AppEngine.releaseStringBuffer(digits);
                    break;
            }
        }

        public void addValueToStringBuffer(ref SDKStringIM sdkString)
        {
            // A temporary is needed because setValueToStringBuffer clears its target; formatting
            // straight into sdkString would erase the text being appended to.
            SDKStringIM formatted = AppEngine.getStringBuffer();
            setValueToStringBuffer(ref formatted);
            AppEngine.getCanvas().appendString(sdkString, formatted);
            AppEngine.releaseStringBuffer(formatted);
        }
    }
}
