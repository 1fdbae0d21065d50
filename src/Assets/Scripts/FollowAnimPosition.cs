using UnityEngine;

public class FollowAnimPosition : MonoBehaviour
{
    public Transform head;
    public GameObject hips;
    Vector3 startpos;
    bool once;
    // Start is called before the first frame update
    void Start()
    {
        startpos = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        // Follows the head while the hips' Patrolling is animated; after full ragdoll it resets
        // once to its starting local position and then stays there.
        if (hips.GetComponent<Patrolling>().isfullragdoll == false)
        {
            transform.position = head.position;
        }
        else
        {
            if (once == false)
            {
                transform.localPosition = startpos;
                once = true;
            }
        }
    }
}
