// Stand-in for Cinemachine's virtual camera: the scripts only hold a reference to it.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour { }
}
