using UnityEngine;

public class HandIndicator : MonoBehaviour
{
    /// <summary>
    /// HandGrab reads only left, so any hand without it counts as the right hand.
    /// </summary>
    public bool left;
    public bool right;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
