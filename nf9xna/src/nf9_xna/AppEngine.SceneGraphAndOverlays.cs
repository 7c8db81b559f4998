using Microsoft.Xna.Framework;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using dravonix;
using midp;
using m3g;
using nf9_xna;

#if WINDOWS
using System.Media;
using Microsoft.Xna.Framework.Storage;
#endif

#if XBOX || SILVERLIGHT || PHONE || WINDOWS_PHONE
using Microsoft.Xna.Framework.GamerServices;
#endif

namespace nf9_xna
{
    public partial class AppEngine : Canvas
    {
        public static void helperApplyFog(Node node, Fog fog)
        {
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);
            if (mesh != null)
            {
                for (int submeshIdx = 0; submeshIdx < mesh.getSubmeshCount(); submeshIdx++)
                {
                    Appearance app = mesh.getAppearance(submeshIdx);
                    if (app != null)
                    {
                        CompositingMode cm = (CompositingMode)app.getCompositingMode();
                        if (cm == null || cm.getBlending() != CompositingMode.ALPHA_ADD)
                        {
                            app.setFog(fog);
                        }
                    }
                }
            }
            else if (group != null)
            {
                int childNum = group.getChildCount();
                for (int childIndex = 0; childIndex < childNum; childIndex++)
                {
                    helperApplyFog(group.getChild(childIndex), fog);
                }
            }
        }


		private static float[] cachedMat = new float[16];
		private static Transform cachedReflection = new Transform();
        public static void helperTransformHemisphereMap(Texture2D hemisphereTexture, Transform cameraTrans)
		{
			cachedReflection.set(cameraTrans);
			cachedReflection.postScale(0.5f, 0.5f, 0.5f);
			cachedReflection.get(ref cachedMat);
			cachedMat[4] = cachedMat[8];
			cachedMat[5] = cachedMat[9];
			cachedMat[6] = cachedMat[10];
			cachedMat[8] = cachedMat[9] = cachedMat[10] = 0.0f;
			cachedMat[3] = 0.5f;
			cachedMat[7] = 0.5f;
			cachedMat[11] = 0.0f;
			cachedReflection.set(cachedMat);
			hemisphereTexture.setTransform(ref cachedReflection);
		}
        public static void helperApplyHemisphereMappedTexture(Node node, Texture2D refmap)
        {
            if (node == null) return;
            Appearance appearance;
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);
            if (mesh != null)
            {
                 
                appearance = mesh.getAppearance(0);
                appearance.setTexture(1, refmap);

                VertexBuffer vb = mesh.getVertexBuffer();
                VertexArray normals = vb.getNormals();
                int type = normals.getComponentType();
                if (type != 1) return;


                float[] bias = { 1.0f / 255.0f, 1.0f / 255.0f, 1.0f / 255.0f };
                vb.setTexCoords(1, normals, 2.0f / 255.0f, bias);

                
            }
            else if (group != null)
            {
                int childNum = group.getChildCount();

                for (int childIndex = 0; childIndex < childNum; childIndex++)
                {
                    Node child = group.getChild(childIndex);
                    helperApplyHemisphereMappedTexture(child, refmap);
                }
            }
        }

        public static void helperApplyTexture(Node node, Image2D image)
        {
            Texture2D texture = null;
            if (image != null)
            {
                texture = new Texture2D(image);

                texture.setBlending(Texture2D.FUNC_MODULATE);
                texture.setFiltering(Texture2D.FILTER_NEAREST, Texture2D.FILTER_LINEAR);
            }
            helperApplyTexture(node, texture);
        }

        public static void helperApplyTexture(Node node, Texture2D texture)
        {
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);
            if (mesh != null)
            {
                Appearance app = mesh.getAppearance(0);
                if (app == null && texture != null)
                {
                    app = new Appearance();
                    mesh.setAppearance(0, app);
                }
                if (app != null)
                    app.setTexture(0, texture);
            }
            else if (group != null)
            {
                int children = group.getChildCount();
                for (int i = 0; i < children; i++)
                {
                    helperApplyTexture(group.getChild(i), texture);
                }
            }
        }

        public static void helperApplyTextureSet(Node node, Image2D texture)
        {
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);
            if (mesh != null)
            {
                Appearance app = mesh.getAppearance(0);
                if (app == null && texture != null)
                {
                    app = new Appearance();
                    mesh.setAppearance(0, app);
                }
                if (app != null)
                    app.setTexture(0, texture);
            }
            else if (group != null)
            {
                int children = group.getChildCount();
                for (int i = 0; i < children; i++)
                {
                    helperApplyTextureSet(group.getChild(i), texture);
                }
            }
        }

        //NOTE: PASSING THE OFFSET INSTEAD OF SETTING IT DIRECTLY
        public static void helperAdjustTextureCoords(Node node, float yOffset)
        {
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);
            if (mesh != null)
            {
                mesh.getVertexBuffer().setTexCoordTranslation(0, yOffset, 0);
            }
            else if (group != null)
            {
                int children = group.getChildCount();
                for (int i = 0; i < children; i++)
                {
                    helperAdjustTextureCoords(group.getChild(i), yOffset);
                }
            }
        }

        public static void helperCommitMesh(Node node)
        {
            if (node == null) return;
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);
            if (mesh != null)
            {
                mesh.commit();
            }
            else if (group != null)
            {
                int children = group.getChildCount();
                for (int i = 0; i < children; i++)
                {
                    helperCommitMesh(group.getChild(i));
                }
            }
        }

        public static int MAX_FRAMETIME = 100;
        public static AppEngine AppEngine_instance = null;
        private static string SPACE_STRING = " ";

        public Image2D helperGetTexture(Node node)
        {
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);

            if (mesh != null)
            {
                Appearance app = mesh.getAppearance(0);
                if (app != null)
                {
                    Texture2D tex = app.getTexture(0);
                    if (tex != null)
                    {
                        return tex.getImage();
                    }
                }
            }
            else if (group != null)
            {
                int children = group.getChildCount();
                for (int i = 0; i < children; i++)
                {
                    Image2D img = helperGetTexture(group.getChild(i));
                    if (img != null)
                    {
                        return img;
                    }
                }
            }
            return null;
        }

        public void initAppearanceLibrary()
        {
            Object3D[] loadedApps = m_resourceManager.loadM3GFile(6);
            int numCars = getNumCars();
            int numLoaded = loadedApps.Length;
            int librarySize = numLoaded + (numCars - 1) * APPS_PER_CAR;
            m_appLibrary = new m3g.Appearance[librarySize];
            for (int i = 0; i < numLoaded; i++)
            {
                Appearance app = (Appearance)loadedApps[i];
                m_appLibrary[i] = app;
            }
            for (int i = 1; i < numCars; i++)
            {
                int firstCarApps = 29;
                int carApps = firstCarApps + i * APPS_PER_CAR;
                for (int j = 0; j < APPS_PER_CAR; j++)
                {
                    Appearance app = (Appearance)m_appLibrary[firstCarApps + j].duplicate();
                    m_appLibrary[carApps + j] = app;
                }
            }
        }


        public void flushAppearanceLibrary()
        {
            for (int i = 0; i < m_appLibrary.Length; i++)
            {
                Appearance app = m_appLibrary[i];
                app.setTexture(0, (Texture2D)null);
                app.setTexture(1, (Texture2D)null);
            }
        }

        

        public static void helperApplyAppearance(Node node, int libIndex)
        {
            helperApplyAppearance(node, AppEngine.getCanvas().m_appLibrary[libIndex]);
        }

        public static void helperApplyCarAppearance(Node node, int libIndex, int carIndex)
        {

            int index = libIndex;

            if (libIndex != 21 && libIndex != 22
                && libIndex != 18 && libIndex != 19 && libIndex != 20
                && libIndex != 21 && libIndex != 22 && libIndex != 23
                && libIndex != 24)
            {
                index += carIndex * APPS_PER_CAR;
            }

            helperApplyAppearance(node, AppEngine.getCanvas().m_appLibrary[index]);
        }
            

        public static void helperApplyUniqueAppearance(Node node, int libIndex)
        {
            Appearance uniqueApp = (Appearance)AppEngine.getCanvas().m_appLibrary[libIndex].duplicate();
            helperApplyAppearance(node, uniqueApp);
        }

        public static void helperApplyObjectAppearance(Node node)
        {
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);

            Appearance[] appLibrary = AppEngine.getCanvas().m_appLibrary;

            if (mesh != null)
            {
                int replaceApp = -1;

                Appearance primApp = mesh.getAppearance(0);
                CompositingMode primCM = (primApp != null) ? (CompositingMode)primApp.getCompositingMode() : null;

                int primBlend = (primCM == null) ? CompositingMode.REPLACE : primCM.getBlending();

                if (primBlend == CompositingMode.ALPHA_ADD)
                {
                    replaceApp = 16;
                }
                else if (primBlend == CompositingMode.ALPHA)
                {
                    replaceApp = 17;
                }
                else if (primBlend == CompositingMode.REPLACE)
                {
                    replaceApp = 15;
                }

                if (replaceApp != -1)
                {
                    Texture2D primTex = (primApp != null) ? primApp.getTexture(0) : null;
                    appLibrary[replaceApp].setTexture(0, primTex);

                    mesh.setAppearance(0, appLibrary[replaceApp]);
                }
            }
            else if (group != null)
            {
                int childNum = group.getChildCount();
                for (int childIndex = 0; childIndex < childNum; childIndex++)
                {
                    helperApplyObjectAppearance(group.getChild(childIndex));
                }
            }
        }

        public static void helperApplyAppearance(Node node, Appearance app)
        {
            
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);
            if (mesh != null)
            {
                Appearance orgApp = mesh.getAppearance(0);
                if(orgApp != null) {
                    Texture2D orgTex = orgApp.getTexture(0);
                    app.setTexture(0, orgTex);
                }
                mesh.setAppearance(0, app);
            }
            else if (group != null)
            {
                int childNum = group.getChildCount();
                for (int childIndex = 0; childIndex < childNum; childIndex++)
                {
                    helperApplyAppearance(group.getChild(childIndex), app);
                }
            }
        }

        public static Node helperOrphan(Node child)
        {
            if (child != null && child.getParent() != null)
            {
                Group group = (Group)child.getParent();
                if (group != null)
                {
                    group.removeChild(child);
                }
            }
            return child;
        }

        public void helperDisplayTree(Object3D obj, string tag)
        {
            helperDisplayTree(obj, tag, new Node[0]);
        }
        
        public void helperDisplayTree(Object3D obj, string tag, Node[] carNodes)
        {
            if (obj == null)
            {
                midp.System.println(tag + "null");
                return;
            }

            Appearance app = Appearance.m3g_cast(obj);
            Mesh mesh = Mesh.m3g_cast(obj);
            Group group = Group.m3g_cast(obj);
            Texture2D tex = Texture2D.m3g_cast(obj);
            Image2D image = Image2D.m3g_cast(obj);
            VertexBuffer vbuff = VertexBuffer.m3g_cast(obj);

            int whichCarNode = -1;
            int carIndex;
            for (carIndex = 0; carIndex < carNodes.Length; carIndex++)
            {
                if (carNodes[carIndex] == obj)
                {
                    whichCarNode = carIndex;
                    break;
                }
            }

            if (tex != null)
            {
                string blend = (tex == null) ? "" : ", blending=" + tex.getBlending();
                midp.System.println(tag + "Texture ptr=" + tex + blend + ", refcount=");

                if (tex != null)
                {
                    helperDisplayTree(tex.getImage(), tag + "--> image: ", carNodes);
                }
            }
            else if (image != null)
            {
                midp.System.println(tag + "Image ptr=" + image + ", refcount=");
            }
            else if (app != null)
            {
                int libraryIndex = -1;
                
                for (int appIdx = 0; appIdx < AppEngine.getCanvas().m_appLibrary.Length; appIdx++)
                {
                    if (app == AppEngine.getCanvas().m_appLibrary[appIdx])
                    {
                        libraryIndex = appIdx;
                        break;
                    }
                }

                helperDisplayTree(app.getTexture(0), tag + "--> tex0: ", carNodes);
                helperDisplayTree(app.getTexture(1), tag + "--> tex1: ", carNodes);
            }
            else if (vbuff != null)
            {

                midp.System.println(tag + "VertexBuffer color=" + Integer.toHexString(vbuff.getDefaultColor()));
            }
            else if (mesh != null)
            {
                midp.System.println(tag + "Mesh: " + mesh.getUserID() + ((mesh.isMutable()) ? ", mutable" : ((whichCarNode != -1) ? ", carNode:" + whichCarNode : "")));
                helperDisplayTree(mesh.getAppearance(0), tag + "--> ", carNodes);
                helperDisplayTree(mesh.getVertexBuffer(), tag + "--> ", carNodes);
            }
            else if (group != null)
            {
                midp.System.println(tag + "Group: " + group.getUserID() + ((whichCarNode != -1) ? ", carNode:" + whichCarNode : ""));
                int childNum = group.getChildCount();
                for (int childIndex = 0; childIndex < childNum; childIndex++)
                {
                    Node child = group.getChild(childIndex);
                    helperDisplayTree(child, tag + "  ", carNodes);
                }
            }
        }

        private enum CarMenuState
        {
            CAR_MENU_IDLE,
            CAR_MENU_FADE_IN,
            CAR_MENU_FADE_OUT,
            CAR_MENU_FLASH,
            CAR_MENU_FLASH_THEN_CLEAR,
            CAR_MENU_IDLE_PRESSED,
            CAR_MENU_SLIDE_PRESSED,
            CAR_MENU_SLIDE_RELEASED
        }

        public enum IconMenuState
        {
            ICON_MENU_NONE,
            ICON_MENU_IDLE,
            ICON_MENU_TRANS_IN,
            ICON_MENU_TRANS_OUT,
            ICON_MENU_FLASH,
            ICON_MENU_PRESSED_ON,
            ICON_MENU_PRESSED_OFF
        }

        public enum WindowState
        {
            WINDOW_STATE_NONE,
            WINDOW_STATE_IDLE,
            WINDOW_STATE_TRANS_IN,
            WINDOW_STATE_TRANS_OUT,
            WINDOW_STATE_SMS_START,
            WINDOW_STATE_SMS_PLAYING,
            WINDOW_STATE_SMS_END,
            WINDOW_STATE_BUTTON_FLASHING
        }

        

        internal void setFullScreenMode(bool p)
        {
            midp.System.println("AppEngine.setFullScreenMode() is not implemented");
        }

        //////////////////////////////////////
        // Fixed-point scene graph helpers
        //////////////////////////////////////
        public static void setTranslationx(Node node, int txF, int tyF, int tzF)
        {
            node.setTranslationx(txF, tyF, tzF);
        }

        public static void setScalex(Node node, int scaleF)
        {
            node.setScalex(scaleF, scaleF, scaleF);
        }

        public static void setScalex(Node node, int sxF, int syF, int szF)
        {
            node.setScalex(sxF, syF, szF);
        }

        /// <summary>
        /// Scales the node evenly; a node the model does not have (null) is skipped.
        /// </summary>
        public static void setScaleSafex(Node node, int scaleF)
        {
            if (node != null)
            {
                setScalex(node, scaleF);
            }
        }

        public static void setScaleSafeByJSR184_CAR_SCALE(Node node)
        {
            setScaleSafex(node, GlobalConstants.JSR184_CAR_SCALE);
        }

        public static void setOrientationx(Node node, int angleF, int axF, int ayF, int azF)
        {
            node.setOrientationx(angleF, axF, ayF, azF);
        }

        public static void postRotatex(Transform transform, int angleF, int axF, int ayF, int azF)
        {
            transform.postRotatex(angleF, axF, ayF, azF);
        }

        public static void postScalex(Transform transform, int sxF, int syF, int szF)
        {
            transform.postScalex(sxF, syF, szF);
        }

        public static void setPerspectivex(Camera camera, int fovyF, int aspectF, int nearF, int farF)
        {
            const float f16 = 1.0f / 65536.0f;
            camera.setPerspective(fovyF * f16, aspectF * f16, nearF * f16, farF * f16);
        }

        /// <summary>
        /// Transforms the 16.16 vector (x, y, z, w) in place.
        /// </summary>
        public static void transformx(Transform transform, int[] vectorF)
        {
            float[] v = getCanvas().s_tempFloat4;
            for (int i = 0; i < 4; i++)
            {
                v[i] = vectorF[i] / 65536.0f;
            }
            transform.transform(ref v);
            for (int i = 0; i < 4; i++)
            {
                vectorF[i] = (int)(v[i] * 65536.0f);
            }
        }

        /// <summary>
        /// Carries the 16.16 point in result from the space of node into that of target.
        /// </summary>
        public static void getTransformedPointx(Node node, Node target, ref int[] result)
        {
            Transform t = getCanvas().s_tempTransform;
            node.getTransformTo(target, t);
            transformx(t, result);
        }

        public static void helperApplyAlphax(Node node, int alphaF)
        {
            node.setAlphaFactorx(alphaF);
        }

        /// <summary>
        /// Gives every mesh under node the colour (ARGB) as its vertex colour.
        /// </summary>
        public static void helperApplyColor(Node node, int color)
        {
            Mesh mesh = Mesh.m3g_cast(node);
            Group group = Group.m3g_cast(node);
            if (mesh != null)
            {
                mesh.getVertexBuffer().setDefaultColor(color);
            }
            else if (group != null)
            {
                for (int i = 0; i < group.getChildCount(); i++)
                {
                    helperApplyColor(group.getChild(i), color);
                }
            }
        }

        //////////////////////////////////////
        // Soft keys
        //////////////////////////////////////

        // Soft key command IDs are bits: 1 back, 2 next, 4 home, 8 purchase/select, 16 leaderboards.
        // Bit n shows the backing and button meshes MESH_SOFTKEY_BACK_BACKING + 4n and the one after.
        private const int NUM_SOFTKEYS = 5;

        /// <summary>
        /// Shows the soft keys of both command sets; 0 hides them.
        /// </summary>
        public void setSoftKeys(int rightState, int leftState)
        {
            s_rightCommandID = rightState;
            s_leftCommandID = leftState;
            QuadEffectManager em = m_quadEffectManager;
            em.loadQuads(QuadEffectManager.GROUP_SOFTKEYS);
            int shown = rightState | leftState | smsKeys();
            for (int i = 0; i < NUM_SOFTKEYS; i++)
            {
                bool visible = (shown & (1 << i)) != 0;
                em.setMeshVisible(QuadEffectManager.MESH_SOFTKEY_BACK_BACKING + 4 * i, visible);
                em.setMeshVisible(QuadEffectManager.MESH_SOFTKEY_BACK + 4 * i, visible);
            }
        }

        /// <summary>
        /// An open SMS window has a next key (2) of its own.
        /// </summary>
        private int smsKeys()
        {
            return s_smsKeysActive && isWindowEnabled() ? 2 : 0;
        }

        /// <summary>
        /// The command IDs of the shown soft keys under (x, y), 0 if none.
        /// </summary>
        public int getSoftKeyCommandIDAt(int x, int y)
        {
            int shown = s_rightCommandID | s_leftCommandID | smsKeys();
            int ids = 0;
            for (int i = 0; i < NUM_SOFTKEYS; i++)
            {
                if ((shown & (1 << i)) != 0 && m_quadEffectManager.isPointWithinMesh(QuadEffectManager.MESH_SOFTKEY_BACK_BACKING + 4 * i, x, y))
                {
                    ids |= 1 << i;
                }
            }
            return ids;
        }

        //////////////////////////////////////
        // Title
        //////////////////////////////////////

        // String 176 is the empty string: a title of 176 shows the logo instead of text.
        private const int NO_STRING = IStringConstants.STRING_NULL;

        public void initTitle(int titleId, int subTitleId)
        {
            QuadEffectManager em = m_quadEffectManager;
            m_titleMainStringId = titleId;
            m_titleSubStringId = subTitleId;
            em.loadQuads(QuadEffectManager.GROUP_TITLE);
            em.loadQuads(QuadEffectManager.GROUP_TITLE_LOGO);
            em.setGroupVisible(QuadEffectManager.GROUP_TITLE, titleId != NO_STRING);
            em.setGroupVisible(QuadEffectManager.GROUP_TITLE_LOGO, titleId == NO_STRING);
            em.setMeshVisible(QuadEffectManager.MESH_TITLE_BACKING_WITH_SUB, subTitleId != NO_STRING);
            em.setMeshVisible(QuadEffectManager.MESH_TITLE_BACKING_NO_SUB_TOP, subTitleId == NO_STRING);
            em.setMeshVisible(QuadEffectManager.MESH_TITLE_BACKING_NO_SUB_BOTTOM, subTitleId == NO_STRING);
            em.playAnim(QuadEffectManager.ANIM_TITLE_TRANS_IN, 0);
        }

        public void clearTitle()
        {
            m_titleMainStringId = NO_STRING;
            m_titleSubStringId = NO_STRING;
            m_quadEffectManager.setGroupVisible(QuadEffectManager.GROUP_TITLE, false);
            m_quadEffectManager.setGroupVisible(QuadEffectManager.GROUP_TITLE_LOGO, false);
        }

        public bool titleVisible()
        {
            return m_quadEffectManager.getGroupVisible(QuadEffectManager.GROUP_TITLE)
                || m_quadEffectManager.getGroupVisible(QuadEffectManager.GROUP_TITLE_LOGO);
        }

        public void updateTitle(int timeStep)
        {
            if (titleVisible())
            {
                m_quadEffectManager.updateAnim(QuadEffectManager.ANIM_TITLE_TRANS_IN, timeStep);
            }
        }

        /// <summary>
        /// Draws the title text over its backing; called between the scene's Begin and End.
        /// </summary>
        public void renderTitle(Graphics g)
        {
            if (m_titleMainStringId == NO_STRING || !titleVisible())
            {
                return;
            }
            int y = MENU_TITLE_TOP_MARGIN;
            drawString(g, m_titleMainStringId, FONT_MENU_TITLE, MENU_TITLE_LEFT_MARGIN, y, 9);
            if (m_titleSubStringId != NO_STRING)
            {
                y += getLineHeight(FONT_MENU_TITLE) + MENU_TITLE_BOTTOM_MARGIN;
                drawString(g, m_titleSubStringId, FONT_SUB_TITLE, MENU_TITLE_LEFT_MARGIN, y, 9);
            }
        }

        //////////////////////////////////////
        // Windows
        //////////////////////////////////////

        private const int WINDOW_TRANS_TIME = 200;
        private const int WINDOW_FLASH_TIME = 300;
        private int m_windowParams;
        private int m_windowTime;

        public void initWindowConfirm(int promptId, int x, int y)
        {
            initWindow(promptId, WINDOW_PARAM_WRAP_STRING | WINDOW_PARAM_BUTTON_YES | WINDOW_PARAM_BUTTON_NO | WINDOW_PARAM_FADE_BG, x, y);
        }

        /// <summary>
        /// The same yes/no window as initWindowConfirm; the scene reads a yes as declining.
        /// </summary>
        public void initWindowDecline(int promptId, int x, int y)
        {
            initWindow(promptId, WINDOW_PARAM_WRAP_STRING | WINDOW_PARAM_BUTTON_YES | WINDOW_PARAM_BUTTON_NO | WINDOW_PARAM_FADE_BG, x, y);
        }

        public void initWindowMessageBox(int promptId)
        {
            initWindow(promptId, WINDOW_PARAM_WRAP_STRING | WINDOW_PARAM_BUTTON_YES | WINDOW_PARAM_FADE_BG,
                WINDOW_TEXT_SIDE_MARGIN, getHeight() >> 2);
        }

        /// <summary>
        /// An SMS: the text window of stringId with its own next soft key while it is open.
        /// </summary>
        public void initWindowSms(int stringId)
        {
            initWindowMultiPageText(stringId, NO_STRING, NO_STRING);
            s_smsKeysActive = true;
        }

        /// <summary>
        /// A text window paged by nextPage: the strings are shown one after the other, 176 for
        /// none.
        /// </summary>
        public void initWindowMultiPageText(int stringId, int secondId, int thirdId)
        {
            SDKStringIM text = new SDKStringIM();
            int[] ids = { stringId, secondId, thirdId };
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] != NO_STRING)
                {
                    if (text.length() != 0)
                    {
                        text.append("|");
                    }
                    text.append(getString(ids[i]));
                }
            }
            initWindow(-1, WINDOW_PARAM_MULTI_PAGE | WINDOW_PARAM_PAGE_NUM, WINDOW_TEXT_SIDE_MARGIN, WINDOW_TEXT_TOP_MARGIN + SOFTKEYBAR_HEIGHT);
            SDKUtils.setFont(s_fonts[FONT_CONFIRM]);
            s_wrapString = text;
            SDKUtils.wrapString(ref s_wrapString, ref s_wrapOffsets, m_windowTextWidth, MENU_INNER_WIDTH);
            m_windowNumPages = midp.Math.max(1, (s_wrapOffsets[0] + m_windowNumLinesPerPage - 1) / m_windowNumLinesPerPage);
        }

        private void initWindow(int promptId, int windowParams, int x, int y)
        {
            QuadEffectManager em = m_quadEffectManager;
            s_smsKeysActive = false;
            m_windowParams = windowParams;
            m_windowTextX = x;
            m_windowTextY = y;
            m_windowTextWidth = getWidth() - 2 * x;
            m_windowTextHeight = getHeight() - y - WINDOW_BOTTOM_MARGIN - SOFTKEYBAR_HEIGHT;
            m_windowNumLinesPerPage = midp.Math.max(1, m_windowTextHeight / getLineHeight(FONT_CONFIRM));
            m_windowCurPage = 0;
            m_windowNumPages = 1;
            m_windowButton = WINDOW_BUTTON_NONE;
            if (promptId >= 0)
            {
                wrapString(promptId, FONT_CONFIRM, m_windowTextWidth);
            }
            em.loadQuads(QuadEffectManager.GROUP_WINDOW);
            em.setGroupVisible(QuadEffectManager.GROUP_WINDOW, true);
            em.setGroupVisible(QuadEffectManager.GROUP_WINDOW_BUTTON_POSITIVE, (windowParams & WINDOW_PARAM_BUTTON_YES) != 0);
            em.setGroupVisible(QuadEffectManager.GROUP_WINDOW_BUTTON_NEGATIVE, (windowParams & WINDOW_PARAM_BUTTON_NO) != 0);
            em.setMeshVisible(QuadEffectManager.MESH_WINDOW_FADE, (windowParams & WINDOW_PARAM_FADE_BG) != 0);
            em.setMeshVisible(QuadEffectManager.MESH_WINDOW_ICON_PADLOCK, (windowParams & WINDOW_PARAM_PADLOCK) != 0);
            em.playAnim(QuadEffectManager.ANIM_WINDOW_FADE_IN, 0);
            setWindowState(WindowState.WINDOW_STATE_TRANS_IN);
        }

        private void setWindowState(WindowState state)
        {
            m_windowState = state;
            m_windowTime = 0;
        }

        public void updateWindow(int timeStep)
        {
            m_windowTime += timeStep;
            switch (m_windowState)
            {
                case WindowState.WINDOW_STATE_TRANS_IN:
                    m_quadEffectManager.updateAnim(QuadEffectManager.ANIM_WINDOW_FADE_IN, timeStep);
                    if (m_windowTime >= WINDOW_TRANS_TIME)
                    {
                        setWindowState(WindowState.WINDOW_STATE_IDLE);
                    }
                    break;
                case WindowState.WINDOW_STATE_BUTTON_FLASHING:
                    if (m_windowTime >= WINDOW_FLASH_TIME)
                    {
                        setWindowState(WindowState.WINDOW_STATE_TRANS_OUT);
                    }
                    break;
                case WindowState.WINDOW_STATE_TRANS_OUT:
                    if (m_windowTime >= WINDOW_TRANS_TIME)
                    {
                        clearWindow(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Closes the window at once; the button pressed stays readable unless clearButton.
        /// </summary>
        public void clearWindow(bool clearButton)
        {
            QuadEffectManager em = m_quadEffectManager;
            em.setGroupVisible(QuadEffectManager.GROUP_WINDOW, false);
            em.setGroupVisible(QuadEffectManager.GROUP_WINDOW_BUTTON_POSITIVE, false);
            em.setGroupVisible(QuadEffectManager.GROUP_WINDOW_BUTTON_NEGATIVE, false);
            setWindowState(WindowState.WINDOW_STATE_NONE);
            if (clearButton)
            {
                m_windowButton = WINDOW_BUTTON_NONE;
            }
        }

        public bool isWindowEnabled() { return m_windowState != WindowState.WINDOW_STATE_NONE; }
        public int getWindowState() { return (int)m_windowState; }
        public int getWindowButtonPressed() { return m_windowButton; }
        public void clearWindowButtonPressed() { m_windowButton = WINDOW_BUTTON_NONE; }
        public bool transitioningOut() { return m_windowState == WindowState.WINDOW_STATE_TRANS_OUT; }

        private void pressWindowButton(int button)
        {
            m_windowButton = button;
            m_quadEffectManager.playAnim(button == WINDOW_BUTTON_YES ? QuadEffectManager.ANIM_WINDOW_POSITIVE_FLASH : QuadEffectManager.ANIM_WINDOW_NEGATIVE_FLASH, 0);
            setWindowState(WindowState.WINDOW_STATE_BUTTON_FLASHING);
        }

        public void windowPointerReleased(int x, int y)
        {
            if (m_windowState != WindowState.WINDOW_STATE_IDLE)
            {
                return;
            }
            QuadEffectManager em = m_quadEffectManager;
            if ((m_windowParams & WINDOW_PARAM_BUTTON_YES) != 0 && em.isPointWithinMesh(QuadEffectManager.MESH_WINDOW_BUTTON_POSITIVE, x, y))
            {
                pressWindowButton(WINDOW_BUTTON_YES);
            }
            else if ((m_windowParams & WINDOW_PARAM_BUTTON_NO) != 0 && em.isPointWithinMesh(QuadEffectManager.MESH_WINDOW_BUTTON_NEGATIVE, x, y))
            {
                pressWindowButton(WINDOW_BUTTON_NO);
            }
            else if ((m_windowParams & WINDOW_PARAM_MULTI_PAGE) != 0 && em.isPointWithinMesh(QuadEffectManager.MESH_WINDOW_BACKING, x, y))
            {
                nextPage();
            }
        }

        /// <summary>
        /// Back answers no where the window has a no button, otherwise it takes the only button.
        /// </summary>
        public void confirmBackPressed()
        {
            if (m_windowState == WindowState.WINDOW_STATE_IDLE)
            {
                pressWindowButton((m_windowParams & WINDOW_PARAM_BUTTON_NO) != 0 ? WINDOW_BUTTON_NO : WINDOW_BUTTON_YES);
            }
        }

        /// <summary>
        /// Turns the page; past the last page the window closes.
        /// </summary>
        public void nextPage()
        {
            if (m_windowCurPage + 1 < m_windowNumPages)
            {
                m_windowCurPage++;
            }
            else if (isWindowEnabled())
            {
                setWindowState(WindowState.WINDOW_STATE_TRANS_OUT);
            }
        }

        public void renderWindow(Graphics g)
        {
            if (m_windowState == WindowState.WINDOW_STATE_NONE)
            {
                return;
            }
            g.Begin();
            int startLine = m_windowCurPage * m_windowNumLinesPerPage;
            drawPartWrappedString(g, FONT_CONFIRM, getHalfWidth(), m_windowTextY, 10, startLine, m_windowNumLinesPerPage);
            if ((m_windowParams & WINDOW_PARAM_PAGE_NUM) != 0 && m_windowNumPages > 1)
            {
                intToSDKString(m_windowCurPage + 1, false, m_windowCurPageString);
                intToSDKString(m_windowNumPages, false, m_windowNumPageString);
                m_windowCurPageString.append("/");
                m_windowCurPageString.append(m_windowNumPageString);
                drawString(g, m_windowCurPageString, FONT_HELPABOUT_PAGE_LABEL, getHalfWidth(),
                    getHeight() - SOFTKEYBAR_HEIGHT - WINDOW_PAGE_LABEL_PADDING, 10);
            }
            g.End();
        }

        //////////////////////////////////////
        // Icon menu
        //////////////////////////////////////

        private const int ICON_MENU_TRANS_TIME = 300;
        private int[] m_iconMenuIcons;
        private int m_iconMenuY;
        private int m_iconMenuPressedIndex = -1;
        private int m_iconMenuTime;

        /// <summary>
        /// Lays out one button per menu item along y, each showing its icon texture.
        /// </summary>
        public void initIconMenu(ref short[] menu, ref int[] icons, int y)
        {
            QuadEffectManager em = m_quadEffectManager;
            m_iconMenu = menu;
            m_iconMenuIcons = icons;
            m_iconMenuY = y;
            m_iconMenuPressedIndex = -1;
            em.loadQuads(QuadEffectManager.GROUP_ICON_MENU);
            em.setGroupVisible(QuadEffectManager.GROUP_ICON_MENU, true);
            int n = menuGetLength(menu);
            // The strip runs from the back soft key, the one key an icon menu shows, to the right edge.
            int left = em.getMeshRight(QuadEffectManager.MESH_SOFTKEY_BACK_BACKING);
            for (int i = 0; i < ICON_MENU_MAX_ITEMS; i++)
            {
                em.loadQuads(ICON_MENU_BUTTON_GROUPS[i]);
                em.setGroupVisible(ICON_MENU_BUTTON_GROUPS[i], i < n);
                if (i < n)
                {
                    em.setMeshTexture(ICON_MENU_ICON_MESHES[i], icons[i]);
                    int x = left + ((getWidth() - left) * (2 * i + 1)) / (2 * n);
                    em.setGroupPosition(ICON_MENU_BUTTON_GROUPS[i], x << 16, y << 16, 18);
                    if (ICON_MENU_SLIDE_ON_ANIMS[i] != -1)
                    {
                        em.playAnim(ICON_MENU_SLIDE_ON_ANIMS[i], 0);
                    }
                }
            }
            em.playAnim(QuadEffectManager.ANIM_ICON_MENU_TRANS_IN, 0);
            m_iconMenuState = IconMenuState.ICON_MENU_TRANS_IN;
            m_iconMenuTime = 0;
        }

        public void clearIconMenu(bool animate)
        {
            if (m_iconMenuState == IconMenuState.ICON_MENU_NONE)
            {
                return;
            }
            if (animate)
            {
                for (int i = 0; i < menuGetLength(m_iconMenu) && i < ICON_MENU_MAX_ITEMS; i++)
                {
                    if (ICON_MENU_SLIDE_OFF_ANIMS[i] != -1)
                    {
                        m_quadEffectManager.playAnim(ICON_MENU_SLIDE_OFF_ANIMS[i], 0);
                    }
                }
                m_iconMenuState = IconMenuState.ICON_MENU_TRANS_OUT;
                m_iconMenuTime = 0;
            }
            else
            {
                hideIconMenu();
            }
        }

        private void hideIconMenu()
        {
            m_quadEffectManager.setGroupVisible(QuadEffectManager.GROUP_ICON_MENU, false);
            for (int i = 0; i < ICON_MENU_MAX_ITEMS; i++)
            {
                m_quadEffectManager.setGroupVisible(ICON_MENU_BUTTON_GROUPS[i], false);
            }
            m_iconMenuState = IconMenuState.ICON_MENU_NONE;
            m_iconMenuDragPointer = -1;
        }

        private int iconMenuIndexAt(int x, int y)
        {
            for (int i = 0; i < menuGetLength(m_iconMenu) && i < ICON_MENU_MAX_ITEMS; i++)
            {
                if (m_quadEffectManager.isPointWithinMesh(ICON_MENU_BUTTON_MESHES[i], x, y))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Follows the pointer over the icon buttons between its press and the scene's
        /// iconMenuReleased: a press on a button selects it (PRESSED_ON), leaving it turns to
        /// PRESSED_OFF.
        /// </summary>
        private void iconMenuPointer(int message, int x, int y, int pointerNum)
        {
            if (m_iconMenuState == IconMenuState.ICON_MENU_IDLE && message == 1)
            {
                int index = iconMenuIndexAt(x, y);
                if (index != -1)
                {
                    m_iconMenuPressedIndex = index;
                    m_iconMenuDragPointer = pointerNum;
                    menuSetSelection(m_iconMenu, (short)index);
                    m_iconMenuState = IconMenuState.ICON_MENU_PRESSED_ON;
                }
            }
            else if (isIconMenuDragging() && message == 3 && pointerNum == m_iconMenuDragPointer)
            {
                m_iconMenuState = (iconMenuIndexAt(x, y) == m_iconMenuPressedIndex) ? IconMenuState.ICON_MENU_PRESSED_ON : IconMenuState.ICON_MENU_PRESSED_OFF;
            }
        }

        /// <summary>
        /// A release on the pressed button flashes it; after the flash the menu hands the scene a
        /// fire key for the selected item.
        /// </summary>
        public void iconMenuReleased(int x, int y, int pointerNum)
        {
            if (pointerNum != m_iconMenuDragPointer)
            {
                return;
            }
            m_iconMenuDragPointer = -1;
            if (iconMenuIndexAt(x, y) == m_iconMenuPressedIndex)
            {
                m_iconMenuState = IconMenuState.ICON_MENU_FLASH;
                m_iconMenuTime = 0;
            }
            else
            {
                m_iconMenuState = IconMenuState.ICON_MENU_IDLE;
            }
        }

        private void updateIconMenu(int timeStep)
        {
            m_iconMenuTime += timeStep;
            switch (m_iconMenuState)
            {
                case IconMenuState.ICON_MENU_TRANS_IN:
                    m_quadEffectManager.updateAnim(QuadEffectManager.ANIM_ICON_MENU_TRANS_IN, timeStep);
                    if (m_iconMenuTime >= ICON_MENU_TRANS_TIME)
                    {
                        m_iconMenuState = IconMenuState.ICON_MENU_IDLE;
                    }
                    break;
                case IconMenuState.ICON_MENU_TRANS_OUT:
                    if (m_iconMenuTime >= ICON_MENU_TRANS_TIME)
                    {
                        hideIconMenu();
                    }
                    break;
                case IconMenuState.ICON_MENU_FLASH:
                    if (m_iconMenuTime >= ICON_MENU_TRANS_TIME)
                    {
                        m_iconMenuState = IconMenuState.ICON_MENU_IDLE;
                        m_mutex.@lock();
                        if (s_keyBufferIndex < KEY_BUFFER_LENGTH)
                        {
                            s_keyBuffer[s_keyBufferIndex++] = KEY_FIRE;
                        }
                        m_mutex.unlock();
                    }
                    break;
            }
        }

        /// <summary>
        /// The name of the selected item over the button row.
        /// </summary>
        public void renderIconMenu(Graphics g)
        {
            if (m_iconMenuState == IconMenuState.ICON_MENU_NONE || menuGetLength(m_iconMenu) == 0)
            {
                return;
            }
            g.Begin();
            drawString(g, menuGetSelectedItem(m_iconMenu), FONT_MENU_ICON_DESC, getHalfWidth(),
                m_iconMenuY - 2 * getLineHeight(FONT_MENU_ICON_DESC), 10);
            g.End();
        }

        //////////////////////////////////////
        // Car menu
        //////////////////////////////////////

        private const int CAR_MENU_TRANS_TIME = 300;
        private int m_carMenuTime;

        /// <summary>
        /// Shows the car menu (GROUP_CAR_MENU) for a menu of car indices; the select button is
        /// offered for an unlocked car only.
        /// </summary>
        public void initCarMenu(ref short[] menu, bool carUnlocked)
        {
            m_carMenu = menu;
            m_quadEffectManager.loadQuads(QuadEffectManager.GROUP_CAR_MENU);
            m_quadEffectManager.setGroupVisible(QuadEffectManager.GROUP_CAR_MENU, true);
            enableCarSelectButton(carUnlocked);
            setCarMenuState(CarMenuState.CAR_MENU_FADE_IN);
        }

        public void enableCarSelectButton(bool enabled)
        {
            m_carSelectEnabled = enabled;
            m_quadEffectManager.setMeshVisible(QuadEffectManager.MESH_CAR_MENU_SELECT_IDLE, enabled);
            m_quadEffectManager.setMeshVisible(QuadEffectManager.MESH_CAR_MENU_SELECT_SELECTED, false);
        }

        private void setCarMenuState(CarMenuState state)
        {
            m_carMenuState = state;
            m_carMenuTime = 0;
        }

        public void carMenuPressed(int menuX, int menuY, int pointerNum)
        {
            if (!isCarMenuInterruptable())
            {
                return;
            }
            m_carMenuDragPointer = pointerNum;
            m_carMenuDragOriginX = menuX;
            m_carMenuDragOriginY = menuY;
            if (m_carSelectEnabled && m_quadEffectManager.isPointWithinMesh(QuadEffectManager.MESH_CAR_MENU_SELECT_IDLE, menuX, menuY))
            {
                m_quadEffectManager.setMeshVisible(QuadEffectManager.MESH_CAR_MENU_SELECT_SELECTED, true);
                setCarMenuState(CarMenuState.CAR_MENU_IDLE_PRESSED);
            }
        }

        public void carMenuReleased(int menuX, int menuY, int pointerNum)
        {
            if (pointerNum != m_carMenuDragPointer)
            {
                return;
            }
            m_carMenuDragPointer = -1;
            if (m_carMenuState == CarMenuState.CAR_MENU_IDLE_PRESSED)
            {
                m_quadEffectManager.setMeshVisible(QuadEffectManager.MESH_CAR_MENU_SELECT_SELECTED, false);
                setCarMenuState(CarMenuState.CAR_MENU_FLASH);
            }
        }

        /// <summary>
        /// Ends the swipe of that pointer over the car menu.
        /// </summary>
        public void swipeRelease(int x, int y, int pointerNum)
        {
            if (pointerNum == m_swipeAltDragPointNum)
            {
                m_swipeAltDragPointNum = NO_SWIPE_DRAG;
            }
            if (pointerNum != m_swipeDragPointNum)
            {
                return;
            }
            m_swipeDragPointNum = NO_SWIPE_DRAG;
            m_swipeDragPointX = x;
            m_swipeDragPointY = y;
            if (m_carMenuState == CarMenuState.CAR_MENU_SLIDE_PRESSED)
            {
                setCarMenuState(CarMenuState.CAR_MENU_SLIDE_RELEASED);
            }
        }

        /// <summary>
        /// Records the presses and drags that may become a swipe over the car menu.
        /// </summary>
        private void swipePointer(int message, int x, int y, int pointerNum)
        {
            if (message == 1)
            {
                if (m_swipeDragPointNum == NO_SWIPE_DRAG)
                {
                    m_swipeDragPointNum = pointerNum;
                    m_swipePressPointX = m_swipeDragPointX = x;
                    m_swipePressPointY = m_swipeDragPointY = y;
                    m_swipeDragTimer = 0;
                }
                else if (m_swipeAltDragPointNum == NO_SWIPE_DRAG)
                {
                    m_swipeAltDragPointNum = pointerNum;
                }
            }
            else if (message == 3 && pointerNum == m_swipeDragPointNum)
            {
                m_swipeDragPointX = x;
                m_swipeDragPointY = y;
                if (isCarMenuInterruptable() && midp.Math.abs(x - m_swipePressPointX) > DEFAULT_SWIPE_LENGTH)
                {
                    setCarMenuState(CarMenuState.CAR_MENU_SLIDE_PRESSED);
                }
            }
        }

        private void updateCarMenu(int timeStep)
        {
            m_carMenuTime += timeStep;
            m_swipeDragTimer += timeStep;
            switch (m_carMenuState)
            {
                case CarMenuState.CAR_MENU_FADE_IN:
                case CarMenuState.CAR_MENU_FLASH:
                case CarMenuState.CAR_MENU_SLIDE_RELEASED:
                    if (m_carMenuTime >= CAR_MENU_TRANS_TIME)
                    {
                        setCarMenuState(CarMenuState.CAR_MENU_IDLE);
                    }
                    break;
                case CarMenuState.CAR_MENU_FADE_OUT:
                case CarMenuState.CAR_MENU_FLASH_THEN_CLEAR:
                    if (m_carMenuTime >= CAR_MENU_TRANS_TIME)
                    {
                        m_quadEffectManager.setGroupVisible(QuadEffectManager.GROUP_CAR_MENU, false);
                        setCarMenuState(CarMenuState.CAR_MENU_IDLE);
                    }
                    break;
            }
        }

        /// <summary>
        /// The make of the selected car on the menu backing.
        /// </summary>
        public void renderCarMenu(Graphics g)
        {
            if (m_carMenu == null || menuGetLength(m_carMenu) == 0 || !isCarMenuShowing())
            {
                return;
            }
            int carIndex = menuGetSelectedItem(m_carMenu);
            g.Begin();
            drawString(g, m_carMakes[carIndex], FONT_MENU_TITLE, getHalfWidth(),
                m_quadEffectManager.getMeshY(QuadEffectManager.MESH_CAR_MENU_BACKING), 18);
            g.End();
        }

        //////////////////////////////////////
        // Loading screen
        //////////////////////////////////////

        /// <summary>
        /// Starts the loading screen on a random tip; updateLoading moves to the next tip every
        /// MAX_LOADING_TUTE_TIME.
        /// </summary>
        public void initLoadingCycling()
        {
            m_loadingTuteRandomIndex = rand(0, TUTE_RANDOM_MESSAGE_NUM - 1);
            m_loadingTuteTime = 0;
            m_loadingTransitionTime = 0;
            m_loadingTuteFixedText = LOADING_TUTES[m_loadingTuteRandomIndex, TUTE_INDEX_TEXT];
        }

        public void updateLoading(int timeStep)
        {
            if (m_loadingTuteRandomIndex == -1)
            {
                return;
            }
            m_loadingTuteTime += timeStep;
            m_loadingTransitionTime = midp.Math.min(MAX_LOADING_TRANSITION_TIME, m_loadingTransitionTime + timeStep);
            if (m_loadingTuteTime >= MAX_LOADING_TUTE_TIME)
            {
                m_loadingTuteTime = 0;
                m_loadingTuteRandomIndex = (m_loadingTuteRandomIndex + 1) % TUTE_RANDOM_MESSAGE_NUM;
                m_loadingTuteFixedText = LOADING_TUTES[m_loadingTuteRandomIndex, TUTE_INDEX_TEXT];
            }
        }

        /// <summary>
        /// The current tip wrapped in the middle of the screen and a bar of loadingProgress
        /// (0..100) above the soft key bar.
        /// </summary>
        public void renderLoading(Graphics g, int loadingProgress)
        {
            int w = getWidth();
            int h = getHeight();
            g.Begin();
            if (m_loadingTuteRandomIndex != -1)
            {
                wrapString(m_loadingTuteFixedText, FONT_LOADING, TUTE_TEXT_WIDTH);
                drawPartWrappedString(g, FONT_LOADING, w >> 1, h >> 1, 18, 0, getNumWrappedLines());
            }
            int barWidth = w - 2 * WINDOW_TEXT_SIDE_MARGIN;
            int barY = h - SOFTKEYBAR_HEIGHT;
            g.setColor(0x444444);
            g.fillRect(WINDOW_TEXT_SIDE_MARGIN, barY, barWidth, 8);
            g.setColor(0xFFFFFF);
            g.fillRect(WINDOW_TEXT_SIDE_MARGIN, barY, barWidth * midp.Math.max(0, midp.Math.min(100, loadingProgress)) / 100, 8);
            g.End();
        }



        public static readonly int CACHE_GROUP_CAR_TEXTURES = 1;
        public static readonly int CACHE_GROUP_CAR_MODELS = 2;
        public static readonly int CACHE_GROUP_TEMPORARY = 3;

        public static readonly long[] IMAGE_IDS = new long[] {
                                                            55, 
                                                            1,
                                                            58,
                                                            4,
                                                            337, 
                                                            2,
                                                            333, 
                                                            2,
                                                            332, 
                                                            2,
                                                            334, 
                                                            2,
                                                            335, 
                                                            2,
                                                            336, 
                                                            2,
                                                            338, 
                                                            2,
                                                            331,
                                                            2,
                                                           
                                                            -1
                                                        };
    }

    public class AppEngineThread : Thread
    {
        long timeStartFrame;
        AppEngine engine;
        volatile bool done;

        public AppEngineThread(AppEngine e)
        {
            timeStartFrame = midp.System.currentTimeMillis();
            engine = e;
            done = false;
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        public void setDone()
        {
            done = true;
        }

        public override void run()
        {

 
        }
    }
}
