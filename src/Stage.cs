/*
 * Routes parsed character commands to the character picked by the command's index, passing along
 * the position anchors. On destroy it asks every character to remove its async lines.
 */
using UnityEngine;

public class Stage : MonoBehaviour
{
    public Character[] characters;
    public Sprite[] variants;

    public Transform[] positions;

    public SpriteRenderer background;
    public SpriteRenderer backgroundMiddle;
    public SpriteRenderer backgroundBack;

    public _2dxFX_Ghost ghostEffect;
    public _2dxFX_Liquify liquifyEffect;
    public _2dxFX_CircleFade circleEffect;

    void Awake()
    {
    }

    public void CharacterControl(string[] command, int index)
    {
        CharacterCommand ccom = new CharacterCommand(command);

        // An index outside the characters array throws here; the caller's index is passed through
        // unchanged.
        characters[ccom.index].Control(ccom, positions, index);
    }


    public void RemoveAllAsyncLines()
    {
        for (int i = 0; i < characters.Length; i++)
        {
            characters[i].RemoveAllAsyncLins();
        }
    }
    
    void OnDestroy()
    {
        RemoveAllAsyncLines();
    }
}
