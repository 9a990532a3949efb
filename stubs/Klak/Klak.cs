// Stand-in for Klak Motion (not its code): the scripts only switch BrownianMotion on and off; it
// moves nothing here.
using UnityEngine;

namespace Klak.Motion
{
    public class BrownianMotion : MonoBehaviour { }
}
