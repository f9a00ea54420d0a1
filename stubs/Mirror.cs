// Stand-in for Mirror (the game's networking): the two members the plug-in reads, both set by the host.
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; set; }
    }

    public static class NetworkClient
    {
        public static bool active { get; set; }
    }
}
