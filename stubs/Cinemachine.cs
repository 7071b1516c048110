// Stand-in for Cinemachine's virtual cameras and brain. Not Cinemachine's code.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int Priority = 10;
    }

    /// <summary>Each frame moves its object to the x, y of the enabled virtual camera with the highest Priority.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        private void Update()
        {
            CinemachineVirtualCamera best = null;
            foreach (var v in Engine.Live<CinemachineVirtualCamera>().Where(v => v.enabled)) {
                if (best == null || v.Priority > best.Priority) best = v;
            }
            if (best == null) return;
            var p = best.transform.position;
            transform.position = new Vector3(p.x, p.y, transform.position.z);
        }
    }
}
