using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Holds the owner's boost flame alpha, damage smoke alpha and trail states, so NetWeb can apply
/// them to this car on the other side.
/// </summary>
public class VarSyncer : NetworkBehaviour
{
    public NetworkVariable<float> boostAlpha = new NetworkVariable<float>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<float> damageSmokeAlpha = new NetworkVariable<float>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<bool> LeftFrontTrail = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<bool> LeftRearTrail = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<bool> RightFrontTrail = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<bool> RightRearTrail = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    private CarController cc;

    void Update()
    {
        if (!IsOwner) return;
        if (cc == null) cc = GetComponent<CarController>();

        if (cc.boostFire.Count > 0)
        {
            boostAlpha.Value = cc.boostFire[0].main.startColor.color.a;
        }
        damageSmokeAlpha.Value = cc.damageSmoke.main.startColor.color.a;
        LeftFrontTrail.Value = cc.frontLeftTrailRenderer.GetComponent<TrailRenderer>().emitting;
        LeftRearTrail.Value = cc.leftTrailRenderer.GetComponent<TrailRenderer>().emitting;
        RightFrontTrail.Value = cc.frontRightTrailRenderer.GetComponent<TrailRenderer>().emitting;
        RightRearTrail.Value = cc.rightTrailRenderer.GetComponent<TrailRenderer>().emitting;
    }
}
