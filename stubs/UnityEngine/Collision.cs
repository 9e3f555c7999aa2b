// Stand-in for the Unity engine's Collision: the other side of a contact, handed to OnCollisionEnter/Stay/Exit.
namespace UnityEngine
{
    public class Collision
    {
        internal Collision() { }
    }
}
