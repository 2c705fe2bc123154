using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// 애니메이션 세팅용
    /// </summary>
    public class DevActorAniControllerSetter : MonoBehaviour
    {
    }
}
