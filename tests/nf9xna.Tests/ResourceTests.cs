/* Resources and the quad overlay: the shipped quad table, quad animation, missing resources, the
   silent placeholder sound. Needs the program's engine for the screen size (Xvfb). */
using System;
using System.IO;
using System.Reflection;
using midp;
using nf9_xna;
using Xunit;

namespace nf9xna.Tests
{
    /// <summary>
    /// Sharing the "Game" collection keeps these tests from running in parallel with the other
    /// tests on the same GameFixture and its engine.
    /// </summary>
    [Collection("Game")]
    public class ResourceTests
    {
        private const int QUAD_TABLE = 404;
        private const int SOUND_SELECT = 11;
        private readonly GameFixture m_fixture;

        public ResourceTests(GameFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void TheShippedQuadTableHitsATouchInsideAMeshAndNoneOutside()
        {
            m_fixture.Held(() =>
            {
                QuadEffectManager qem = new QuadEffectManager();
                qem.loadQuadData(ResourceManager.loadBinaryFile(QUAD_TABLE));
                qem.loadQuads(QuadEffectManager.GROUP_WINDOW);
                int mesh = QuadEffectManager.MESH_WINDOW_BUTTON_POSITIVE;
                // The centre of the mesh's bounds, by integer division: left 100 and right 201
                // give x = 150, which lies inside.
                int x = (qem.getMeshLeft(mesh) + qem.getMeshRight(mesh)) / 2;
                int y = (qem.getMeshTop(mesh) + qem.getMeshBottom(mesh)) / 2;

                Assert.True(qem.isPointWithinMesh(mesh, x, y));
                // Forty pixels below the bottom edge, in the same column, must miss the mesh.
                Assert.False(qem.isPointWithinMesh(mesh, x, qem.getMeshBottom(mesh) + 40));
            });
        }

        [Fact]
        public void AQuadAnimationPlayedAcrossTwoKeyframesInterpolatesAndEnds()
        {
            QuadMesh mesh = new QuadMesh();
            AnimPlayerQuad anim = new AnimPlayerQuad(new QuadEffectManager(), 0);
            anim.setNumAttributes(1);
            // Attribute 0 drives slot 4 of the mesh's attribF array, which the asserts read.
            anim.setupAttribute(0, mesh, 4);
            anim.setNumKeyframes(2);
            anim.setKeyframeTime(0, 0);
            anim.setKeyframeTime(1, 1000);
            anim.setAttribValue(0, 0, 0);
            anim.setAttribValue(0, 1, 65536);

            anim.playAnimAcross(AnimPlayerQuad.PLAY_RESTART, 0, 1);
            // Halfway between the keyframes at 0 and 1000 ms, linear interpolation from 0 to 65536
            // gives 32768.
            anim.update(500);
            Assert.Equal(32768, mesh.attribF[4]);
            Assert.True(anim.isAnimating());

            // The total time is now 1100 ms, past the last keyframe, so the value holds at the end
            // value of 65536 and the animation stops.
            anim.update(600);
            Assert.Equal(65536, mesh.attribF[4]);
            Assert.False(anim.isAnimating());
        }

        [Fact]
        public void TheMenusSelectSoundLoadsPlaysAndTakesTheOptionsSoundVolume()
        {
            AppEngine engine = m_fixture.m_engine;
            m_fixture.Held(() =>
            {
                engine.changeScene(0, SceneMenu.STATE_MAINMENU);
                engine.runLoop(16);
            });
            int state = -1;
            DateTime limit = DateTime.Now.AddSeconds(60);
            // The menu state is read on the game thread until it reaches the main menu or 60
            // seconds pass.
            while (state != SceneMenu.STATE_MAINMENU && DateTime.Now < limit)
                m_fixture.OnGameThread(() => state = engine.getSceneMenu().getState());
            m_fixture.Held(() =>
            {
                MediaManager mm = engine.getMediaManager();
                // Stopping the sound first means the next assert can only pass if playSoundSelect
                // starts it.
                mm.stopMedia(MediaManager.GROUP_MENU, SOUND_SELECT);
                Assert.False(mm.isMediaPlaying(MediaManager.GROUP_MENU, SOUND_SELECT));
                engine.getSceneMenu().playSoundSelect();
                Assert.True(mm.isMediaPlaying(MediaManager.GROUP_MENU, SOUND_SELECT));

                float saved = engine.getSFXVolume();
                engine.setSoundVolume(0.5f);
                // getPlayer is non-public, so reflection fetches the Player behind the select
                // sound.
                Player player = (Player)typeof(MediaManager).GetMethod("getPlayer", BindingFlags.NonPublic | BindingFlags.Instance)
                                                            .Invoke(mm, new object[] { MediaManager.GROUP_MENU, SOUND_SELECT });
                // A volume of 0.5 shows up as 50, so the player's volume runs on a 0–100 scale.
                Assert.Equal(50f, player.Volume);
                // The volume read before is put back so later tests on the shared engine keep it.
                engine.setSoundVolume(saved);
            });
        }

        [Fact]
        public void ABinaryFileWithoutAFileFailsWithAnIOException()
        {
            // ThrowsAny also accepts subclasses of IOException, such as FileNotFoundException, for
            // an id with no file.
            Assert.ThrowsAny<IOException>(() => ResourceManager.loadBinaryFile(9999));
        }
    }
}
