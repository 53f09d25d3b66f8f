// Stand-in for Unity's StarterAssets input holder: the look input that the host's mouse sets.
using UnityEngine;

namespace StarterAssets
{
    public class StarterAssetsInputs : MonoBehaviour
    {
        public Vector2 look;
    }
}
