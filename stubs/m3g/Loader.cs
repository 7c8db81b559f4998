/*
 * Stands in for the M3G Loader: reads the plain text model format of the placeholder models and
 * returns the root objects (those without a parent) in file order.
 *
 * Entry point: Loader.load(byte[] data), the bytes of a UTF-8 text file.
 * Format: one object per line; empty lines and lines starting with '#' are skipped. A line is
 *   <type> <userID> <parent> [<key> <numbers>...]...
 * separated by spaces or tabs. <type> is World, Group, Mesh, Camera, Appearance or AnimationTrack.
 * <parent> is the 0-based index of an earlier object line (skipped lines not counted), or -1 for a
 * root object: a node (World, Group, Mesh, Camera) becomes a child of its parent, which must be a
 * World or Group; an Appearance fills the parent Mesh's first submesh that has none; an
 * AnimationTrack animates its parent object. Keys (a letter, then its numbers up to the next key):
 *   any node:        t x y z          translation (decimal numbers, 1.0 = 65536 in the x methods)
 *   Mesh:            s count          number of submeshes (1 if absent)
 *                    p x y z ...      vertex positions, 3 integers -32768..32767 per vertex (scale 1,
 *                                     bias 0)
 *                    n x y z ...      vertex normals, 3 integers -128..127 per vertex
 *   Appearance:      b blending       a CompositingMode with this blending (64 ALPHA, 65 ALPHA_ADD,
 *                                     66 MODULATE, 67 MODULATE_X2, 68 REPLACE); none if absent
 *                    l layer          the rendering layer (0 if absent)
 *   AnimationTrack:  a property       the animated property (256 ALPHA, 268 ORIENTATION as a
 *                                     quaternion x y z w, 270 SCALE x y z, 275 TRANSLATION x y z,
 *                                     276 VISIBILITY, 0 or 1); it must come before the keyframes
 *                    k time values    one keyframe: time in ms, then the property's values; the
 *                                     keyframes in ascending time
 * Example: a World holding a Group with user ID 12 at (0, 0.5, 0), in it a Mesh 37 with one
 * submesh whose Appearance blends ALPHA_ADD, and a turn of the group about Y within a second:
 *   World 0 -1
 *   Group 12 0 t 0 0.5 0
 *   Mesh 37 1 p -1 0 -1 1 0 -1 -1 0 1 1 0 1
 *   Appearance 0 2 b 65
 *   AnimationTrack 0 1 a 268 k 0 0 0 0 1 k 1000 0 1 0 0
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace m3g
{
    public static class Loader
    {
        public static Object3D[] load(byte[] data)
        {
            List<Object3D> objects = new List<Object3D>();
            List<Object3D> roots = new List<Object3D>();
            foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
            {
                string[] tokens = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0 || tokens[0].StartsWith("#")) continue;

                // Each key letter with the numbers that follow it.
                List<char> keys = new List<char>();
                List<List<float>> values = new List<List<float>>();
                for (int i = 3; i < tokens.Length; i++)
                {
                    if (char.IsLetter(tokens[i][0]))
                    {
                        keys.Add(tokens[i][0]);
                        values.Add(new List<float>());
                    }
                    else
                    {
                        values[values.Count - 1].Add(float.Parse(tokens[i], CultureInfo.InvariantCulture));
                    }
                }

                Object3D obj = create(tokens[0], keys, values);
                obj.m_userID = int.Parse(tokens[1], CultureInfo.InvariantCulture);
                int parentIndex = int.Parse(tokens[2], CultureInfo.InvariantCulture);
                objects.Add(obj);
                if (parentIndex < 0)
                {
                    roots.Add(obj);
                }
                else if (obj is AnimationTrack)
                {
                    objects[parentIndex].m_animationTracks.Add((AnimationTrack)obj);
                }
                else if (obj is Appearance)
                {
                    Appearance[] appearances = ((Mesh)objects[parentIndex]).m_appearances;
                    appearances[System.Array.IndexOf(appearances, null)] = (Appearance)obj;
                }
                else
                {
                    ((Group)objects[parentIndex]).addChild((Node)obj);
                }
            }
            return roots.ToArray();
        }

        private static Object3D create(string type, List<char> keys, List<List<float>> values)
        {
            Object3D obj;
            switch (type)
            {
                case "World": obj = new World(); break;
                case "Group": obj = new Group(); break;
                case "Camera": obj = new Camera(); break;
                case "Mesh":
                    {
                        VertexBuffer vertices = new VertexBuffer();
                        List<float> positions = field(keys, values, 'p');
                        if (positions != null) vertices.setPositions(vertexArray(positions, 2), 1.0f, null);
                        List<float> normals = field(keys, values, 'n');
                        if (normals != null) vertices.m_normals = vertexArray(normals, 1);
                        List<float> submeshes = field(keys, values, 's');
                        obj = new Mesh(vertices, submeshes == null ? 1 : (int)submeshes[0]);
                        break;
                    }
                case "Appearance":
                    {
                        Appearance appearance = new Appearance();
                        List<float> blending = field(keys, values, 'b');
                        if (blending != null)
                        {
                            appearance.setCompositingMode(new CompositingMode());
                            appearance.getCompositingMode().setBlending((int)blending[0]);
                        }
                        List<float> layer = field(keys, values, 'l');
                        if (layer != null) appearance.setLayer((int)layer[0]);
                        obj = appearance;
                        break;
                    }
                case "AnimationTrack":
                    {
                        List<int> times = new List<int>();
                        List<float[]> keyValues = new List<float[]>();
                        for (int i = 0; i < keys.Count; i++)
                        {
                            if (keys[i] != 'k') continue;
                            times.Add((int)values[i][0]);
                            keyValues.Add(values[i].GetRange(1, values[i].Count - 1).ToArray());
                        }
                        obj = new AnimationTrack((int)field(keys, values, 'a')[0], times.ToArray(), keyValues.ToArray());
                        break;
                    }
                default:
                    throw new IOException("Unknown object type " + type);
            }
            List<float> translation = field(keys, values, 't');
            if (translation != null) ((Node)obj).setTranslation(translation[0], translation[1], translation[2]);
            return obj;
        }

        private static List<float> field(List<char> keys, List<List<float>> values, char key)
        {
            int index = keys.IndexOf(key);
            return index < 0 ? null : values[index];
        }

        private static VertexArray vertexArray(List<float> components, int componentSize)
        {
            short[] shorts = new short[components.Count];
            for (int i = 0; i < shorts.Length; i++) shorts[i] = (short)components[i];
            VertexArray array = new VertexArray(shorts.Length / 3, 3, componentSize);
            array.set(0, shorts.Length / 3, shorts);
            return array;
        }
    }
}
