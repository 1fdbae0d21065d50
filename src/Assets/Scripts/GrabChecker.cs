using UnityEngine;

public class GrabChecker : MonoBehaviour
{
    /// <summary>
    /// HandGrab sets these when a FixedJoint takes that side's hand, so each side is grabbed at
    /// most once.
    /// </summary>
    public bool grabbedleft, grabbedright;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
