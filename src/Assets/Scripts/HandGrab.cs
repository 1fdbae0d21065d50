/*
 * Turns contact between this hand and a hand of the character this body is targeting into a grab,
 * joining the two with a FixedJoint. It reads and writes the Patrolling and GrabChecker components
 * on the first child of each character's root, which stand for the whole character. The grab only
 * happens while that Patrolling is in its grabbing phase. Each hand makes one grab attempt,
 * guarded by collided.
 */
using UnityEngine;

public class HandGrab : MonoBehaviour
{
    /// <summary>
    /// Latch set after the first grab attempt; while true, every later contact is ignored.
    /// </summary>
    public bool collided;
    /// <summary>
    /// Filled in only when a grab succeeds, with the first child of this hand's root.
    /// </summary>
    public GameObject hips;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnCollisionEnter(Collision col)
    {
        // Contacts with parts that share this hand's root are this character's own body and never
        // count.
        if(col.gameObject.transform.root != gameObject.transform.root)
        {
            if (collided == false)
            {
                if (col.gameObject.tag == "hand")
                {
                    // The other hand belongs to the character whose root's first child is the
                    // target chosen by this character's Patrolling.
                    if (col.gameObject.transform.root.GetChild(0).gameObject.transform == transform.root.GetChild(0).GetComponent<Patrolling>().target)
                    {
                        // Skips a hand that already carries a FixedJoint of its own.
                        if (col.gameObject.GetComponent<FixedJoint>() == false)
                        {
                            if (transform.root.GetChild(0).GetComponent<Patrolling>().wanttohit == false)
                            {
                                if (transform.root.GetChild(0).GetComponent<Patrolling>().isgrabbing == true)
                                {
                                    // HandIndicator.left decides which GrabChecker flag applies;
                                    // any hand whose left flag is false is treated as a right
                                    // hand.
                                    if(col.gameObject.GetComponent<HandIndicator>().left == true)
                                    {
                                        if(col.transform.root.GetChild(0).GetComponent<GrabChecker>().grabbedleft == false)
                                        {
                                            gameObject.AddComponent<FixedJoint>();
                                            // The weld holds until a force above 100000 breaks it.
                                            gameObject.GetComponent<FixedJoint>().breakForce = 100000;
                                            gameObject.GetComponent<FixedJoint>().connectedBody = col.gameObject.GetComponent<Rigidbody>();
                                            hips = transform.root.GetChild(0).gameObject;
                                            // Clearing both flags ends the reach in Patrolling, so
                                            // once it gets near its destination again it picks a
                                            // new wander point.
                                            transform.root.GetChild(0).GetComponent<Patrolling>().isgrabbing = false;
                                            transform.root.GetChild(0).GetComponent<Patrolling>().wanttograb = false;
                                            // Marks the target's left hand as taken, so later
                                            // grabs choose the right one.
                                            col.transform.root.GetChild(0).GetComponent<GrabChecker>().grabbedleft = true;
                                        }
                                    }
                                    else
                                    {
                                        if(col.transform.root.GetChild(0).GetComponent<GrabChecker>().grabbedright == false)
                                        {
                                            gameObject.AddComponent<FixedJoint>();
                                            gameObject.GetComponent<FixedJoint>().breakForce = 100000;
                                            gameObject.GetComponent<FixedJoint>().connectedBody = col.gameObject.GetComponent<Rigidbody>();
                                            hips = transform.root.GetChild(0).gameObject;
                                            transform.root.GetChild(0).GetComponent<Patrolling>().isgrabbing = false;
                                            transform.root.GetChild(0).GetComponent<Patrolling>().wanttograb = false;
                                            col.transform.root.GetChild(0).GetComponent<GrabChecker>().grabbedright = true;
                                        }
                                    }
                                    // Set even when the chosen hand was already taken and no joint
                                    // was made, so this hand gets only one try; nothing in this
                                    // class clears it.
                                    collided = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
