/*
 * Holds one menu backdrop: a reflection map passed to car loads, a background mesh node and, when
 * animated, an animation player. loadItems builds them through the engine's resource manager and
 * must run before the mesh or map is used; update then advances the optional animation.
 */
using System;
using m3g;

namespace nf9_xna
{
    public class SceneMenuGarageEnvironment
    {
        public SceneMenuGarageEnvironment()
        {
            reflectionMap = null;
            mesh = null;
            player = null;
        }

        public void Dispose()
        {
        }

        public void loadItems(
            int reflectionResId,
            int bgTexId,
            int bgMeshId,
            int bgMeshApp,
            int meshResId,
            int animId,
            Boolean floorAppearance,
            Boolean decalAppearance)
        {
            AppEngine engine = AppEngine.getCanvas();
	        ResourceManager rm = engine.getResourceManager();
            reflectionMap = rm.loadImage2D(reflectionResId,0);
	        Image2D bgTex = rm.loadImage2D(bgTexId, 0);
	        mesh = rm.loadM3GNode(bgMeshId);
	        AppEngine.helperApplyTexture(mesh,bgTex);
	        AppEngine.helperApplyAppearance(mesh,bgMeshApp);
	        // Scales the background uniformly by 6553, about 0.1 in 16.16 fixed point.
	        AppEngine.setScalex(mesh,6553,6553,6553);
	        // meshResId is read only when an animation id is given; the animated child is added to
	        // the background, which must then be a Group.
	        if (animId != -1)
	        {
		        Node animatedMesh = rm.loadM3GNode(meshResId);
		        AppEngine.helperApplyTexture(animatedMesh,bgTex);
		        AppEngine.helperApplyAppearance(animatedMesh,8);
		        ((Group)mesh).addChild(animatedMesh);

		        player = engine.getAnimationManager3D().createAnimPlayer3D();
		        player.setNode(animatedMesh);
		        player.startAnim(animId,true,true);
	        }

	        if (floorAppearance)
	        {
		        // Nodes are looked up by fixed user ids inside the loaded mesh, and the casts
		        // require nodes of matching types.
		        Group floorMesh = (Group)mesh.find(54);
		        AppEngine.helperApplyAppearance(floorMesh,7);
	        }
	        if (decalAppearance)
	        {
		        Node nodeDecal = (Node)mesh.find(55);
		        AppEngine.helperApplyAppearance(nodeDecal,7);
		        nodeDecal = (Node)mesh.find(56);
		        AppEngine.helperApplyAppearance(nodeDecal,7);
	        }

	        // Committed once, after every texture and appearance has been applied.
	        AppEngine.helperCommitMesh(mesh);
        }

        public void update(int timeStep)
        {
	        // player stays null for environments built without an animation, making update a
	        // no-op.
	        if (player != null)
            {
		        player.updateAnim(timeStep);
	        }
        }

        public Image2D reflectionMap;
        public Node mesh;
        public AnimPlayer3D player;
    }
}
