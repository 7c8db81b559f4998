/*
 * Holds the engine's text helpers and its saved career bookkeeping. On the text side it has pooled
 * and ring-buffered SDKStringIM buffers with number, money and time formatting, word wrapping and
 * scrolling text. It also covers short[] menus whose header slots hold length, selection and bit
 * masks, fades, scene switching, camera math, and the stored values for cars, tuner-shop upgrades,
 * events and records. The state lives in fields of the AppEngine instance, which the static
 * helpers reach through getCanvas(). Several helpers share scratch storage (s_intAppender,
 * s_tempFloat16, s_tempFloat4, s_tempTransform2, the getString ring), so a result must be used or
 * copied before the same helper runs again. changeScene only stores a request and
 * performChangeScene does the switch; drawWrappedString draws whatever wrapString wrapped last.
 */
using System;
using dravonix;
using common;
using midp;
using m3g;

namespace nf9_xna
{
    public partial class AppEngine : Canvas
    {
        /// <summary>
        /// Formats number with thousands separators and strips any minus sign. It then puts the
        /// digits into the STRING_CURRENCY pattern through replaceFirst and adds the sign back in
        /// front. For -1234 the digits become "1,234", the pattern is filled with them, and the
        /// result is "-" followed by the filled pattern.
        /// </summary>
        public void moneyToSDKString(int number, SDKStringIM destString)
        {
            intToSDKString(number, true, destString);

            bool isNegative = number < 0;
            if (isNegative)
            {
                int length = destString.length();
                // Shifts every character one place left, overwriting the leading '-'; the now
                // doubled last character is then dropped by shortening the length by one.
                for (int a = 0; a < length - 1; ++a)
                {
                    destString.setCharAt(a, destString.charAt(a + 1));
                }
                destString.setLength(length - 1);
            }

            // finalString is built before destString is emptied, because destString still holds
            // the digits being inserted into the pattern.
            SDKStringIM pattern = getString(IStringConstants.STRING_CURRENCY);
            SDKStringIM finalString = pattern.replaceFirst(destString);
            // destString is reused as the output, so it is cleared only after finalString holds
            // the filled pattern.
            destString.setLength(0);

            if (isNegative)
            {
                // Writes the sign at index 0 of the emptied buffer and then sets the length to 1,
                // the same setCharAt-then-setLength way appendString(string) grows a buffer.
                destString.setCharAt(0, '-');
                destString.setLength(1);
            }

            destString.append(finalString);
        }

        /// <summary>
        /// Fills every TEMP_STRING_BUFFER slot with a new SDKStringIM and creates the shared
        /// s_intAppender that appendInt and appendInt000 write into. It also points the free-slot
        /// hint at slot 0.
        /// </summary>
        private static void initTempStringBuffers()
        {
            AppEngine c = getCanvas();
            SDKStringIM[] tempStrings = c.TEMP_STRING_BUFFER;
            for (int i = 0; i < tempStrings.Length; ++i)
            {
                tempStrings[i] = new SDKStringIM(75, 0);
            }

            c.s_intAppender = new SDKStringIM(INT_APPENDER_SIZE, 0);
            c.s_nextFreeString = 0;
        }

        /// <summary>
        /// Hands out the buffer at s_nextFreeString, emptied and marked acquired, then moves the
        /// hint on. When s_nextFreeString is -1 every buffer is taken and the result is null until
        /// releaseStringBuffer frees a slot.
        /// </summary>
        public static SDKStringIM getStringBuffer()
        {
            AppEngine c = getCanvas();
            SDKStringIM[] tempStrings = c.TEMP_STRING_BUFFER;
            bool[] tempStringAcquisition = c.ACQUIRED_STRING_BUFFER;

            int stringIdx = c.s_nextFreeString;
            SDKStringIM buffer = null;
            if (stringIdx != -1)
            {
                buffer = tempStrings[stringIdx];
                buffer.setLength(0);
                tempStringAcquisition[stringIdx] = true;

                //////////////////////////////
                // Look for next free string
                //////////////////////////////
                bool foundFreeString = false;
                // Scans at most MAX_TEMP_STRINGS slots forward from the one just taken, wrapping
                // round; with four slots and slot 3 just taken the order is 0, 1, 2, 3. Coming
                // back to slot 3 finds it acquired, so a full pool ends with foundFreeString
                // false.
                for (int i = 0; i < MAX_TEMP_STRINGS; ++i)
                {
                    stringIdx = (stringIdx + 1) % MAX_TEMP_STRINGS;
                    if (!tempStringAcquisition[stringIdx])
                    {
                        foundFreeString = true;
                        break;
                    }
                }
                if (!foundFreeString)
                {
                    // -1 marks the pool as exhausted for both getStringBuffer and
                    // releaseStringBuffer.
                    stringIdx = -1;
                }
                c.s_nextFreeString = stringIdx;
            }


            return buffer;
        }

        public static SDKStringIM getStringBuffer(string str)
        {
            // Takes a pooled buffer and copies str into it character by character, fixing the
            // length once at the end; an empty str leaves length 0.
            SDKStringIM s = getStringBuffer();
            s.setLength(0);

            int len = str.Length;
            for (int i = 0; i != len; ++i)
            {
                s.setCharAt(i, str[i]);
            }
            s.setLength(len);

            return s;
        }

        /// <summary>
        /// Returns a buffer to the pool by finding it by reference among TEMP_STRING_BUFFER; a
        /// buffer that is not one of them changes nothing. A string whose getEAString() is null is
        /// turned away before the search.
        /// </summary>
        public static void releaseStringBuffer(SDKStringIM str)
        {
            if (str.getEAString() == null)
            {
                return;
            }

            AppEngine c = getCanvas();
            bool[] tempStringAcquisition = c.ACQUIRED_STRING_BUFFER;
            SDKStringIM[] tempStringBuffers = c.TEMP_STRING_BUFFER;

            int idx = 0;
            for (; idx < MAX_TEMP_STRINGS; ++idx)
            {
                // Compares references, not contents, so an equal string from elsewhere is not
                // mistaken for a pooled one.
                if ((object)str == (object)tempStringBuffers[idx])
                {
                    break;
                }
            }

            if (idx < MAX_TEMP_STRINGS)
            {
                tempStringAcquisition[idx] = false;
                // The hint moves only when the pool was exhausted; otherwise the current hint
                // already names a free slot and stays the next one handed out.
                if (c.s_nextFreeString == -1)
                {
                    c.s_nextFreeString = idx;
                }
            }

        }

        /// <summary>
        /// Sets cameraTransform to a camera placed at from and looking at at, both in 16.16 fixed
        /// point. It builds the rows of a world-to-view matrix (side, up, reversed view direction),
        /// applies the translation by -from, then inverts the result. The view direction must have
        /// length and must not be vertical, because the horizontal side vector is divided by its
        /// own length.
        /// </summary>
        public static void helperCreateLookAtTransform(Transform cameraTransform,
                                                       int fromX, int fromY, int fromZ,
                                                       int atX, int atY, int atZ)
        {
            const float f16 = 1.0f / 65536.0f;
            // A null transform leaves nothing to fill, so the call returns at once.
            if (cameraTransform == null) return;
            float fFromX = fromX * f16;    // from
            float fFromY = fromY * f16;
            float fFromZ = fromZ * f16;

            // Works with the offset at-from rather than at itself, so only the direction matters;
            // from (0,0,0) to (0,0,-65536) gives (0,0,-1) before normalising.
            float fAtX = (atX - fromX) * f16;    // at-from
            float fAtY = (atY - fromY) * f16;
            float fAtZ = (atZ - fromZ) * f16;
            float invDist = 1.0f / midp.Math.sqrt(fAtX * fAtX + fAtY * fAtY + fAtZ * fAtZ);
            fAtX *= invDist;
            fAtY *= invDist;
            fAtZ *= invDist;

            // The side vector is the view direction turned a quarter turn in the horizontal plane
            // with Y held at 0, which keeps the camera level; for a view along -Z it is (1,0,0),
            // and the up vector below is then (0,1,0).
            float sideX = -fAtZ;
            float sideZ = fAtX;
            float invLen = 1.0f / midp.Math.sqrt(sideX * sideX + sideZ * sideZ);
            sideX *= invLen;
            sideZ *= invLen;

            // Cross product of the horizontal side vector (sideX,0,sideZ) with the view direction,
            // giving the third axis of an orthonormal basis.
            float upX = -(sideZ * fAtY);
            float upY = (sideZ * fAtX) - (sideX * fAtZ);
            float upZ = (sideX * fAtY);

            {
                // s_tempFloat16 is shared scratch space, filled here and consumed by
                // cameraTransform.set before anything can reuse it. Row by row it holds side, up
                // and the negated view direction, with no translation yet; for the -Z example the
                // rotation is the identity.
                float[] cameraMatrix = getCanvas().s_tempFloat16;
                cameraMatrix[0] = sideX;
                cameraMatrix[1] = 0.0f;
                cameraMatrix[2] = sideZ;
                cameraMatrix[3] = 0.0f;

                cameraMatrix[4] = upX;
                cameraMatrix[5] = upY;
                cameraMatrix[6] = upZ;
                cameraMatrix[7] = 0.0f;

                cameraMatrix[8] = -fAtX;
                cameraMatrix[9] = -fAtY;
                cameraMatrix[10] = -fAtZ;
                cameraMatrix[11] = 0.0f;

                cameraMatrix[12] = cameraMatrix[13] = cameraMatrix[14] = 0.0f;
                cameraMatrix[15] = 1.0f;

                cameraTransform.set(cameraMatrix);
            }
            // postTranslate multiplies on the right, so a world point is moved by -from before the
            // rotation; for the -Z example the result is a pure translation by -from.
            cameraTransform.postTranslate(-fFromX, -fFromY, -fFromZ);

            // Inverting turns the world-to-view matrix into the camera's own placement in the
            // world, which for the -Z example is a translation by +from.
            cameraTransform.invert();
        }

        public void testStringsReleased()
        {
        }
        public void copyString(SDKStringIM dest, int src)
        {
            // Each copyString overload empties dest and then appends, so they differ only in the
            // source: a string id looked up through getString, another SDKStringIM, or a C#
            // string.
            dest.setLength(0);
            appendString(dest, src);
        }

        public void copyString(SDKStringIM dest, SDKStringIM src)
        {
            dest.setLength(0);
            appendString(dest, src);
        }

        public void copyString(SDKStringIM dest, string src)
        {
            dest.setLength(0);
            appendString(dest, src);
        }

        public void appendString(SDKStringIM pre, int post)
        {
            // The id goes through getString, which uses up a slot of the shared ring, before its
            // text is appended.
            SDKStringIM str = getString(post);
            pre.append(str);
        }

        public void appendString(SDKStringIM pre, SDKStringIM post)
        {
            pre.append(post);
        }

        public void appendString(SDKStringIM pre, string post)
        {
            // Grows pre by writing each character of post at the positions after its current end,
            // then sets the length once; an empty post leaves pre as it was.
            int preLen = pre.length();
            int i = 0;
            for (; i < post.Length; ++i)
            {
                pre.setCharAt(preLen + i, post[i]);
            }
            pre.setLength(preLen + i);
        }

        public void appendInt(SDKStringIM pre, int post)
        {
            // Formats post without separators into the shared s_intAppender and appends it; the
            // appender is overwritten on each call, so pre must be a different buffer.
            SDKStringIM si = s_intAppender;
            intToSDKString(post, false, si);
            appendString(pre, si);
        }

        ////////////////////////////////////////
        // INT000 - special method to append format to output strings
        ////////////////////////////////////////
        public void appendInt000(SDKStringIM pre, int post)
        {
            // Pads the number on the left with SPACE_STRING up to three characters: 7 gets two
            // spaces in front and 1234 gets none. It uses the same s_intAppender as appendInt.
            SDKStringIM si = s_intAppender;
            intToSDKString(post, false, si);
            int sz = si.length();
            if (sz < 3)
            {
                for (; sz < 3; ++sz)
                {
                    pre.append(SPACE_STRING);
                }
            }
            appendString(pre, si);
        }

        //////////////////////////////
        // Menu management
        //////////////////////////////
        public static short[] menuMake(int numItems)
        {
            // Allocates the header slots in front of MI_ITEM0 plus one slot per item. Item ids go
            // from MI_ITEM0 on; the header holds length, selection, scroll offset, visible height,
            // scroll direction and the toggle, toggled and lock bit masks. The masks are shorts,
            // so only items 0 to 15 have toggle and lock bits.
            short[] menu = new short[MI_ITEM0 + numItems];
            return menu;
        }

        public static void menuClear(short[] menu)
        {
            // Resets the header so the menu reads as empty; the item slots keep their old ids but
            // lie beyond MI_LENGTH.
            menu[MI_LENGTH] = 0;
            menu[MI_SELECTION] = 0;
            menu[MI_OFFSET] = 0;
            menu[MI_HEIGHT] = 0;
            menu[MI_TOGGLABLE] = 0;
            menu[MI_LOCKED] = 0;
            menu[MI_SCROLL_DIRECTION] = 0;
        }

        public static void menuAppendItem(short[] menu, int item)
        {
            menuAppendItem(menu, item, false, false);
        }

        public static void menuAppendItem(short[] menu, int item, bool toggleable, bool toggled)
        {
            // MI_LENGTH doubles as the index of the new item, so it is read first and incremented
            // only after the id and bits are written. The caller must have sized the array in
            // menuMake for the items appended.
            short length = menu[MI_LENGTH];

            menu[MI_ITEM0 + length] = (short)item;

            if (toggleable)
            {
                // With length 3 the bit is 1 << 3 = 0x0008, and the toggled state for the same
                // index is set right after.
                menu[MI_TOGGLABLE] |= (short)(1 << length);
                menuSetItemToggled(menu, length, toggled);
            }
            else
            {
                // 0xFFFF ^ (1 << 3) is 0xFFF7, so the AND clears only this item's toggle bit.
                menu[MI_TOGGLABLE] &= (short)(0xFFFF ^ (1 << length));
            }

            ++menu[MI_LENGTH];
        }

        public static void menuAppendItem(short[] menu, int item, bool toggleable, bool toggled, bool locked)
        {
            // The lock bit is set before delegating, because the delegate advances MI_LENGTH and
            // the bit must use the index the new item is about to take.
            short length = menu[MI_LENGTH];
            if (locked)
            {
                menu[MI_LOCKED] |= (short)(1 << length);
            }
            else
            {
                menu[MI_LOCKED] &= (short)(0xFFFF ^ (1 << length));
            }

            menuAppendItem(menu, item, toggleable, toggled);
        }

        public static void menuAppendItem(short[] stringMenu, int stringItem, int[] iconMenu, int iconItem)
        {
            // Keeps a parallel int array of icons at the same index as each string item; this
            // overload does not touch the toggle or lock masks.
            int length = stringMenu[MI_LENGTH];

            stringMenu[MI_ITEM0 + length] = (short)stringItem;
            iconMenu[length] = iconItem;

            ++stringMenu[MI_LENGTH];
        }

        public static short menuGetLength(short[] menu)
        {
            return menu[MI_LENGTH];
        }

        public static short menuGetHeight(short[] menu)
        {
            return menu[MI_HEIGHT];
        }

        public static short menuGetOffset(short[] menu)
        {
            return menu[MI_OFFSET];
        }

        public static int menuGetWidth(int font, short[] menu)
        {
            // Returns the pixel width of the widest item in the given font. When any item is
            // toggleable it adds the width of the wider On/Off label, counted once for the whole
            // menu.
            AppEngine app = getCanvas();
            int toggleWidth = getToggleWidth(font);
            int best = 0;
            for (int idx = menu[MI_LENGTH] - 1; idx >= 0; --idx)
            {
                // Each getStringWidth(id) call takes a slot of the getString ring.
                int curr = app.getStringWidth(menu[MI_ITEM0 + idx], font);
                if (curr > best)
                {
                    best = curr;
                }
            }

            if (menu[MI_TOGGLABLE] != 0)
            {
                best += toggleWidth;
            }

            return best;
        }

        public static int getToggleWidth(int font)
        {
            // Width of the wider of the On and Off labels plus 5 pixels; for widths 20 and 24 it
            // returns 29.
            int widest = 0;
            AppEngine app = getCanvas();
            int onWidth = app.getStringWidth(IStringConstants.STRING_ON, font);
            int offWidth = app.getStringWidth(IStringConstants.STRING_OFF, font);
            if (onWidth > offWidth)
            {
                widest = onWidth;
            }
            else
            {
                widest = offWidth;
            }

            return widest + 5;
        }

        public static short menuGetSelection(short[] menu)
        {
            return menu[MI_SELECTION];
        }

        public static short menuGetScrollDirection(short[] menu)
        {
            return menu[MI_SCROLL_DIRECTION];
        }

        public static short menuGetSelectedItem(short[] menu)
        {
            // The stored id may be negative; abs turns it back into the positive id, so -57 and 57
            // both give 57.
            return (short)midp.Math.abs(menu[MI_ITEM0 + menu[MI_SELECTION]]);
        }

        public static void menuSetSelection(short[] menu, short index)
        {
            // Setting the selection directly also zeroes the scroll direction, while
            // menuSelectNext and menuSelectPrev record -1 or 1.
            menu[MI_SELECTION] = index;
            menu[MI_SCROLL_DIRECTION] = 0;
        }

        public void menuSetHeight(short[] menu, int height)
        {
            menu[MI_HEIGHT] = (short)height;
        }

        public void menuSetOffset(short[] menu, short offset)
        {
            menu[MI_OFFSET] = offset;
        }

        public static void menuSelectFromString(short[] menu, short sid)
        {
            // Searches from the last item back, so with duplicate ids the highest index wins; when
            // no item matches, the first item is selected.
            for (int i = menuGetLength(menu) - 1; i >= 0; --i)
            {
                if (menu[MI_ITEM0 + i] == sid)
                {
                    menuSetSelection(menu, (short)i);
                    return;
                }
            }

            menuSetSelection(menu, 0);
        }

        public static void menuSelectNext(short[] menu)
        {
            // Moves to the next item, wrapping from last to first, and shifts MI_OFFSET so the
            // selection stays inside the window of MI_HEIGHT rows. With 5 items, height 3 and
            // offset 0, selecting 3 sets offset to 1; wrapping from 4 to 0 passes the first test
            // and the second pulls the offset back to 0. Callers need at least one item, since
            // MI_LENGTH 0 would divide by zero.
            menu[MI_SCROLL_DIRECTION] = -1;
            menu[MI_SELECTION] = (short)((menu[MI_SELECTION] + 1) % menu[MI_LENGTH]);
            if (menu[MI_SELECTION] >= menu[MI_OFFSET] + menu[MI_HEIGHT])
            {
                menu[MI_OFFSET] = (short)(menu[MI_SELECTION] - menu[MI_HEIGHT] + 1);
            }

            if (menu[MI_SELECTION] < menu[MI_OFFSET])
            {
                menu[MI_OFFSET] = menu[MI_SELECTION];
            }
        }

        public static void menuSelectPrev(short[] menu)
        {
            // Mirrors menuSelectNext: (selection + length - 1) % length steps back without going
            // negative. With 5 items and height 3, selection 0 becomes 4 and the offset moves to 4
            // - 3 + 1 = 2.
            menu[MI_SCROLL_DIRECTION] = 1;
            menu[MI_SELECTION] = (short)((menu[MI_SELECTION] + menu[MI_LENGTH] - 1) % menu[MI_LENGTH]);
            if (menu[MI_SELECTION] < menu[MI_OFFSET])
            {
                menu[MI_OFFSET] = menu[MI_SELECTION];
            }
            if (menu[MI_SELECTION] >= menu[MI_OFFSET] + menu[MI_HEIGHT])
            {
                menu[MI_OFFSET] = (short)(menu[MI_SELECTION] - menu[MI_HEIGHT] + 1);
            }
        }

        public short menuGetItem(short[] menu, int item)
        {
            return menu[MI_ITEM0 + item];
        }

        public bool menuItemHasToggle(short[] menu, int item)
        {
            // True when the item's bit in MI_TOGGLABLE is set; item 2 tests 0x0004.
            return (menu[MI_TOGGLABLE] & (1 << item)) != 0;
        }

        public static void menuSetItemToggled(short[] menu, int item, bool toggled)
        {
            // Clearing XORs the bit only after checking it is set, which has the same effect as
            // masking it off.
            if (toggled)
            {
                menu[MI_TOGGLED] |= (short)(1 << item);
            }
            else
            {
                if (menuItemIsToggled(menu, item))
                {
                    menu[MI_TOGGLED] ^= (short)(1 << item);
                }
            }
        }

        public static bool menuItemHasLock(short[] menu, int item)
        {
            return (menu[MI_LOCKED] & (1 << item)) != 0;
        }

        public static bool menuItemIsToggled(short[] menu, int item)
        {
            return (menu[MI_TOGGLED] & (1 << item)) != 0;
        }

        public void renderUpsell(Graphics g)
        {
            // Draws the upsell screen: a black fill, the quad effects loaded by initUpsell, and
            // the upsell text wrapped to 300 pixels in font 1. The two button labels are drawn at
            // the positions of the middle button quads.
            QuadEffectManager em = m_quadEffectManager;

            g.setColor(0x000000);
            g.fillRect(0, 0, getWidth(), getHeight());
            em.render(g);

            // wrapString replaces the shared s_wrapString and s_wrapOffsets, so any other wrapped
            // text has to be wrapped again before it is drawn.
            wrapString(IStringConstants.STRING_UPSELL_TEXT, 1, 300);
            drawWrappedString(g, 1, 240, 240, 66);

            int replayX = em.getMeshX(QuadEffectManager.MESH_UPSELL_BUTTON_LEFT_MID);
            int replayY = em.getMeshY(QuadEffectManager.MESH_UPSELL_BUTTON_LEFT_MID);
            int learnMoreX = em.getMeshX(QuadEffectManager.MESH_UPSELL_BUTTON_RIGHT_MID);
            int learnMoreY = em.getMeshY(QuadEffectManager.MESH_UPSELL_BUTTON_RIGHT_MID);
            drawString(g, IStringConstants.STRING_UPSELL_REPLAY, 6, replayX, replayY, 18);
            drawString(g, IStringConstants.STRING_UPSELL_LEARNMORE, 6, learnMoreX, learnMoreY, 18);
            em.setMeshVisible(2, false);
        }

        public void initUpsell()
        {
            // Loads the GROUP_UPSELL quads and shows the background and the three pieces of each
            // button; freeUpsell releases the same group.
            QuadEffectManager em = m_quadEffectManager;
            em.loadQuads(QuadEffectManager.GROUP_UPSELL);
            em.setMeshVisible(QuadEffectManager.MESH_UPSELL_BACK, true);
            em.setMeshVisible(QuadEffectManager.MESH_UPSELL_BUTTON_LEFT_LEFT, true);
            em.setMeshVisible(QuadEffectManager.MESH_UPSELL_BUTTON_LEFT_MID, true);
            em.setMeshVisible(QuadEffectManager.MESH_UPSELL_BUTTON_LEFT_RIGHT, true);
            em.setMeshVisible(QuadEffectManager.MESH_UPSELL_BUTTON_RIGHT_LEFT, true);
            em.setMeshVisible(QuadEffectManager.MESH_UPSELL_BUTTON_RIGHT_MID, true);
            em.setMeshVisible(QuadEffectManager.MESH_UPSELL_BUTTON_RIGHT_RIGHT, true);
        }

        public void freeUpsell()
        {
            m_quadEffectManager.freeQuads(QuadEffectManager.GROUP_UPSELL);
        }

        public int getRecordForEvent(int sectorIndex, int eventIndex)
        {
            // Looks up the saved best result of an event, or -1 when none is saved; stored values
            // of 0 or below count as none. Types 0 to 7 read the per-track rmsGetTrackBestRaceTime
            // table, type 8 reads the drift score kept by event index, and any other type gives
            // -1.
            Event e = getEvent(sectorIndex, eventIndex);

            switch (e.type)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 7:
                    int time = rmsGetTrackBestRaceTime(e.trackId);
                    if (time <= 0)
                        return -1;
                    else
                        return time;

                case 6:
                    int distance = rmsGetTrackBestRaceTime(e.trackId);
                    if (distance <= 0)
                        return -1;
                    else
                        return distance;

                case 8:
                    // Drift scores are indexed by eventIndex alone, not by sector.
                    int score = rmsGetDriftEventScore(eventIndex);
                    if (score <= 0)
                        return -1;
                    else
                        return score;
            }

            return -1;
        }

        public void setRecordForEventToString(SDKStringIM stringBuffer, int sectorIndex, int eventIndex)
        {
            // Pairs the record with its event type so setRecordToString can pick the format for
            // it.
            int record = getRecordForEvent(sectorIndex, eventIndex);
            int type = getEvent(sectorIndex, eventIndex).type;
            setRecordToString(stringBuffer, type, record);
        }

        public void setRecordToString(SDKStringIM stringBuffer, int eventType, int record)
        {
            // Formats a record by event type: types 0 to 5 and 7 as m:ss.d times, type 6 through
            // moneyToSDKString, and type 8 as a number with separators. A missing record
            // (negative) shows as 0 for type 8 and as STRING_NA for the rest; a record of 83456
            // for type 0 shows 1:23.4.
            if (record < 0)
            {
                if (eventType == 8)
                {
                    intToSDKString(0, true, stringBuffer);
                    return;
                }

                copyString(stringBuffer, IStringConstants.STRING_NA);
                return;
            }

            switch (eventType)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 7:
                    timeToSDKString(record, 1, stringBuffer);
                    break;
                case 6:
                    moneyToSDKString(record, stringBuffer);
                    break;
                case 8:
                    intToSDKString(record, true, stringBuffer);
                    break;
                default:
                    copyString(stringBuffer, IStringConstants.STRING_NA);
                    break;
            }
        }

        public static bool isRecordBeaten(int eventType, int oldRecord, int newRecord)
        {
            // Times (types 0 to 5 and 7) improve when lower, types 6 and 8 when higher. With no
            // previous record (negative) the result is false, and types outside these lists give
            // false.
            if (oldRecord < 0)
                return false;

            switch (eventType)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 7:
                    return newRecord < oldRecord;
                case 6:
                case 8:
                    return oldRecord < newRecord;
                default:
                    return false;
            }
        }

        //////////////////////////////////////
        // Tutorial
        //////////////////////////////////////

        public bool isFirstLaunch()
        {
            // Opens the settings store without creating it. A null result is taken to mean no
            // settings were ever saved, and an existing store is closed again at once.
            RecordStore rs = RecordStore.openRecordStore(RMS_SETTINGS, false);

            // RMS_SETTINGS RMS record exists, not first launch
            if (rs != null)
            {
                rs.closeRecordStore();
                return false;
            }

            return true;
        }

        public bool isFirstLaunchAfterUpgrade()
        {
            return false;
        }

        public void setTrackingEnabled(bool enabled)
        {
            // Only the in-memory flag changes; this call does not save it.
            s_rmsTrackingEnabled = enabled;
        }


        //////////////////////////////////////
        // For wraped drawing
        //////////////////////////////////////
        private void initWraps()
        {
            // Sets up the wrap state: s_wrapOffsets for the single shared wrapped string and one
            // offset array per chunk. Slot 0 of each offset array holds the line count and starts
            // at 0, so drawing before any wrap draws no lines.
            s_wrapOffsets = new short[MAX_WRAP_OFFSETS];
            s_wrapOffsets[0] = 0;

            s_wrapChunkOffsets = new short[MAX_WRAP_CHUNKS][];
            for (int i = 0; i < MAX_WRAP_CHUNKS; ++i)
            {
                s_wrapChunkOffsets[i] = new short[MAX_WRAP_CHUNK_OFFSETS];
            }

            for (int i = 0; i < MAX_WRAP_CHUNKS; ++i)
            {
                s_wrapChunkOffsets[i][0] = 0;
            }

            // Only the array of chunk strings is made here; each entry is filled by reference
            // through SDKUtils.getString in wrapStringChunk.
            s_wrapChunkStrings = new SDKStringIM[MAX_WRAP_CHUNKS];
        }

        public int wrapString(int stringId, int font, int lineWidth)
        {
            // Wraps a string id to lineWidth in the given font into s_wrapString and s_wrapOffsets
            // and returns the line count from slot 0. Ids of 0 or below return 0 and leave the
            // previous wrap in place.
            if (stringId <= 0)
                return 0;

            SDKUtils.setFont(s_fonts[font]);
            SDKUtils.getString(stringId, ref s_wrapString);
            
            if( stringId == IStringConstants.STRING_ABOUTTEXT )
            {                
                // The about text gets m_aboutVersion put in through replaceFirst before wrapping,
                // so the wrapped lines include it.
                s_wrapString = s_wrapString.replaceFirst( m_aboutVersion );
            }
            
            
            SDKUtils.wrapString(ref s_wrapString, ref s_wrapOffsets, lineWidth, MENU_INNER_WIDTH);

            return s_wrapOffsets[0];
        }

        public int wrapString(string text, int font, int lineWidth)
        {
            // Same as the id version for a literal string, which is copied into a new SDKStringIM
            // on each call.
            SDKUtils.setFont(s_fonts[font]);
            s_wrapString = new SDKStringIM(text);
            SDKUtils.wrapString(ref s_wrapString, ref s_wrapOffsets, lineWidth, MENU_INNER_WIDTH);

            return s_wrapOffsets[0];
        }

        public int getNumWrappedLines()
        {
            return s_wrapOffsets[0];
        }

        public void drawWrappedString(Graphics g, int font, int x, int y, int anchor)
        {
            SDKUtils.setFont(s_fonts[font]);
            SDKUtils.drawWrappedString(s_wrapString, s_wrapOffsets, 1, s_wrapOffsets[0], x, y, anchor);
        }

        public void drawPartWrappedString(Graphics g, int font, int x, int yConst, int anchorConst,
                                          int startLine, int numLinesConst)
        {
            int y = yConst;
            int anchor = anchorConst;
            int numLines = numLinesConst;

            SDKUtils.setFont(s_fonts[font]);

            // Draws numLinesConst lines from zero-based startLine, clamped to the lines that
            // remain; with 10 lines, startLine 8 and 5 requested, 2 are drawn.
            numLines = System.Math.Min(s_wrapOffsets[0] - startLine, numLines);
            // if center-top, change it to center-middle
            if ((anchor & 16) != 0)
            {
                int lineSize = SDKUtils.getLineSize();
                // Moves y up by half the block height so the block is centred on the given y; 4
                // lines of 20 pixels move it up 40. Anchor bit 16 is then swapped for 8 to match.
                int drawHeight = numLines * lineSize;
                int drawHeightDiv2 = drawHeight >> 1;
                y -= drawHeightDiv2;
                anchor ^= 16;
                anchor |= 8;
            }
            // startLine + 1 converts to the 1-based line numbering of the offsets, whose slot 0 is
            // the count.
            SDKUtils.drawWrappedString(s_wrapString, s_wrapOffsets, startLine + 1, numLines, x, y, anchor);
        }

        //////////////////////////////////////
        // With chunking
        //////////////////////////////////////
        public int wrapStringChunk(int chunk, int stringId, int font, int lineWidth)
        {
            // Wraps a string into a chunk's own string and offsets, so several wrapped texts can
            // be kept at once beside the shared one; chunk must be below MAX_WRAP_CHUNKS.
            SDKUtils.setFont(s_fonts[font]);

            // The font is set even when the id is rejected; an id of 0 or below returns 0 and
            // keeps the chunk's previous wrap.
            if (stringId <= 0)
                return 0;

            SDKUtils.getString(stringId, ref s_wrapChunkStrings[chunk]);
            SDKUtils.wrapString(ref s_wrapChunkStrings[chunk], ref s_wrapChunkOffsets[chunk], lineWidth, MENU_INNER_WIDTH);

            return s_wrapChunkOffsets[chunk][0];
        }

        public int getNumWrappedLinesChunk(int chunk)
        {
            return s_wrapChunkOffsets[chunk][0];
        }

        public void drawWrappedStringChunk(int chunk, Graphics g, int font, int x, int y, int anchor)
        {
            SDKUtils.setFont(s_fonts[font]);
            // Draws every line of that chunk, like drawWrappedString does for the shared text.
            SDKUtils.drawWrappedString(s_wrapChunkStrings[chunk], s_wrapChunkOffsets[chunk], 1, s_wrapChunkOffsets[chunk][0], x, y, anchor);
        }

        //////////////////////////////////////
        // Scrollers
        //////////////////////////////////////
        public void resetScrollers()
        {
            // Marks every scroller slot as unused for ids (-1) and points its text at one shared
            // empty SDKStringIM. The next renderScroller call on any slot then sees a mismatch and
            // sets the slot up afresh.
            SDKStringIM dummyStr = new SDKStringIM();
            for (int i = 0; i < s_scrollerStringId.Length; ++i)
            {
                s_scrollerStringId[i] = -1;
                s_scrollerStringArray[i] = dummyStr;
            }
        }

        private void setupScroller(int index, int font, int stringid)
        {
            // Restarts a slot for a string id: time goes back to 0, the id is stored, and unless
            // it is -1 the width is measured and the offset zeroed. The text slot gets a new empty
            // string, so a later renderScroller with an SDKStringIM sees a different reference and
            // resets the slot.
            SDKStringIM dummyStr = new SDKStringIM();
            if (index < s_scrollerStringId.Length)
            {
                s_scrollerTime[index] = 0;
                s_scrollerStringId[index] = stringid;
                s_scrollerStringArray[index] = dummyStr;
                if (s_scrollerStringId[index] != -1)
                {
                    s_scrollerStringWidth[index] = getStringWidth(stringid, font);
                    s_scrollerOffset[index] = 0;
                }

            }
        }

        private void setupScroller(int index, int font, SDKStringIM str)
        {
            // Restarts a slot for a given SDKStringIM, matched later by reference. The id is set
            // to -1 so a later id-based renderScroller resets the slot, and a null string leaves
            // the old width and offset.
            if (index < s_scrollerStringId.Length)
            {
                s_scrollerTime[index] = 0;
                s_scrollerStringId[index] = -1;
                s_scrollerStringArray[index] = str;
                if (s_scrollerStringArray[index] != null)
                {
                    s_scrollerStringWidth[index] = getStringWidth(str, font);
                    s_scrollerOffset[index] = 0;
                }

            }
        }

        public void updateScrollers(long timeStep)
        {
            // Advances each active slot by timeStep milliseconds. After a 1500 ms pause the text
            // moves left at 20 pixels per 1024 ms. Once it has moved its width plus the 20-pixel
            // gap, offset and time are wound back by one full cycle, so the motion repeats without
            // the time growing.
            const int SCROLLER_DELAY_MS = 1500;
            const int SCROLLER_GAP = 20;
            for (int i = 0; i < s_scrollerStringId.Length; ++i)
            {
                if ((s_scrollerStringId[i] != -1) || (s_scrollerStringArray[i] != null))
                {
                    s_scrollerTime[i] += timeStep;
                    if (s_scrollerTime[i] > SCROLLER_DELAY_MS)
                    {
                        long time = s_scrollerTime[i] - SCROLLER_DELAY_MS;
                        // time * 20 >> 10 gives pixels: 2048 ms of scrolling gives 40 pixels. The
                        // long multiply keeps large times from overflowing before the shift.
                        s_scrollerOffset[i] = (int)((time * 20L) >> 10);
                        int total = s_scrollerStringWidth[i] + SCROLLER_GAP;
                        if (s_scrollerOffset[i] >= total)
                        {
                            s_scrollerOffset[i] -= total;
                            // Winding back by (total << 10) / 20 ms matches the rate above: for a
                            // 100-pixel string total is 120, and 6144 ms are removed, the time 120
                            // pixels take.
                            s_scrollerTime[i] -= (total << 10) / SCROLLER_GAP;
                        }
                    }
                }
            }
        }

        public void renderScroller(int index, Graphics g, int stringid, int font, int anchorX, int anchorY, int width, int anchorFlags)
        {
            // Draws a string id inside a box width pixels wide. If the text fits, it is drawn once
            // without clipping. Otherwise the clip is narrowed to the box and the text is drawn
            // twice, the second copy one string width plus 20 pixels further right, so it follows
            // the first copy as that scrolls out.
            if (index >= s_scrollerStringId.Length)
                return;

            // A slot bound to another id, or never set up, is reset, which also restarts its
            // scroll time.
            if (s_scrollerStringId[index] != stringid)
            {
                setupScroller(index, font, stringid);
            }

            if (s_scrollerStringWidth[index] <= width)
            {
                drawString(g, stringid, font, anchorX, anchorY, anchorFlags);
                return;
            }

            int cx = g.getClipX();
            int cy = g.getClipY();
            int cw = g.getClipWidth();
            int ch = g.getClipHeight();

            int x = anchorX;
            // Anchor flag 2 puts anchorX at the centre of the box and flag 4 at its right edge;
            // otherwise the box starts at anchorX.
            if ((anchorFlags & 2) != 0)
                x = anchorX - (width >> 1);
            else if ((anchorFlags & 4) != 0)
                x = anchorX - width;
            // Only the horizontal clip changes; the current vertical clip is kept.
            g.setClip(x, cy, width, ch);

            drawString(g, s_scrollerStringId[index], font, anchorX - s_scrollerOffset[index], anchorY, anchorFlags);
            drawString(g, s_scrollerStringId[index], font, anchorX - s_scrollerOffset[index] + s_scrollerStringWidth[index] + 20, anchorY, anchorFlags);

            // Restores the clip read above so later drawing is not cut to the box.
            g.setClip(cx, cy, cw, ch);
        }

        public void renderScroller(int index, Graphics g, SDKStringIM str, int font, int anchorX, int anchorY, int width, int anchorFlags)
        {
            // Same as the id version for an SDKStringIM. Its slot is reset when a different object
            // is passed, even if the text is the same.
            if (index >= s_scrollerStringArray.Length)
                return;

            if ((object)s_scrollerStringArray[index] != (object)str)
            {
                setupScroller(index, font, str);
            }

            if (s_scrollerStringWidth[index] <= width)
            {
                drawString(g, str, font, anchorX, anchorY, anchorFlags);
                return;
            }

            int cx = g.getClipX();
            int cy = g.getClipY();
            int cw = g.getClipWidth();
            int ch = g.getClipHeight();

            int x = anchorX;
            if ((anchorFlags & 2) != 0)
                x = anchorX - (width >> 1);
            else if ((anchorFlags & 4) != 0)
                x = anchorX - width;
            g.setClip(x, cy, width, ch);

            drawString(g, s_scrollerStringArray[index], font, anchorX - s_scrollerOffset[index], anchorY, anchorFlags);
            drawString(g, s_scrollerStringArray[index], font, anchorX - s_scrollerOffset[index] + s_scrollerStringWidth[index] + 20, anchorY, anchorFlags);

            g.setClip(cx, cy, cw, ch);
        }

        public int getScrollerWidth(int index)
        {
            // The width measured by the last setup of that slot.
            return s_scrollerStringWidth[index];
        }

        //////////////////////////////////////
        // Fading
        //////////////////////////////////////
        public void startFadeOut()
        {
            // Fading out starts from white with direction -1, the dim variant from 0xaaaaaa, and
            // fading in from black with direction 1. Each start clears s_fadeColorReached, so
            // isFading reports true until that flag is set again.
            s_fadeColour = 0xFFFFFF;
            s_fadeDir = -1;
            s_fading = true;
            s_fadeColorReached = false;
        }

        public void startFadeOutDim()
        {
            s_fadeColour = 0xaaaaaa;
            s_fadeDir = -1;
            s_fading = true;
            s_fadeColorReached = false;
        }


        public void startFadeIn()
        {
            s_fadeColour = 0x000000;
            s_fadeDir = 1;
            s_fading = true;
            s_fadeColorReached = false;
        }

        public void stopFade()
        {
            // Ends any fade at white, direction 1, with the colour marked reached, so isFadedIn
            // reports true and isFading false.
            s_fadeColour = 0xFFFFFF;
            s_fadeDir = 1;
            s_fading = false;
            s_fadeColorReached = true;
        }

        public bool fadeColourReached()
        {
            return s_fadeColorReached;
        }

        public bool isFading()
        {
            // A fade counts as running only while s_fading is set and the target colour is not yet
            // reached; isFadedOut and isFadedIn pair the opposite with the direction.
            return s_fading && !(fadeColourReached());
        }

        public bool isFadingOut()
        {
            return isFading() && s_fadeDir == -1;
        }

        public bool isFadingIn()
        {
            return isFading() && s_fadeDir == 1;
        }

        public bool isFadedOut()
        {
            return !isFading() && s_fadeDir == -1;
        }

        public bool isFadedIn()
        {
            return !isFading() && s_fadeDir == 1;
        }

        public int getFadeDir()
        {
            return s_fadeDir;
        }

        public void setFadeStep(int step)
        {
            s_fadeStep = step;
        }

        public void renderFade(Graphics g)
        {
            // Applies s_postEffects to g in blend mode 66 with the current s_fadeColour.
            s_postEffects.setBlendMode(66);
            s_postEffects.setColor(s_fadeColour);
            s_postEffects.apply(g);
        }

        public void renderFade(Graphics g, int blendMode, int color, int x, int y, int w, int h)
        {
            // Applies s_postEffects with a blend mode and colour chosen by the caller instead of
            // the fade state.
            s_postEffects.setBlendMode(blendMode);
            s_postEffects.setColor(color);
            s_postEffects.apply(g);
        }

        //////////////////////////////////////
        // Rendering
        //////////////////////////////////////
        public void renderBackgroundDim(Graphics g)
        {
            renderBackgroundDim(g, false);
        }

        public void renderBackgroundDim(Graphics g, bool fullscreen)
        {
            // Darkens through s_postEffects with colour 0x888888 in blend mode 66.
            s_postEffects.setBlendMode(66);
            s_postEffects.setColor(0x888888);

            s_postEffects.apply(g);
        }

        //////////////////////////////////////
        // Garbage collect
        //////////////////////////////////////
        public static void doGC()
        {
        }

        public void requestGC(bool immediate)
        {
        }

        //////////////////////////////////////
        // Switch scene
        //////////////////////////////////////
        public Scene getCurrentScene()
        {
            return m_currentScene;
        }

        public SceneGame getSceneGame()
        {
            // performChangeScene stores 1 in m_curScene when it creates a SceneGame, so the cast
            // matches; any other scene gives null. getSceneMenu does the same for 0.
            if (m_curScene != 1)
                return null;

            return (SceneGame)m_currentScene;
        }

        public SceneMenu getSceneMenu()
        {
            if (m_curScene != 0)
                return null;

            return (SceneMenu)m_currentScene;
        }

        public void changeScene(int sceneID)
        {
            changeScene(sceneID, -1);
        }

        public void changeScene(int sceneID, int state)
        {
            // Only records the target scene and state in s_nextScene and s_nextSceneState; the
            // current scene keeps running until performChangeScene does the switch. The
            // one-argument overload passes state -1.
            s_nextScene = sceneID;
            s_nextSceneState = state;
        }

        private void performChangeScene(int sceneID, int state)
        {
            // Ends and disposes the current scene, then frees the content manager and requests a
            // collection, all before the new scene is built. Only ids 0 (menu) and 1 (game) create
            // a scene, and start(state) runs on it. Key state is cleared so presses from the old
            // scene do not carry over, and the whole switch is bracketed by timerBegin and
            // timerEnd.
            timerBegin();

            if (m_currentScene != null)
            {
                m_currentScene.end();
                m_currentScene.Dispose();
                m_currentScene = null;

                m_resourceManager.freeContentManager();
                requestGC(true);
            }

            // stopFade leaves the new scene in the faded-in state.
            stopFade();

            m_curScene = sceneID;
            switch (sceneID)
            {
                case 0:
                    m_currentScene = new SceneMenu(this);
                    break;
                case 1:
                    m_currentScene = new SceneGame(this, m_animationManager3D);
                    break;
            }

            m_currentScene.start(state);

            /////////////////////////
            // Clean
            /////////////////////////
            clearKeysPressedDown();
            clearCommandKeys();

            repaint();
            timerEnd("performSceneChange");
        }

        //////////////////////////////////////
        // Sound
        //////////////////////////////////////
        public int rand(int randLow, int randHigh)
        {
            // Masking with 0x7fffffff drops the sign bit so the modulo is never negative; rand(0,
            // 99) uses a range of 100 and returns 0 to 99 inclusive. randHigh must be at least
            // randLow.
            int r = m_randomInstance.nextInt() & 0x7fffffff;
            int range = randHigh - randLow + 1;
            return randLow + (r % range);
        }

        public int randPercent()
        {
            return rand(0, 99);
        }

        public float getSFXVolume()
        {
            return m_sfxVolume;
        }

        public float getMusicVolume()
        {
            return m_musicVolume;
        }

        public void setSoundVolume(float volume)
        {
            // Keeps the value for getSFXVolume and passes it unchanged to the media manager.
            m_sfxVolume = volume;
            getMediaManager().setSFXVolume(volume);
        }

        public void setMusicVolume(float volume)
        {
            m_musicVolume = volume;
            // The stored music volume is the one chosen; the media manager gets three quarters of
            // it, so 1.0 plays at 0.75.
            getMediaManager().setMusicVolume(0.75f * volume);
        }

        //////////////////////////////////////
        // Vibration
        //////////////////////////////////////
        public void vibrate(int duration)
        {
        }

        public bool isVibrationEnabled()
        {
            return s_rmsVibrationEnabled;
        }

        public void setVibrationEnabled(bool enabled)
        {
            s_rmsVibrationEnabled = enabled;
        }

        public void setJukeboxToRestartAfterVideo()
        {
            // playVideo overwrites this flag, so it counts only when called after playVideo;
            // updateVideo then resumes the jukebox when the video ends even if it was not playing
            // before.
            m_jukeboxWasPlayingAtVideoStart = true;
        }

        public static void helperWorldToScreenPrepTrans(Camera camera, Transform cameraTransform, Transform trans)
        {
            // Builds in trans the matrix helperWorldToScreen needs: the camera's projection times
            // the inverse of cameraTransform after a -90 degree turn about Z. s_tempTransform2 is
            // shared scratch and is overwritten on each call.
            camera.getProjection(trans);
            Transform t = getCanvas().s_tempTransform2;
            t.set(cameraTransform);
            t.postRotate(-90, 0.0f, 0.0f, 1.0f);
            t.invert();
            // postMultiply puts the inverted view on the right, so points are moved into view
            // space first and projected after.
            trans.postMultiply(ref t);
        }

        public static void helperWorldToScreen(ref int[] xyout, ref int[] xyzin,
                                               int viewW, int viewH,
                                               Transform trans)
        {
            // Projects a 16.16 fixed-point world point through the matrix from
            // helperWorldToScreenPrepTrans into pixels of a viewW by viewH view, with its centre
            // at (viewW/2, viewH/2) and Y growing downwards. A point with w of 0 or less, at or
            // behind the camera, gets int.MaxValue in both outputs.
            const float f16 = 1.0f / 65536.0f;
            // s_tempFloat4 is shared scratch; the point is made homogeneous with w = 1 before
            // transforming.
            float[] r = getCanvas().s_tempFloat4;
            r[0] = xyzin[0] * f16;
            r[1] = xyzin[1] * f16;
            r[2] = xyzin[2] * f16;
            r[3] = 1;
            trans.transform(ref r);
            float rW = r[3];
            if (rW > 0)
            {
                float inv_rW = 1.0f / rW;
                float rX = r[0] * inv_rW / 3f;
                float rY = (float)(r[1] * inv_rW / 1.5);
                // Adding half the view size moves 0 to the centre, and Y is negated because screen
                // rows grow downwards. For viewW 240 and rX 0.1 the x output is 24 + 120 = 144.
                xyout[0] = (int)(rX * viewW + (viewW >> 1));
                xyout[1] = (int)(-rY * viewH + (viewH >> 1));
            }
            else
            {
                xyout[0] = int.MaxValue;
                xyout[1] = int.MaxValue;
            }
        }

        public int getCacheFlags(int resourceID)
        {
            // Chooses the cache group for a resource. A fixed list of ids gets 16, car and
            // body-kit textures get CACHE_GROUP_CAR_TEXTURES, a resource that getMergedM3GOwner
            // names as owner of a car chassis mesh gets CACHE_GROUP_CAR_MODELS, and anything else
            // is temporary. The tests run in that order, so the first match decides.
            if ((resourceID == 111) ||
                (resourceID == 44) ||
                (resourceID == 57) ||
                (resourceID == 5) ||
                (resourceID == 341) ||
                (resourceID == 326) ||
                (resourceID == 327))
            {
                return 16;
            }            
            else if (indexOf(resourceID, m_carTextureResIDs) != -1)
            {
                return AppEngine.CACHE_GROUP_CAR_TEXTURES;
            }
            else if (indexOf(resourceID, m_carTextureBodykitResIDs) != -1)
            { 
                return AppEngine.CACHE_GROUP_CAR_TEXTURES;
            }
            else
            {
                for (int i = 0; i < m_carMeshChassisResIDs.Length; ++i)
                {
                    if (m_resourceManager.getMergedM3GOwner(m_carMeshChassisResIDs[i]) == resourceID)
                    {
                        return CACHE_GROUP_CAR_MODELS;
                    }
                }
            }
            
            return CACHE_GROUP_TEMPORARY;
        }

        public void initCache()
        {
            ResourceManager rm = m_resourceManager;

            rm.setCacheGroupLimit(CACHE_GROUP_CAR_MODELS, 12);
            rm.setCacheGroupLimit(CACHE_GROUP_CAR_TEXTURES, 12);
            rm.setCacheGroupLimit(CACHE_GROUP_TEMPORARY, -1);
        }

        public void setPSADone()
        {
            // Saves right away through saveRMSAppSettings, unlike the plain setters further down,
            // which change only the fields.
            s_rmsPSADone = true;
            saveRMSAppSettings();
        }

        public bool getPSADone()
        {
            return s_rmsPSADone;
        }

        public bool getTrackingEnabled()
        {
            return s_rmsTrackingEnabled;
        }

        public UpgradeType getTunershopType(int type)
        {
            return m_careerTunershopTypeArray[type];
        }

        public UpgradeGroup getTunershopGroup(int type, int group)
        {
            return m_careerTunershopTypeArray[type].groupArray[group];
        }

        public UpgradeItem getTunershopItem(int type, int group, int item)
        {
            return m_careerTunershopTypeArray[type].groupArray[group].itemArray[item];
        }

        public bool shouldShowCallToAction()
        {
            // True until the counter reaches TIMES_TO_SHOW_CALL_TO_ACTION; callToActionShown
            // raises it and saves the app settings each time.
            return s_rmsNumTimesCallToActionShown < TIMES_TO_SHOW_CALL_TO_ACTION;
        }

        public void callToActionShown()
        {
            s_rmsNumTimesCallToActionShown++;
            saveRMSAppSettings();
        }

        public void onTutorialStart()
        {
            // Remembers the active car so onTutorialFinished can put it back; the remembered value
            // is reset to 0 once restored.
            m_activeCarIndexOnTutorialStart = s_rmsActiveCarIndex;
        }
        public void onTutorialFinished()
        {
            s_rmsActiveCarIndex = (sbyte)m_activeCarIndexOnTutorialStart;
            m_activeCarIndexOnTutorialStart = 0;
        }
        public bool shouldStartupInTutorial()
        {
            // The count is kept with the game data and saved by startupTutorialPlayed on each
            // increment.
            return m_rmsNumTimesTutorialStartup < NUM_TUTORIAL_STARTUPS;
        }
        public void startupTutorialPlayed()
        {
            m_rmsNumTimesTutorialStartup++;
            saveRMSGameData();
        }
        public int rmsGetCurrentCarColor()
        {
            // Colours are stored per car and read at the active car's index.
            return m_rmsCarColors[s_rmsActiveCarIndex];
        }

        public void rmsSetCurrentCarColor(int carColor)
        {
            m_rmsCarColors[s_rmsActiveCarIndex] = carColor;
        }

        /*
         * State retrieval/alteration methods
         */
        public bool isIconMenuShowing()
        {
            // Any state other than ICON_MENU_NONE counts as showing; animating also excludes
            // ICON_MENU_IDLE, and dragging means one of the two pressed states.
            return (m_iconMenuState != IconMenuState.ICON_MENU_NONE);
        }

        /* Checks to see if the icon menu is animating */
        public bool isIconMenuAnimating()
        {
            return (m_iconMenuState != IconMenuState.ICON_MENU_NONE && m_iconMenuState != IconMenuState.ICON_MENU_IDLE);
        }

        public bool isIconMenuDragging()
        {
            return (m_iconMenuState == IconMenuState.ICON_MENU_PRESSED_ON || m_iconMenuState == IconMenuState.ICON_MENU_PRESSED_OFF);
        }

        public IconMenuState getIconMenuState()
        {
            return m_iconMenuState;
        }

        private int getCarMenuState()
        {
            return (int)m_carMenuState;
        }

        private short[] getCarMenuMenu()
        {
            return m_carMenu;
        }

        public bool isCarMenuAnimating()
        {
            return (m_carMenuState != CarMenuState.CAR_MENU_IDLE);
        }

        public bool isCarMenuInterruptable()
        {
            // The car menu may be interrupted only when idle or after its slide has been released.
            return (m_carMenuState == CarMenuState.CAR_MENU_IDLE || m_carMenuState == CarMenuState.CAR_MENU_SLIDE_RELEASED);
        }

        public bool isCarMenuShowing()
        {
            // Showing is read from the visibility of the GROUP_CAR_MENU quads, not from
            // m_carMenuState.
            return m_quadEffectManager.getGroupVisible(QuadEffectManager.GROUP_CAR_MENU);
        }

        private bool windowOnFirstPage()
        {
            return (m_windowCurPage == 0);
        }

        //////////////////////////////////////
        // Strings
        //////////////////////////////////////

        /// <summary>
        /// The string from the ring of MAX_GETSTRING_BUFFERS buffers, valid until that many further
        /// calls.
        /// </summary>
        public SDKStringIM getString(int stringId)
        {
            SDKStringIM str = m_sdkStringInstances[m_getStringInstance];
            m_getStringInstance = (m_getStringInstance + 1) % MAX_GETSTRING_BUFFERS;
            SDKUtils.getString(stringId, ref str);
            return str;
        }

        public void drawString(Graphics g, int stringId, int font, int x, int y, int anchor)
        {
            // Goes through getString, so it uses up a ring slot.
            drawString(g, getString(stringId), font, x, y, anchor);
        }

        public void drawString(Graphics g, SDKStringIM str, int font, int x, int y, int anchor)
        {
            // Graphics and font are set on SDKUtils before every draw, because SDKUtils holds them
            // as current state shared by all callers.
            SDKUtils.setGraphics(g);
            SDKUtils.setFont(s_fonts[font]);
            SDKUtils.drawString(str, x, y, anchor);
        }

        public int getStringWidth(int stringId, int font)
        {
            return getStringWidth(getString(stringId), font);
        }

        public int getStringWidth(SDKStringIM str, int font)
        {
            SDKUtils.setFont(s_fonts[font]);
            return SDKUtils.getStringWidth(str);
        }

        public int getLineHeight(int font)
        {
            return ((SDKFont)s_fonts[font]).getLineHeight();
        }

        /// <summary>
        /// The placeholder fonts have no descenders, so capitals fill the whole line.
        /// </summary>
        public int getLineHeightAllCaps(int font)
        {
            return getLineHeight(font);
        }

        /// <summary>
        /// Writes number into si, with a ',' between groups of three digits when separators is set.
        /// </summary>
        public void intToSDKString(int number, bool separators, SDKStringIM si)
        {
            si.setLength(0);
            // The invariant culture fixes ',' as the separator whatever the device locale: 1234567
            // becomes "1,234,567" and -1234 becomes "-1,234".
            si.append(separators ? number.ToString("#,0", global::System.Globalization.CultureInfo.InvariantCulture) : number.ToString());
        }

        /// <summary>
        /// Writes a time in milliseconds as m:ss with the given number of decimals (up to
        /// MAX_TIME_DECIMALS), e.g. 83456 with 1 decimal gives 1:23.4.
        /// </summary>
        public void timeToSDKString(int milliseconds, int decimals, SDKStringIM str)
        {
            // Minutes are not wrapped at an hour, so 3725000 ms reads 62:05.
            int minutes = milliseconds / (MILLISECONDS_IN_SECOND * SECONDS_IN_MINUTE);
            int seconds = (milliseconds / MILLISECONDS_IN_SECOND) % SECONDS_IN_MINUTE;
            str.setLength(0);
            str.append(minutes + ":" + (seconds < 10 ? "0" : "") + seconds);
            if (decimals > 0)
            {
                decimals = midp.Math.min(decimals, MAX_TIME_DECIMALS);
                int fraction = milliseconds % MILLISECONDS_IN_SECOND;
                // Each decimal below MAX_TIME_DECIMALS drops a trailing digit of the milliseconds;
                // with a maximum of three and one decimal, 456 becomes 4. PadLeft keeps leading
                // zeros, so 45 ms with two decimals shows .04.
                for (int i = decimals; i < MAX_TIME_DECIMALS; i++)
                {
                    fraction /= 10;
                }
                str.append("." + fraction.ToString().PadLeft(decimals, '0'));
            }
        }

        //////////////////////////////////////
        // Array helpers
        //////////////////////////////////////
        public static int indexOf(int value, short[] array)
        {
            // Linear search that returns the first index holding value, or -1; the short and byte
            // overloads compare after widening to int.
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == value) return i;
            }
            return -1;
        }

        public static int indexOf(int value, byte[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == value) return i;
            }
            return -1;
        }

        public static int indexOf(int value, int[] array, int startIndex)
        {
            // Starts at startIndex, so repeated calls with the previous result + 1 walk through
            // every match.
            for (int i = startIndex; i < array.Length; i++)
            {
                if (array[i] == value) return i;
            }
            return -1;
        }

        public static void fillArray(int[] array, int value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

        //////////////////////////////////////
        // Settings
        //////////////////////////////////////
        public bool areCarMarkersEnabled() { return s_rmsCarMarkersEnabled; }
        /// <summary>
        /// These settings setters change only the fields; unlike setPSADone they do not call a
        /// save.
        /// </summary>
        public void setCarMarkersEnabled(bool enabled) { s_rmsCarMarkersEnabled = enabled; }
        public bool areUnitsMiles() { return s_rmsUnitsMiles; }
        public void setUnitsMiles(bool miles) { s_rmsUnitsMiles = miles; }

        //////////////////////////////////////
        // Career RMS values
        //////////////////////////////////////
        public int rmsGetActiveCarIndex() { return s_rmsActiveCarIndex; }
        public void rmsSetActiveCarIndex(sbyte carIndex) { s_rmsActiveCarIndex = carIndex; }
        public int rmsGetCareerMoney() { return s_rmsCareerMoney; }
        public int rmsGetCareerStylepoints() { return s_rmsCareerStylePoints; }
        public void rmsSetGameExists(bool exists) { s_rmsGameExists = exists; }
        public void rmsSetRaceInProgress(bool inProgress) { m_rmsRaceInProgress = inProgress; }
        public int rmsGetTrackBestRaceTime(byte trackId) { return s_rmsTrackBestRaceTimes[trackId]; }
        public int rmsGetTrackBiggestStylepoints(byte trackId) { return s_rmsTrackBiggestStylepoints[trackId]; }
        public int rmsGetDriftEventScore(int eventIndex) { return s_rmsTrackBiggestDriftEventScores[eventIndex]; }
        /// <summary>
        /// Career money is capped at MAX_CASH here, as it is wherever a sale or refund adds money.
        /// </summary>
        public void rmsSetCareerMoney(int money) { s_rmsCareerMoney = midp.Math.min(MAX_CASH, money); }
        public void rmsSetCareerStylepoints(int stylepoints) { s_rmsCareerStylePoints = stylepoints; }
        public void rmsSetTrackBestRaceTime(byte trackId, int time) { s_rmsTrackBestRaceTimes[trackId] = time; }
        public void rmsSetTrackBiggestStylepoints(byte trackId, int stylepoints) { s_rmsTrackBiggestStylepoints[trackId] = stylepoints; }
        public void rmsSetDriftEventScore(int eventIndex, int score) { s_rmsTrackBiggestDriftEventScores[eventIndex] = score; }
        public void setEventCleared(int sectorIndex, int eventIndex) { s_rmsEventsCleared[sectorIndex][eventIndex] = true; }

        public bool rmsGetCurrentCarBodyKit()
        {
            // Any body-kit level above 0 counts as fitted.
            return getTunershopCurrentGroupLevel(ACC_TYPE_VISUALS, ACC_VIS_BODYKIT) != 0;
        }

        public int rmsGetCurrentCarWheelIndex()
        {
            return getTunershopCurrentGroupLevel(ACC_TYPE_VISUALS, ACC_VIS_WHEELS);
        }

        public int rmsGetCurrentCarSusHeight() { return m_rmsCarSuspensionHeightValue[s_rmsActiveCarIndex]; }
        public bool rmsGetCurrentCarSusHeightSet() { return m_rmsCarSuspensionHeightSet[s_rmsActiveCarIndex]; }

        public void rmsSetCurrentCarSusHeight(int susHeightF)
        {
            // Stores the height for the active car and marks it set, so
            // rmsGetCurrentCarSusHeightSet reports true until sellCareerCar clears the flag.
            m_rmsCarSuspensionHeightValue[s_rmsActiveCarIndex] = susHeightF;
            m_rmsCarSuspensionHeightSet[s_rmsActiveCarIndex] = true;
        }

        //////////////////////////////////////
        // Cars
        //////////////////////////////////////
        public int getNumCars() { return m_carPrices.Length; }

        /// <summary>
        /// Buyable cars are those with a price; the tables list them first.
        /// </summary>
        public int getNumCarsBuyable()
        {
            // Counts leading cars with a positive price and stops at the first without one; prices
            // {5000, 8000, 0} give 2.
            int n = 0;
            while (n < m_carPrices.Length && m_carPrices[n] > 0)
            {
                n++;
            }
            return n;
        }

        public int getCarPrice(int carIndex) { return m_carPrices[carIndex]; }
        public int getCarUnlockSector(int carIndex) { return m_carLockSector[carIndex]; }
        public int getCarUnlockEvent(int carIndex) { return m_carLockEvent[carIndex]; }
        public int getRequiredStylePointsForCar(int carIndex) { return m_carLockStylepoints[carIndex]; }
        public int getCarDefaultColor(int carIndex) { return m_carDefaultColor[carIndex]; }
        public int getCarDefaultWheelMeshId(int carIndex) { return m_carDefaultWheelMeshId[carIndex]; }
        public bool getCarFlags(int carIndex, int mask) { return (m_carFlags[carIndex] & mask) != 0; }
        public int getCarMeshChassisResID(int carIndex) { return m_carMeshChassisResIDs[carIndex]; }
        public int getCarTextureResID(int carIndex) { return m_carTextureResIDs[carIndex]; }
        public int getCarTextureBodykitResID(int carIndex) { return m_carTextureBodykitResIDs[carIndex]; }
        public int getCarNumGears(int carIndex) { return m_carNumGears[carIndex]; }
        public int getCarGearAccel(int carIndex, int gear) { return m_carGearAccels[carIndex][gear]; }
        public int getCarGearMaxSpeed(int carIndex, sbyte gear) { return m_carGearMaxSpeeds[carIndex][gear]; }
        public int getCarParamSteeringInc(int carIndex) { return m_carParamSteeringInc[carIndex]; }

        public int getCarChassisYMinF(int carIndex, bool bodyKit)
        {
            // The body-kit and plain chassis each have their own Y limits.
            return bodyKit ? m_carChassisBodykitYMin[carIndex] : m_carChassisYMin[carIndex];
        }

        public int getCarChassisYMaxF(int carIndex, bool bodyKit)
        {
            return bodyKit ? m_carChassisBodykitYMax[carIndex] : m_carChassisYMax[carIndex];
        }

        /// <summary>
        /// A style-point requirement takes priority; otherwise the car opens when its unlock event
        /// is cleared. Cars with neither are always open.
        /// </summary>
        public bool isCarUnlocked(int carIndex)
        {
            if (m_carLockStylepoints[carIndex] > 0)
            {
                return s_rmsCareerStylePoints >= m_carLockStylepoints[carIndex];
            }
            if (m_carLockSector[carIndex] >= 0)
            {
                return getEventClearedStatus(m_carLockSector[carIndex], m_carLockEvent[carIndex]);
            }
            return true;
        }

        private void countCarsOwned()
        {
            // Counts owned cars over the whole table and rebuilds s_carsNotOwned, the unowned
            // indices among the buyable cars. With 5 buyable cars and cars 1 and 3 owned it
            // becomes {0, 2, 4}. The n < Length test keeps the fill inside the array when owned
            // cars outside the buyable range make it shorter.
            int owned = 0;
            int numBuyable = getNumCarsBuyable();
            for (int i = 0; i < s_rmsCarsOwned.Length; i++)
            {
                owned += (s_rmsCarsOwned[i] != 0) ? 1 : 0;
            }
            s_careerNumCarsOwned = (sbyte)owned;
            s_carsNotOwned = new short[midp.Math.max(0, numBuyable - owned)];
            for (int i = 0, n = 0; i < numBuyable; i++)
            {
                if (s_rmsCarsOwned[i] == 0 && n < s_carsNotOwned.Length)
                {
                    s_carsNotOwned[n++] = (short)i;
                }
            }
        }

        public int getCareerNumCarsOwned() { return s_careerNumCarsOwned; }

        public int getNthOwnedCar(sbyte n)
        {
            // n is zero-based and counts down past each owned car; with cars 1, 3 and 4 owned, n =
            // 1 returns 3 and n = 3 returns -1.
            for (int i = 0; i < s_rmsCarsOwned.Length; i++)
            {
                if (s_rmsCarsOwned[i] != 0 && n-- == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Pays the car's price from the career wallet and adds it to the owned cars; without
        /// enough money, or for a car already owned, nothing changes.
        /// </summary>
        public void purchaseCareerCar(sbyte carIndex)
        {
            int price = m_carPrices[carIndex];
            if (s_rmsCarsOwned[carIndex] != 0 || s_rmsCareerMoney < price)
            {
                return;
            }
            s_rmsCareerMoney -= price;
            s_rmsCarsOwned[carIndex] = 1;
            // A new car starts in its default colour, and the owned count and unowned list are
            // rebuilt.
            m_rmsCarColors[carIndex] = m_carDefaultColor[carIndex];
            countCarsOwned();
        }

        /// <summary>
        /// Half the car's price is paid back; its upgrades go with it. No car (a new career) is worth nothing.
        /// </summary>
        public int getCareerCarWorth(int carIndex)
        {
            // Shifting right by one halves the price, rounding down: 15001 gives 7500.
            return carIndex < 0 ? 0 : m_carPrices[carIndex] >> 1;
        }

        public void sellCareerCar(sbyte carIndex)
        {
            // Selling pays getCareerCarWorth, capped at MAX_CASH, and resets the car's suspension
            // flag and its level in every tuner-shop group, so buying it again starts from stock.
            // An unowned car changes nothing.
            if (s_rmsCarsOwned[carIndex] == 0)
            {
                return;
            }
            s_rmsCareerMoney = midp.Math.min(MAX_CASH, s_rmsCareerMoney + getCareerCarWorth(carIndex));
            s_rmsCarsOwned[carIndex] = 0;
            m_rmsCarSuspensionHeightSet[carIndex] = false;
            foreach (UpgradeType type in m_careerTunershopTypeArray)
            {
                foreach (UpgradeGroup group in type.groupArray)
                {
                    group.carLevelArray[carIndex] = 0;
                }
            }
            countCarsOwned();
        }

        //////////////////////////////////////
        // Tuner shop
        //////////////////////////////////////
        public int getCarAccessoryLevel(int carIndex, int type, int group)
        {
            // Levels are kept per group in carLevelArray, indexed by car.
            return m_careerTunershopTypeArray[type].groupArray[group].carLevelArray[carIndex];
        }

        public int getTunershopCurrentGroupLevel(int type, int group)
        {
            return getCarAccessoryLevel(s_rmsActiveCarIndex, type, group);
        }

        /// <summary>
        /// The price of the next level after carUpgradeLevel (the last level when none is left),
        /// scaled by the car's upgrade scale.
        /// </summary>
        public int getCarAccessoryCost(int carIndex, int type, int group, int carUpgradeLevel)
        {
            UpgradeItem[] items = m_careerTunershopTypeArray[type].groupArray[group].itemArray;
            int level = midp.Math.min(carUpgradeLevel + 1, items.Length - 1);
            // Scales the item price by the car's 16.16 factor in long arithmetic so large prices
            // do not overflow: price 2000 with scale 0x18000 (1.5) gives 2000 * 98304 >> 16 =
            // 3000. At the last level the index stays on the last item.
            return (int)(((long)items[level].price * m_carUpgradeScales[carIndex]) >> 16);
        }

        /// <summary>
        /// Sets a group of a car to level nextLevel at the price of the step after its current
        /// level, the price the shop checked (paint and suspension height keep level 0); refused
        /// without the money.
        /// </summary>
        public void purchaseCareerTunerAccessory(int carIndex, int type, int group, int nextLevel)
        {
            int cost = getCarAccessoryCost(carIndex, type, group, getCarAccessoryLevel(carIndex, type, group));
            if (s_rmsCareerMoney < cost)
            {
                return;
            }
            s_rmsCareerMoney -= cost;
            // nextLevel is written as given, after the price of the step from the current level is
            // taken.
            m_careerTunershopTypeArray[type].groupArray[group].carLevelArray[carIndex] = nextLevel;
        }

        /// <summary>
        /// Takes the body kit off the active car and pays back half of what it cost.
        /// </summary>
        public void sellBodyKit()
        {
            int carIndex = s_rmsActiveCarIndex;
            UpgradeGroup group = m_careerTunershopTypeArray[ACC_TYPE_VISUALS].groupArray[ACC_VIS_BODYKIT];
            if (group.carLevelArray[carIndex] == 0)
            {
                return;
            }
            // getCarAccessoryCost with level - 1 prices the level currently fitted; a level 1 kit
            // is priced at item 1 and half of that is refunded, with the total capped at MAX_CASH.
            int refund = getCarAccessoryCost(carIndex, ACC_TYPE_VISUALS, ACC_VIS_BODYKIT, group.carLevelArray[carIndex] - 1) >> 1;
            s_rmsCareerMoney = midp.Math.min(MAX_CASH, s_rmsCareerMoney + refund);
            group.carLevelArray[carIndex] = 0;
        }

        /// <summary>
        /// The 16.16 multiplier that level gives the performance group (ACC_PERF_*).
        /// </summary>
        public int getUpgradeAdjustment(int perfGroup, int level)
        {
            UpgradeItem[] items = m_careerTunershopTypeArray[ACC_TYPE_PERF].groupArray[perfGroup].itemArray;
            // Levels past the last item read the last one, which is how
            // getMaxCareerAccessoryAdjustment gets the top value by passing int.MaxValue.
            return items[midp.Math.min(level, items.Length - 1)].adjustmentF;
        }

        public int getCareerAccessoryAdjustment(int perfGroup, int carIndex)
        {
            return getUpgradeAdjustment(perfGroup, getCarAccessoryLevel(carIndex, ACC_TYPE_PERF, perfGroup));
        }

        public int getMaxCareerAccessoryAdjustment(int perfGroup)
        {
            return getUpgradeAdjustment(perfGroup, int.MaxValue);
        }

        //////////////////////////////////////
        // Career
        //////////////////////////////////////
        public Sector getSector(int sectorIndex) { return m_sectorArray[sectorIndex]; }
        public Event getEvent(int sectorIndex, int eventIndex) { return m_sectorArray[sectorIndex].eventArray[eventIndex]; }
        public Sector getCurrentSector() { return m_sectorArray[m_currentRaceSectorIndex]; }
        public Event getCurrentEvent() { return getEvent(m_currentRaceSectorIndex, m_currentRaceEventIndex); }
        public int getCurrentRaceSectorIndex() { return m_currentRaceSectorIndex; }
        public int getCurrentRaceEventIndex() { return m_currentRaceEventIndex; }
        public void setCurrentRaceSectorIndex(int sectorIndex) { m_currentRaceSectorIndex = (sbyte)sectorIndex; }
        public void setCurrentRaceEventIndex(int eventIndex) { m_currentRaceEventIndex = (sbyte)eventIndex; }
        public int getNumSectorsInCareer() { return NUM_CAREER_SECTORS; }
        public int getNumSectorsInCareerIncludingBonuses() { return NUM_CAREER_SECTORS_WITH_BONUS; }
        public bool isCurrentRaceCareer() { return m_currentRaceType == RACE_TYPE_CAREER; }

        public bool getEventClearedStatus(int sectorIndex, int eventIndex)
        {
            return s_rmsEventsCleared[sectorIndex][eventIndex];
        }

        /// <summary>
        /// Events cleared in the career sectors, bonus sector not counted.
        /// </summary>
        public int getEventClearedCount()
        {
            int count = 0;
            for (int s = 0; s < NUM_CAREER_SECTORS; s++)
            {
                foreach (bool cleared in s_rmsEventsCleared[s])
                {
                    count += cleared ? 1 : 0;
                }
            }
            return count;
        }

        public int getTotalEvents()
        {
            int total = 0;
            for (int s = 0; s < NUM_CAREER_SECTORS; s++)
            {
                total += m_sectorArray[s].eventArray.Length;
            }
            return total;
        }

        public int getTotalEventsAndDrift()
        {
            // Adds the events of the sector at index NUM_CAREER_SECTORS, the first after the
            // career sectors, to the career total.
            return getTotalEvents() + m_sectorArray[NUM_CAREER_SECTORS].eventArray.Length;
        }

        public bool isGameFinished()
        {
            // Finished once the count over the career sectors reaches NUM_CAREER_EVENTS.
            return getEventClearedCount() >= NUM_CAREER_EVENTS;
        }

        /// <summary>
        /// A career sector opens after every eight events cleared (the bonus sector after all 24);
        /// inside it an event opens once the events its CAREER_PROGRESSION mask names (LEVEL_n = event
        /// n-1 of that sector) are all cleared. Sectors past the bonus one are always open.
        /// </summary>
        public bool isEventUnlocked(int sectorIndex, int eventIndex)
        {
            if (sectorIndex >= NUM_CAREER_SECTORS_WITH_BONUS)
            {
                return true;
            }
            // Eight clears per sector: with 17 events cleared, 17 >> 3 = 2, so sectors 0 to 2 pass
            // this check and sector 3 does not.
            if ((getEventClearedCount() >> 3) < sectorIndex)
            {
                return false;
            }
            int mask = CAREER_PROGRESSION[sectorIndex, eventIndex];
            bool[] cleared = s_rmsEventsCleared[sectorIndex];
            // A mask of 0b101 needs events 0 and 2 of the sector cleared; a mask of 0 opens the
            // event at once.
            for (int i = 0; i < cleared.Length; i++)
            {
                if ((mask & (1 << i)) != 0 && !cleared[i])
                {
                    return false;
                }
            }
            return true;
        }

        // Name string of each event type.
        private static readonly short[] EVENT_TYPE_NAMES = { 149, 146, 148, 150, 147, 151, 145, 144, 237, 334 };

        public int getEventName(byte type)
        {
            // The event type indexes EVENT_TYPE_NAMES, which has ten entries, so types 0 to 9 are
            // valid.
            return EVENT_TYPE_NAMES[type];
        }

        //////////////////////////////////////
        // Race setup
        //////////////////////////////////////
        public void setRaceParameters(int raceType)
        {
            m_currentRaceType = raceType;
            // Racing parameters are copied only when a car is active; a negative index means no
            // car.
            if (s_rmsActiveCarIndex >= 0)
            {
                setCarNowRacingParameters();
            }
        }

        /// <summary>
        /// A quick race takes a random open event of the career sectors opened so far.
        /// </summary>
        public void setRandomCurrentRaceEvent()
        {
            // Sectors opened so far, capped at the career sectors: 17 clears give 2 + 1 = 3
            // sectors, indices 0 to 2.
            int numSectors = midp.Math.min(NUM_CAREER_SECTORS, (getEventClearedCount() >> 3) + 1);
            int sectorIndex = rand(0, numSectors - 1);
            Event[] events = m_sectorArray[sectorIndex].eventArray;
            int eventIndex;
            // Keeps drawing random events of that sector until isEventUnlocked accepts one.
            do
            {
                eventIndex = rand(0, events.Length - 1);
            }
            while (!isEventUnlocked(sectorIndex, eventIndex));
            setCurrentRaceSectorIndex(sectorIndex);
            setCurrentRaceEventIndex(eventIndex);
        }

        /// <summary>
        /// Copies the active car's handling and gears for the race, scaled by its performance
        /// upgrades: engine the top speeds, transmission the acceleration, tyres the steering and
        /// nitro the nitro extra.
        /// </summary>
        public void setCarNowRacingParameters()
        {
            int car = s_rmsActiveCarIndex;
            int engine = getCareerAccessoryAdjustment(ACC_PERF_ENGINE, car);
            int transmission = getCareerAccessoryAdjustment(ACC_PERF_TRANSMISSION, car);
            int tyres = getCareerAccessoryAdjustment(ACC_PERF_TYRES, car);
            // Tyre upgrades scale grip, steering speed and recentring alike; the steering limit
            // and the roll values come from the car unchanged.
            m_carNowRacingParamTyres = MathExt.Fmul(m_carParamTyres[car], tyres);
            m_carNowRacingParamSteeringInc = MathExt.Fmul(m_carParamSteeringInc[car], tyres);
            m_carNowRacingParamSteeringRecentreInc = MathExt.Fmul(m_carParamSteeringRecentreInc[car], tyres);
            m_carNowRacingParamSteeringMax = m_carParamSteeringMax[car];
            m_carNowRacingParamRollOffset = m_carParamRollOffset[car];
            m_carNowRacingParamRollSlope = m_carParamRollSlope[car];
            m_carNowRacingParamRollSteer = m_carParamRollSteer[car];
            int gears = m_carNumGears[car];
            // The gear tables are allocated anew on each call at the car's gear count, and
            // getCarNumGears() reports that length.
            m_carNowRacingGearAccels = new int[gears];
            m_carNowRacingGearMaxSpeeds = new int[gears];
            m_carNowRacingGearMinSpeeds = new int[gears];
            for (int g = 0; g < gears; g++)
            {
                m_carNowRacingGearAccels[g] = MathExt.Fmul(m_carGearAccels[car][g], transmission);
                m_carNowRacingGearMaxSpeeds[g] = MathExt.Fmul(m_carGearMaxSpeeds[car][g], engine);
                m_carNowRacingGearMinSpeeds[g] = MathExt.Fmul(m_carGearMinSpeeds[car][g], engine);
            }
            // Subtracting G.FX_BASE_F from the nitro adjustment leaves only the extra the upgrade
            // adds.
            m_carNowRacingNitroExtra = getCareerAccessoryAdjustment(ACC_PERF_NITRO, car) - G.FX_BASE_F;
        }

        public int getCarNowRacingParamSteeringInc() { return m_carNowRacingParamSteeringInc; }
        public int getCarNowRacingParamSteeringMax() { return m_carNowRacingParamSteeringMax; }
        public int getCarNowRacingParamSteeringRecentreInc() { return m_carNowRacingParamSteeringRecentreInc; }
        public int getCarNumGears() { return m_carNowRacingGearAccels.Length; }

        /// <summary>
        /// Quick races always run QUICKRACE_NUM_LAPS; other races the event's laps.
        /// </summary>
        public void setNextRaceNumLaps(byte laps)
        {
            // The byte laps is stored as an sbyte; a quick race ignores it.
            m_nextRaceNumLaps = (sbyte)((m_currentRaceType == RACE_TYPE_QUICK) ? QUICKRACE_NUM_LAPS : (sbyte)laps);
        }

        public sbyte getNextRaceNumLaps() { return m_nextRaceNumLaps; }

        public void loadTrack(byte trackId)
        {
            m_currentTrack = trackId;
        }

        //////////////////////////////////////
        // Video
        //////////////////////////////////////

        // Movie file of each video id that is played.
        private const int VIDEO_NEW_CAREER = 539;

        public void playVideo(int videoId)
        {
            // Pauses the jukebox if it is playing and notes that, then starts the movie.
            // VIDEO_NEW_CAREER plays Movie01.wmv and any other id plays "Movie" + id + ".wmv", so
            // 12 plays Movie12.wmv.
            m_currentVideoId = videoId;
            m_jukeboxWasPlayingAtVideoStart = m_mediaJukebox != null && !m_mediaJukebox.isPaused();
            if (m_jukeboxWasPlayingAtVideoStart)
            {
                m_mediaJukebox.suspend();
            }
            m_videoPlayer = new MoviePlayer(videoId == VIDEO_NEW_CAREER ? "Movie01.wmv" : "Movie" + videoId + ".wmv");
            m_videoPlayer.start();
            m_videoPlaying = true;
        }

        public bool isVideoPlaying()
        {
            return m_videoPlaying;
        }

        private void updateVideo(int timeStep)
        {
            // While a video plays, steps the player by timeStep. Once it stops, the video state is
            // cleared, and the jukebox resumes only if playVideo paused it or
            // setJukeboxToRestartAfterVideo asked for it.
            if (!m_videoPlaying)
            {
                return;
            }
            m_videoPlayer.update(timeStep);
            if (!m_videoPlayer.isPlaying())
            {
                m_videoPlaying = false;
                m_currentVideoId = -1;
                m_videoPlayer = null;
                if (m_jukeboxWasPlayingAtVideoStart)
                {
                    m_jukeboxWasPlayingAtVideoStart = false;
                    m_mediaJukebox.resume();
                }
            }
        }
    }
}
