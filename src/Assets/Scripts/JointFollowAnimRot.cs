using UnityEngine;

public class JointFollowAnimRot : MonoBehaviour
{
    public Transform animbone;
    ConfigurableJoint joint;
    Quaternion startrot;
    // Start is called before the first frame update, and again when the joint is added anew
    public void Start()
    {
        joint = GetComponent<ConfigurableJoint>();
        startrot = transform.localRotation;
    }

    // FixedUpdate turns the joint's drive to the animated bone's local rotation
    void FixedUpdate()
    {
        // Inverse(bone) * startrot: a drive that turns its start rotation by Inverse(target) lands
        // exactly on the bone's local rotation.
        joint.targetRotation = Quaternion.Inverse(animbone.localRotation) * startrot;
    }
}
