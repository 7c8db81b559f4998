using Microsoft.Xna.Framework;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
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
		private static Transform cahcedReflection = new Transform();
        public static void helperTransformHemisphereMap(Texture2D hemisphereTexture, Transform cameraTrans)
		{
			cahcedReflection.set(cameraTrans);
			cahcedReflection.postScale(0.5f, 0.5f, 0.5f);
			cahcedReflection.get(ref cachedMat);
			cachedMat[4] = cachedMat[8];
			cachedMat[5] = cachedMat[9];
			cachedMat[6] = cachedMat[10];
			cachedMat[8] = cachedMat[9] = cachedMat[10] = 0.0f;
			cachedMat[3] = 0.5f;
			cachedMat[7] = 0.5f;
			cachedMat[11] = 0.0f;
			cahcedReflection.set(cachedMat);
			hemisphereTexture.setTransform(ref cahcedReflection);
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
                int num = group.getChildCount();
                for (int i = 0; i < num; i++)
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
            Object3D[] temp = m_resourceManager.loadM3GFile(6);
            int numApps = getNumCars();
            int numFile1 = temp.Length;
            int numLib = numFile1 + (numApps - 1) * 4;
            m_appLibrary = new m3g.Appearance[numLib];
            for (int i = 0; i < numFile1; i++)
            {
                Appearance app = (Appearance)temp[i];
                m_appLibrary[i + 0] = app;
            }
            for (int i = 1; i < numApps; i++)
            {
                int c0 = 29;
                int c1 = c0 + i * 4;
                for (int j = 0; j < 4; j++)
                {
                    Appearance app = (Appearance)m_appLibrary[c0 + j].duplicate();
                    m_appLibrary[c1 + j] = app;
                }
            }
        }


        public void flushAppearanceLibrary()
        {
            for (int i = 0; i < m_appLibrary.Length; i++)
            {
                Appearance app = (Appearance)m_appLibrary[i];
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
                && libIndex != AppEngine.NUM_CAREER_EVENTS)
            {
                index += carIndex * 4;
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
                    Texture2D primTex = primApp.getTexture(0);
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
