/*
 * Spawns NumberOfNPC yellow "@" labels, all at the world origin, once when the scene starts.
 * SpawnType picks TextMeshPro or the legacy TextMesh so the two can be compared.
 */
using UnityEngine;

namespace TMPro.Examples
{
    public class Benchmark03 : MonoBehaviour
    {

        /// <summary>
        /// 0 builds TextMeshPro objects; any other value builds TextMesh objects that need TheFont.
        /// </summary>
        public int SpawnType = 0;
        public int NumberOfNPC = 12;
        public Font TheFont;


        void Awake()
        {

        }


        void Start()
        {

            // Every object goes to (0,0,0), so all of them overlap.
            for (int i = 0; i < NumberOfNPC; i++)
            {

                if (SpawnType == 0)
                {

                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);
                    TextMeshPro textMeshPro = go.AddComponent<TextMeshPro>();
                    textMeshPro.alignment = TextAlignmentOptions.Center;
                    textMeshPro.fontSize = 96;
                    textMeshPro.text = "@";
                    textMeshPro.color = new Color32(255, 255, 0, 255);

                }
                else
                {

                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);
                    TextMesh text = go.AddComponent<TextMesh>();

                    // The TextMesh renderer is given the font's own material so it draws that
                    // font's glyphs.
                    go.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                    text.font = TheFont;
                    text.anchor = TextAnchor.MiddleCenter;
                    text.fontSize = 96;
                    text.color = new Color32(255, 255, 0, 255);
                    text.text = "@";
                }
            }
        }
    }


}
