// Stand-in for the Unity engine API (not Unity's code): the three sprite effect components, holding the fields the stage sets.
using UnityEngine;

public class _2dxFX_Ghost : MonoBehaviour
{
    public float _offset;
    public float _ClipRight;
}

public class _2dxFX_Liquify : MonoBehaviour
{
    public float TurnToLiquid;
}

public class _2dxFX_CircleFade : MonoBehaviour
{
    public float _InOut;
    public float _Offset;
}
