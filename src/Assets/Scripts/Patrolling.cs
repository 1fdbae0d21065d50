/*
 * Moves a ragdoll character around a flat arena and drives its attacks. While not ragdolled,
 * FixedUpdate steers it toward moveto, a random wander point from SetMoveTo, or toward its target
 * during an attack or grab run. When a raycast or a trigger finds another character in the way, it
 * turns toward an escape point in moveaway instead. Once it is close enough to the target, Punch
 * and the Punchdelay coroutine pose the nearer arm through ConfigurableJoint target rotations. A
 * target touched by that hand while hittime is true goes into FullRagdoll, which disables this
 * component. Instances read each other's public fields, such as isfullragdoll, anim, hittime and
 * target, and the GrabChecker flags on the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Patrolling : MonoBehaviour
{
    /// <summary>
    /// moveto is the ground-level point being approached; moveaway is the escape point steered
    /// toward while isavoiding or iscolliding is set.
    /// </summary>
    public Vector3 moveto, moveaway;
    public Quaternion startrot;
    public bool isavoiding;
    public Vector3 hitpoint;
    public Vector3 othermoveto;
    public GameObject movetoobject;
    public GameObject moveawayobject;
    public bool isphys;
    public float distance;
    public bool iscolliding;
    public GameObject collideobject;
    bool once;
    /// <summary>
    /// Half-extents of the wander area, set in Start: x lies in [-35, 35] and z in [-10, 10].
    /// </summary>
    public float maxZ, maxX;
    public GameObject ball;
    public bool isfullragdoll;
    public Rigidbody spine;
    public bool ishitting;
    public Animator anim;
    public Transform target;
    /// <summary>
    /// Local poses of the hands and forearms, captured in Start; ReverseHit uses them to put the
    /// punching arm back.
    /// </summary>
    public Vector3 handstartposleft, forearmstartposleft, handstartposright, forearmstartposright;
    public Quaternion handstartrotleft, forearmstartrotleft, handstartrotright, forearmstartrotright;
    /// <summary>
    /// Latch so that a punch is chosen only once per attack run; ReverseHit clears it.
    /// </summary>
    bool handchoose;
    public GameObject hand, handleft, handright;
    public Transform prepposleft, prepposright;
    bool reachedprep;
    /// <summary>
    /// Choose between the mirrored left and right angles in Punch, Punchdelay and Hit.
    /// </summary>
    bool lefthit, righthit;
    /// <summary>
    /// The strike window: while true, this character's hand touching its target makes that target
    /// go full ragdoll in OnTriggerEnter.
    /// </summary>
    public bool hittime;
    public bool wanttohit;
    public List<Rigidbody> handbodies;
    public GameObject thismesh, animmesh;
    public Material texture, blank;
    public int rotatespeed;
    public bool wanttograb;
    public bool isgrabbing;
    public GameObject handtograb;
    public int reachspeed;
    public bool grabbedleft, grabbedright;
    // Start is called before the first frame update
    void Start()
    {
        rotatespeed = 2;
        startrot = transform.rotation;
        maxZ = 10;
        maxX = 35;
        anim = GetComponentInChildren<Animator>();
        // The arm poses are only read while the joint setup is still intact; FullRagdoll replaces
        // those joints.
        if (isfullragdoll == false)
        {
            handstartposleft = handleft.transform.localPosition;
            handstartrotleft = handleft.transform.localRotation;
            forearmstartposleft = handleft.transform.parent.localPosition;
            forearmstartrotleft = handleft.transform.parent.localRotation;
            handstartposright = handright.transform.localPosition;
            handstartrotright = handright.transform.localRotation;
            forearmstartposright = handright.transform.parent.localPosition;
            forearmstartrotright = handright.transform.parent.localRotation;
        }
        // FullRagdoll disables this component, yet Start goes on and still runs SelectTarget.
        SetMoveTo();
        if (isfullragdoll == true)
        {
            FullRagdoll();
        }
        SelectTarget();
    }
    /// <summary>
    /// Picks a random Patrolling in the scene and retries while it picks itself. With two
    /// characters, each retry has a one-in-two chance; if this is the only instance, it targets
    /// itself.
    /// </summary>
    public void SelectTarget()
    {
        Patrolling[] targets = (Patrolling[])FindObjectsOfType(typeof(Patrolling));
        target = targets[Random.Range(0, targets.Length)].gameObject.transform;
        if (target == gameObject.transform && targets.Length > 1)
        {
            SelectTarget();
        }
    }
    public IEnumerator WaitReset()
    {
        yield return new WaitForSecondsRealtime(1);
        ishitting = false;
    }
    private void FixedUpdate()
    {
        // If the target has already collapsed, a pending attack is dropped and ishitting is
        // cleared one real-time second later.
        if(target.GetComponent<Patrolling>().isfullragdoll == true)
        {
            if (wanttohit == true)
            {
                wanttohit = false;
                StartCoroutine(WaitReset());
            }
        }
        if (isfullragdoll == false)
        {
            if(ishitting == false)
            {
                // Every instance that is upright and not mid-punch reads the same key, so pressing
                // f starts an attack run on all of them at once.
                if (Input.GetKeyDown("f"))
                {
                    wanttohit = true;
                }
                if (wanttohit == true)
                {
                    isavoiding = false;
                    iscolliding = false;
                    moveto = new Vector3(target.position.x, 0, target.position.z);
                    anim.speed = 2.3f;
                    rotatespeed = 10;
                    GetComponent<Rigidbody>().mass = 10;
                    // During the run the body is heavier, turns five times faster and is locked in
                    // height and rotation, so only its yaw changes, through the Slerp below.
                    GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
                }
                if(wanttograb == true)
                {
                    isavoiding = false;
                    iscolliding = false;
                    moveto = new Vector3(target.position.x, 0, target.position.z);
                }
                Vector3 targetDir;
                if (isavoiding == true || iscolliding == true)
                {
                    // Escaping takes priority over the destination when choosing a heading.
                    targetDir = moveaway - transform.position;
                }
                else
                {
                    targetDir = moveto - transform.position;
                }
                distance = Vector3.Distance(transform.position, moveto);
                // Flattening the direction keeps LookRotation to a pure yaw about the vertical
                // axis.
                targetDir.y = 0.0f;
                Quaternion lookRotation = Quaternion.LookRotation(targetDir);
                // Eases part of the way toward the heading each step: at a 0.02 s fixed step and
                // rotatespeed 2, t is 0.04, so 4% of the remaining angle is covered (20% at speed
                // 10). The startrot factor keeps the model's initial orientation offset.
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation * startrot, Time.deltaTime * rotatespeed);
                if (Input.GetKeyDown("b") && ball != null)
                {
                    ball.GetComponent<Rigidbody>().useGravity = true;
                }
                // The reach distance depends on the target's state: 3.6 units for a collapsed
                // target and 3.5 units for an upright one.
                if (Vector3.Distance(transform.position, moveto) < 3.6f && target.gameObject.GetComponent<Patrolling>().isfullragdoll == true)
                {
                    print("Switched");
                    if (wanttohit == true)
                    {
                        if (handchoose == false)
                        {
                            // The target's root's first child carries the Patrolling that stands
                            // for that character; no punch is thrown while that character is
                            // itself attacking.
                            if (target.gameObject.transform.root.transform.GetChild(0).GetComponent<Patrolling>().wanttohit == false)
                            {
                                // The arm whose preparation point lies closer to the target throws
                                // the punch.
                                if (Vector3.Distance(prepposleft.transform.position, target.position) < Vector3.Distance(prepposright.transform.position, target.position))
                                {
                                    hand = handleft;
                                    lefthit = true;
                                }
                                else
                                {
                                    hand = handright;
                                    righthit = true;
                                }
                                Punch();
                                handchoose = true;
                            }
                        }
                    }
                    if (wanttograb == true)
                    {
                        if (Vector3.Distance(prepposleft.transform.position, target.position) < Vector3.Distance(prepposright.transform.position, target.position))
                        {
                            hand = handleft;
                        }
                        else
                        {
                            hand = handright;
                        }
                        // Aims at whichever of the target's hands is nearer to the chosen hand,
                        // unless GrabChecker marks it taken. For example, with the left hand
                        // nearer but grabbedleft true, the right hand is chosen. If both are
                        // taken, the other hand is still chosen.
                        if (Vector3.Distance(target.GetComponent<Patrolling>().handleft.transform.position, hand.transform.position) < Vector3.Distance(target.GetComponent<Patrolling>().handright.transform.position, hand.transform.position))
                        {
                            if(target.GetComponent<GrabChecker>().grabbedleft == false)
                            {
                                handtograb = target.GetComponent<Patrolling>().handleft;
                            }
                            else
                            {
                                handtograb = target.GetComponent<Patrolling>().handright;
                            }
                        }
                        else
                        {
                            if (target.GetComponent<GrabChecker>().grabbedright == false)
                            {
                                handtograb = target.GetComponent<Patrolling>().handright;
                            }
                            else
                            {
                                handtograb = target.GetComponent<Patrolling>().handleft;
                            }
                        }
                        // Switches from approaching to reaching; HandGrab clears isgrabbing once
                        // the hands join.
                        wanttograb = false;
                        isgrabbing = true;
                    }
                    // With no attack or grab pending, arriving at the point simply picks the next
                    // wander point.
                    if (isgrabbing == false && wanttohit == false)
                    {
                        SetMoveTo();
                    }
                }
                if (Vector3.Distance(transform.position, moveto) < 3.5f && target.gameObject.GetComponent<Patrolling>().isfullragdoll == false)
                {
                    print("Switched");
                    if (wanttohit == true)
                    {
                        // The target's animator is turned off as soon as an upright target is
                        // reached, so its body stops following the animation.
                        target.gameObject.GetComponent<Patrolling>().anim.enabled = false;
                        if (handchoose == false)
                        {
                            if (Vector3.Distance(prepposleft.transform.position, target.position) < Vector3.Distance(prepposright.transform.position, target.position))
                            {
                                hand = handleft;
                                lefthit = true;
                                righthit = false;
                            }
                            else
                            {
                                hand = handright;
                                righthit = true;
                                lefthit = false;
                            }
                            Punch();
                            handchoose = true;
                        }
                    }
                    if(isgrabbing == false && wanttohit == false)
                    {
                        SetMoveTo();
                    }
                }
                // Within 4 units of the escape point, normal steering toward moveto resumes.
                if (Vector3.Distance(transform.position, moveaway) < 4)
                {
                    isavoiding = false;
                    iscolliding = false;
                }
            }
        }
        if (iscolliding == true)
        {
            Debug.DrawRay(transform.position, transform.position - moveto, Color.red);
        }
        Debug.DrawRay(transform.position, moveto - transform.position, Color.blue);
        Debug.DrawRay(transform.position, moveaway - transform.position, Color.white);
        if (isfullragdoll == false)
        {
            RaycastHit hit;
            // Looks along the path to moveto. If the first thing hit is another character that is
            // not the target, this character steers to a point 3 units behind that character,
            // opposite the way it is heading, and keeps that escape point until avoidance ends.
            if (Physics.Raycast(transform.position, moveto - transform.position, out hit, Mathf.Infinity))
            {
                if (isavoiding == false && iscolliding == false && hit.collider.tag == "player" && hit.collider.gameObject.transform != target)
                {
                    isavoiding = true;
                    Debug.DrawRay(hit.collider.gameObject.transform.position, hit.collider.gameObject.transform.position - hit.collider.gameObject.GetComponent<Patrolling>().moveto, Color.blue);
                    Ray ray = new Ray(hit.collider.gameObject.transform.position, hit.collider.gameObject.transform.position - hit.collider.gameObject.GetComponent<Patrolling>().moveto);
                    othermoveto = ray.GetPoint(3);
                    moveaway = othermoveto;
                    print("Player");
                    hitpoint = hit.point;
                    StartCoroutine(FreezeWait());
                }
            }
        }
    }
    /// <summary>
    /// Locks both bodies in place and gives both the same yaw as the attacker-to-target direction.
    /// It then bends the chosen arm into a wind-up, with the forearm at -135 degrees for the left
    /// and 135 for the right. The arm's JointFollowAnimRot is disabled so the animation does not
    /// override the pose. Afterwards the attacker can move again but not rotate, and Punchdelay
    /// plays the strike.
    /// </summary>
    public void Punch()
    {
        target.GetComponent<Patrolling>().anim.enabled = false;
        GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
        target.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
        Vector3 targetDir;
        targetDir = target.position - transform.position;
        targetDir.y = 0.0f;
        Quaternion lookRotation = Quaternion.LookRotation(targetDir);
        transform.rotation = lookRotation * startrot;
        target.transform.rotation = lookRotation * startrot;

        GameObject forearm = hand.transform.parent.gameObject;
        ishitting = true;
        GameObject arm = hand.transform.parent.parent.gameObject;
        if(lefthit == true)
        {
            arm.GetComponent<ConfigurableJoint>().targetRotation = Quaternion.Euler(50, 45, 45);
            arm.GetComponent<JointFollowAnimRot>().enabled = false;
            forearm.GetComponent<ConfigurableJoint>().targetRotation = Quaternion.Euler(0, 0, -135);
            forearm.GetComponent<JointFollowAnimRot>().enabled = false;
            anim.enabled = false;
        }
        if (righthit == true)
        {
            arm.GetComponent<ConfigurableJoint>().targetRotation = Quaternion.Euler(50, 45, 45);
            arm.GetComponent<JointFollowAnimRot>().enabled = false;
            forearm.GetComponent<ConfigurableJoint>().targetRotation = Quaternion.Euler(0, 0, 135);
            forearm.GetComponent<JointFollowAnimRot>().enabled = false;
            anim.enabled = false;
        }
        GetComponent<Rigidbody>().mass = 3;
        GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationX;
        anim.speed = 1;
        StartCoroutine(Punchdelay(arm, forearm));
    }
    /// <summary>
    /// Timeline of a punch: after 0.1 s the target is released; 0.4 s later hittime opens, the arm
    /// swings to the mirrored strike angles and weighs 5. After 1 more second the window closes,
    /// the arm gets mass 0.1 and follows the animation again, and turning speed is restored. The
    /// animator only comes back if this character is still upright. ishitting stays true here;
    /// WaitReset or ReverseHit clears it.
    /// </summary>
    IEnumerator Punchdelay(GameObject arm, GameObject forearm)
    {
        yield return new WaitForSeconds(0.1f);
        target.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        yield return new WaitForSeconds(0.4f);
        hittime = true;
        if(lefthit == true)
        {
            arm.GetComponent<ConfigurableJoint>().targetRotation = Quaternion.Euler(60, 15, -105);
            arm.GetComponent<JointFollowAnimRot>().enabled = false;
            arm.GetComponent<Rigidbody>().mass = 5;
            forearm.GetComponent<ConfigurableJoint>().targetRotation = Quaternion.Euler(0, 0, -15);
            forearm.GetComponent<JointFollowAnimRot>().enabled = false;
            forearm.GetComponent<Rigidbody>().mass = 5;
        }
        if (righthit == true)
        {
            arm.GetComponent<ConfigurableJoint>().targetRotation = Quaternion.Euler(60, 15, 105);
            arm.GetComponent<JointFollowAnimRot>().enabled = false;
            arm.GetComponent<Rigidbody>().mass = 5;
            forearm.GetComponent<ConfigurableJoint>().targetRotation = Quaternion.Euler(0, 0, 15);
            forearm.GetComponent<JointFollowAnimRot>().enabled = false;
            forearm.GetComponent<Rigidbody>().mass = 5;
        }
        yield return new WaitForSeconds(1);
        hittime = false;
        arm.GetComponent<JointFollowAnimRot>().enabled = true;
        forearm.GetComponent<JointFollowAnimRot>().enabled = true;
        arm.GetComponent<Rigidbody>().mass = 0.1f;
        forearm.GetComponent<Rigidbody>().mass = 0.1f;
        rotatespeed = 2;
        anim.speed = 1;
        anim.enabled = isfullragdoll == false;
        yield return new WaitForSeconds(1);
    }
    /// <summary>
    /// Swaps the chosen arm's ConfigurableJoints for limited CharacterJoints: the forearm twists
    /// between -90 and 0 degrees with no swing, and the arm twists between -70 and 10 with 50
    /// degrees of swing. It also makes both parts heavy and interpolated, enables the hand collider
    /// and tags the forearm "hand" so contacts count as hand hits.
    /// </summary>
    public void Hit()
    {
        GameObject arm = hand.transform.parent.parent.gameObject;
        GameObject forearm = hand.transform.parent.gameObject;
        Destroy(forearm.GetComponent<ConfigurableJoint>());
        Destroy(arm.GetComponent<ConfigurableJoint>());
        var joint = forearm.AddComponent(typeof(CharacterJoint)) as CharacterJoint;
        joint.swingAxis = new Vector3(0, 0, -1);
        // SoftJointLimit is a struct, so each limit is copied, edited and assigned back; editing
        // the copy alone changes nothing.
        SoftJointLimit lowtwistLimit = joint.lowTwistLimit;
        lowtwistLimit.limit = -90;
        SoftJointLimit highTwistLimit = joint.highTwistLimit;
        highTwistLimit.limit = 0;
        SoftJointLimit swing1 = joint.swing1Limit;
        swing1.limit = 0;
        SoftJointLimit swing2 = joint.swing2Limit;
        swing2.limit = 0;
        joint.lowTwistLimit = lowtwistLimit;
        joint.highTwistLimit = highTwistLimit;
        joint.swing1Limit = swing1;
        joint.swing2Limit = swing2;
        forearm.GetComponent<JointFollowAnimRot>().enabled = false;
        joint.connectedBody = arm.GetComponent<Rigidbody>();
        CharacterJoint joint2 = arm.AddComponent(typeof(CharacterJoint)) as CharacterJoint;
        joint2.swingAxis = new Vector3(1, 0, 0);
        if(righthit == true)
        {
            // The twist axis is mirrored by side so both arms bend the same way relative to the
            // body.
            joint2.axis = new Vector3(0, 0, 1);
        }
        if (lefthit == true)
        {
            joint2.axis = new Vector3(0, 0, -1);
        }
        SoftJointLimit lowtwistLimit2 = joint2.lowTwistLimit;
        lowtwistLimit2.limit = -70;
        SoftJointLimit highTwistLimit2 = joint2.highTwistLimit;
        highTwistLimit2.limit = 10;
        SoftJointLimit swing12 = joint2.swing1Limit;
        swing12.limit = 50;
        SoftJointLimit swing22 = joint2.swing2Limit;
        swing22.limit = 0;
        joint2.lowTwistLimit = lowtwistLimit2;
        joint2.highTwistLimit = highTwistLimit2;
        joint2.swing1Limit = swing12;
        joint2.swing2Limit = swing22;
        arm.GetComponent<JointFollowAnimRot>().enabled = false;
        // The upper arm is hung from the spine body, the forearm from the upper arm.
        joint2.connectedBody = spine;
        arm.GetComponent<Rigidbody>().mass = 10;
        forearm.GetComponent<Rigidbody>().mass = 10;
        arm.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
        forearm.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
        hand.GetComponent<SphereCollider>().enabled = true;
        forearm.tag = "hand";
        anim.enabled = false;
        ishitting = true;
    }
    /// <summary>
    /// Undoes Hit after half a real-time second: it re-creates ConfigurableJoints from forearm to
    /// arm and from arm to spine, reruns JointFollowAnimRot.Start on both, and removes the
    /// CharacterJoints. Then it restores the saved local poses and clears the attack flags so
    /// another run can begin.
    /// </summary>
    public IEnumerator ReverseHit()
    {
        ishitting = false;
        print("Reverse");
        yield return new WaitForSecondsRealtime(0.5f);
        ConfigurableJoint joint = hand.transform.parent.gameObject.AddComponent(typeof(ConfigurableJoint)) as ConfigurableJoint;
        joint.connectedBody = hand.transform.parent.transform.parent.GetComponent<Rigidbody>();
        ConfigurableJoint joint2 = hand.transform.parent.transform.parent.gameObject.AddComponent(typeof(ConfigurableJoint)) as ConfigurableJoint;
        joint2.connectedBody = spine;
        joint.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        joint2.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        joint.gameObject.GetComponent<JointFollowAnimRot>().enabled = true;
        // Start is called by hand because the freshly added joints need the follow script set up
        // again.
        joint.gameObject.GetComponent<JointFollowAnimRot>().Start();
        joint2.gameObject.GetComponent<JointFollowAnimRot>().enabled = true;
        joint2.gameObject.GetComponent<JointFollowAnimRot>().Start();
        joint.GetComponent<Rigidbody>().mass = 0.1f;
        joint2.GetComponent<Rigidbody>().mass = 0.1f;
        joint.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.None;
        joint2.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.None;
        Destroy(hand.transform.parent.gameObject.GetComponent<CharacterJoint>());
        Destroy(hand.transform.parent.parent.gameObject.GetComponent<CharacterJoint>());
        print("Destroyed");
        if(lefthit == true)
        {
            hand.transform.localPosition = handstartposleft;
            hand.transform.localRotation = handstartrotleft;
            hand.transform.parent.localPosition = forearmstartposleft;
            hand.transform.parent.localRotation = forearmstartrotleft;
        }
        if(righthit == true)
        {
            hand.transform.localPosition = handstartposright;
            hand.transform.localRotation = handstartrotright;
            hand.transform.parent.localPosition = forearmstartposright;
            hand.transform.parent.localRotation = forearmstartrotright;
        }
        hand.GetComponent<SphereCollider>().enabled = false;
        anim.enabled = true;
        wanttohit = false;
        handchoose = false;
        // Removing the tag stops the forearm from counting as a hand in OnTriggerEnter and
        // HandGrab.
        joint.gameObject.tag = "Untagged";

    }
    /// <summary>
    /// Turns the character into a loose ragdoll: animation-following is disabled, and
    /// ConfigurableJoints are replaced by CharacterJoints connected to the parent's Rigidbody. If
    /// the parent has none, the joint connects to the Rigidbody three levels up. At the end the
    /// animator and this component are disabled, so FixedUpdate no longer steers it.
    /// </summary>
    public void FullRagdoll()
    {
        print("Ran");
        isfullragdoll = true;

        List<GameObject> jointobjects = new List<GameObject>();
        foreach (JointFollowAnimRot joint in GetComponentsInChildren<JointFollowAnimRot>())
        {
            joint.enabled = false;

        }

        ConfigurableJoint[] joints = GetComponentsInChildren<ConfigurableJoint>();
        
        for (int i = 0; i < joints.Length - 1; i++)
        {

            jointobjects.Add(joints[i].gameObject);
            // Destroy takes effect at the end of the frame, so the objects collected here still
            // exist when the new joints are added.
            Destroy(joints[i]);
        }
        for(int i = 0; i < jointobjects.Count; i++)
        {

            var joint = jointobjects[i].AddComponent(typeof(CharacterJoint)) as CharacterJoint;

            if (jointobjects[i].transform.parent.GetComponent<Rigidbody>())
            {
                joint.connectedBody = jointobjects[i].transform.parent.GetComponent<Rigidbody>();
            }
            else
            {
                joint.connectedBody = jointobjects[i].transform.parent.transform.parent.transform.parent.GetComponent<Rigidbody>();
            }
        }
        Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < bodies.Length - 1; i++)
        {
            bodies[i].constraints = RigidbodyConstraints.None;
            
        }
        AlwaysFaceCamera faceCamera = GetComponentInChildren<AlwaysFaceCamera>();


        // The AlwaysFaceCamera part loses its joint and body so it does not fall with the ragdoll.
        Destroy(faceCamera.gameObject.GetComponent<CharacterJoint>());
        Destroy(faceCamera.gameObject.GetComponent<Rigidbody>());

        anim.enabled = false;
        GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        enabled = false;
    }
    /// <summary>
    /// Two cases. First, an upright character entering the trigger while this one is not punching
    /// sets an escape point 5 units directly away from it. Second, a "hand" from another hierarchy
    /// makes this character collapse, but only if that hand's owner is punching, targets this
    /// character and is inside its hittime window.
    /// </summary>
    private void OnTriggerEnter(Collider collision)
    {
        if (collision.gameObject.tag == "player" && collision.gameObject != gameObject)
        {
            if (ishitting == false)
            {
                if (collision.gameObject.GetComponent<Patrolling>().isfullragdoll == false)
                {
                    isavoiding = true;
                    iscolliding = true;
                    Debug.DrawRay(transform.position, transform.position - collision.transform.position, Color.red);
                    Ray ray = new Ray(transform.position, transform.position - collision.transform.position);
                    othermoveto = ray.GetPoint(5);
                    moveaway = othermoveto;
                    collideobject = collision.gameObject;
                    StartCoroutine(FreezeWait());
                }
            }
        }
        if(collision.gameObject.tag == "hand")
        {
            // A hand whose root is this object's parent belongs to this character and is ignored.
            if(collision.gameObject.transform.root!= gameObject.transform.parent)
            {
                if (collision.gameObject.transform.root.transform.GetChild(0).gameObject.GetComponent<Patrolling>().ishitting == true)
                {
                    if (collision.gameObject.transform.root.transform.GetChild(0).gameObject.GetComponent<Patrolling>().target == gameObject.transform)
                    {
                        if (collision.gameObject.transform.root.transform.GetChild(0).gameObject.GetComponent<Patrolling>().hittime == true)
                        {
                            FullRagdoll();
                        }
                    }
                }
            }
        }
    }
    public IEnumerator FreezeWait()
    {
        if (isfullragdoll == false)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }
    /// <summary>
    /// Clears avoidance and picks a new wander point at ground level; with maxX 35 and maxZ 10, x
    /// lies in [-35, 35] and z in [-10, 10].
    /// </summary>
    public void SetMoveTo()
    {
        
        isavoiding = false;
        moveto = new Vector3(Random.Range(-maxX, maxX), 0,  Random.Range(-maxZ, maxZ));
        StartCoroutine(FreezeWait());
    }
    
}
