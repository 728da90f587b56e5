/*
 * Exposes a PlayAnimation method whose body performs no work.
 */
using UnityEngine;

namespace Obnedor
{
    public class InfiniteView : MonoBehaviour
    {
        public void PlayAnimation()
        {
        }
    }
}
