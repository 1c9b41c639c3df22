/*
 * Creates NumberOfNPC objects at the world origin in Start, each showing a yellow "@" at font size
 * 96. SpawnType 0 builds them with TextMeshPro components; any other value builds them with legacy
 * TextMesh components drawn with TheFont.
 */
using UnityEngine;

namespace TMPro.Examples
{
    public class Benchmark03 : MonoBehaviour
    {
        public int SpawnType;

        public int NumberOfNPC = 12;
        public Font TheFont; // Used for TextMesh

        void Awake()
        {
        }

        void Start()
        {
            for (int i = 0; i < NumberOfNPC; i++)
            {
                // Only the value 0 selects TextMeshPro; every other SpawnType value falls through
                // to the TextMesh branch.
                if (SpawnType == 0)
                {
                    GameObject go = new GameObject();
                    go.transform.position = Vector3.zero;
                    TextMeshPro textMeshPro = go.AddComponent<TextMeshPro>();
                    textMeshPro.alignment = TextAlignmentOptions.Center;
                    textMeshPro.fontSize = 96;
                    textMeshPro.text = "@";
                    textMeshPro.color = new Color32(255, 255, 0, 255);
                }
                else
                {
                    GameObject go = new GameObject();
                    go.transform.position = Vector3.zero;
                    TextMesh textMesh = go.AddComponent<TextMesh>();
                    // The TextMesh renderer draws with the font's own material, so it is copied
                    // from TheFont. TheFont must therefore be assigned whenever SpawnType is not
                    // 0.
                    textMesh.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                    textMesh.font = TheFont;
                    textMesh.anchor = TextAnchor.MiddleCenter;
                    textMesh.fontSize = 96;
                    textMesh.color = new Color32(255, 255, 0, 255);
                    textMesh.text = "@";
                }
            }
        }
    }
}
