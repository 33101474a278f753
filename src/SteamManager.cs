/*
 * Empty component; DisallowMultipleComponent allows at most one per GameObject.
 */
using Steamworks;
using UnityEngine;

[DisallowMultipleComponent]
internal class SteamManager : MonoBehaviour
{
}
