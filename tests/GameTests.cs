// One test for each thing the game does, then the branches they rest on; each plays the example's scene.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene is one, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit makes a new instance for each test, so every test starts from a freshly built scene.
/// </summary>
public class GameTests
{
    const float dt = 0.02f;
    /// <summary>
    /// These hold the hips Patrolling of each character, in the order Build returns them.
    /// </summary>
    readonly Patrolling red, green, blue;

    public GameTests()
    {
        var characters = Scene.Build();
        (red, green, blue) = (characters[0], characters[1], characters[2]);
        // This first frame runs Start on every enabled script, then FixedUpdate and Update, so
        // each test begins after startup.
        Host.Frame(dt);
    }

    static void Play(float seconds)
    {
        // The count is rounded so that float division cannot drop a frame. For example, 0.2 / 0.02
        // gives 10 frames.
        for (int i = 0; i < Math.Round(seconds / dt); i++) Host.Frame(dt);
    }

    static void PlayUntil(Func<bool> done)
    {
        // At most 1000 frames, which is 20 seconds of play, so a condition that never comes true
        // ends the loop; the asserts that follow then fail instead.
        for (int i = 0; i < 1000 && !done(); i++) Host.Frame(dt);
    }

    static void Near(Quaternion expected, Quaternion actual) =>
        Assert.True(Math.Abs(expected.x * actual.x + expected.y * actual.y + expected.z * actual.z + expected.w * actual.w) > 0.9999f);

    // Red stands 8 from Green; Blue is far off; only Red walks.
    void Place()
    {
        // Red to Green is 8, which is beyond the 2 + 2 reach of the hips triggers. Disabled
        // Animators are not moved by Step, so Green and Blue stay put.
        red.transform.position = Vector3.zero;
        green.transform.position = new Vector3(0, 0, 8);
        blue.transform.position = new Vector3(30, 0, -9);
        red.target = green.transform;
        green.anim.enabled = blue.anim.enabled = false;
    }

    // Green lies knocked out, turned so that its right hand is the nearer to Red.
    void KnockedOutGreen()
    {
        Place();
        // A 90 degree turn about y carries Green's +x side, where the right arm hangs at local x
        // 0.6, toward -z, that is toward Red at the origin.
        green.transform.rotation = Quaternion.Euler(0, 90, 0);
        green.FullRagdoll();
        red.wanttograb = true;
        PlayUntil(() => red.isgrabbing);
    }

    static void Touch(GameObject hand, GameObject other)
    {
        // Step only reports pairs that start to overlap. Jumping the hand onto the other object
        // creates a new pair at distance 0, so the contact messages fire on this frame.
        hand.transform.position = other.transform.position;
        Host.Frame(dt);
    }

    [Fact]
    public void Patrol()
    {
        foreach (var c in new[] { red, green, blue })
        {
            // Each starting target must be another character's transform, never the character's
            // own.
            Assert.Contains(c.target, new[] { red, green, blue }.Where(other => other != c).Select(other => other.transform));
            Assert.InRange(c.moveto.x, -c.maxX, c.maxX);
            Assert.InRange(c.moveto.z, -c.maxZ, c.maxZ);
        }
        // Facing is the cosine between Red's forward and the direction to moveto; it grows as Red
        // turns toward the point.
        float Facing() => Vector3.Dot(red.transform.forward, (red.moveto - red.transform.position).normalized);
        var (facing, start) = (Facing(), red.transform.position);
        Play(0.2f);
        Assert.True(Facing() > facing);
        // Ten frames at WalkSpeed 3 and speed 1 walk 0.6, so passing 0.5 needs the walk to run for
        // nearly all of them.
        Assert.True(Vector3.Distance(start, red.transform.position) > 0.5f);
        var point = red.moveto;
        // Placing Red 3 from moveto and playing one frame must be enough to make it choose a
        // different point.
        red.transform.position = point + new Vector3(3, 0, 0);
        Host.Frame(dt);
        Assert.NotEqual(point, red.moveto);
    }

    [Fact]
    public void Avoid()
    {
        Place();
        // Hips 3 apart lie inside 2 + 2, so the triggers meet. The test expects moveaway about 5
        // out on the -x side, away from Green.
        green.transform.position = new Vector3(3, 0, 0);
        Host.Frame(dt);
        Assert.True(red.isavoiding && red.iscolliding);
        Assert.InRange(red.moveaway.x, -5.5f, -4.5f);
        red.transform.position = red.moveaway;
        Host.Frame(dt);
        Assert.False(red.isavoiding || red.iscolliding);
        // Blue is 6 ahead along Red's path, beyond the triggers' reach of 4. The test expects
        // isavoiding to be set while iscolliding stays false.
        blue.transform.position = red.transform.position + (red.moveto - red.transform.position).normalized * 6;
        Host.Frame(dt);
        Assert.True(red.isavoiding && !red.iscolliding);
        red.isavoiding = false;
        green.FullRagdoll();
        // A knocked-out Green 3 behind Red overlaps its trigger, yet must not count as a
        // collision.
        green.transform.position = red.transform.position + new Vector3(0, 0, -3);
        Host.Frame(dt);
        Assert.False(red.iscolliding);
    }

    [Fact]
    public void Punch()
    {
        Place();
        Host.Frame(dt, "f");
        // The single frame with f pressed must set wanttohit and change the Animator speed and
        // rotatespeed at once.
        Assert.True(red.wanttohit && red.anim.speed == 2.3f && red.rotatespeed == 10);
        GameObject nearer = null;
        PlayUntil(() =>
        {
            // The nearer prep position is recomputed each frame, so the check compares against the
            // choice made on the frame ishitting turned on.
            nearer = Vector3.Distance(red.prepposleft.position, green.transform.position) < Vector3.Distance(red.prepposright.position, green.transform.position) ? red.handleft : red.handright;
            return red.ishitting;
        });
        Assert.Same(nearer, red.hand);
        Assert.True(Vector3.Distance(red.transform.position, green.transform.position) < 3.5f);
        var forearm = red.hand.transform.parent.gameObject;
        var arm = forearm.transform.parent.gameObject;
        float side = nearer == red.handleft ? -1 : 1;
        // Exact equality holds because the same Euler arguments give the same floats. The side
        // sign mirrors the forearm pose between the two arms.
        Assert.Equal(Quaternion.Euler(50, 45, 45), arm.GetComponent<ConfigurableJoint>().targetRotation);
        Assert.Equal(Quaternion.Euler(0, 0, 135 * side), forearm.GetComponent<ConfigurableJoint>().targetRotation);
        // With JointFollowAnimRot disabled, Host skips its FixedUpdate, so the punch pose set on
        // the joints is not overwritten by the animation.
        Assert.False(arm.GetComponent<JointFollowAnimRot>().enabled || red.anim.enabled);
        // 0.5 s is 25 frames, which must bring hittime and the second pose with a heavier forearm.
        Play(0.5f);
        Assert.True(red.hittime);
        Assert.Equal(Quaternion.Euler(60, 15, 105 * side), arm.GetComponent<ConfigurableJoint>().targetRotation);
        Assert.Equal(Quaternion.Euler(0, 0, 15 * side), forearm.GetComponent<ConfigurableJoint>().targetRotation);
        Assert.Equal(5, forearm.GetComponent<Rigidbody>().mass);
        // One more second must restore everything: following, the Animator, arm mass 0.1 and
        // rotatespeed 2.
        Play(1);
        Assert.False(red.hittime);
        Assert.True(arm.GetComponent<JointFollowAnimRot>().enabled && forearm.GetComponent<JointFollowAnimRot>().enabled && red.anim.enabled);
        Assert.Equal(0.1f, arm.GetComponent<Rigidbody>().mass);
        Assert.Equal(2, red.rotatespeed);
    }

    [Fact]
    public void KnockOut()
    {
        Place();
        Host.Frame(dt, "f");
        PlayUntil(() => green.isfullragdoll);
        Assert.True(green.isfullragdoll && red.hittime);
        var spine = green.spine.gameObject;
        // A missing component is null, and the implicit bool makes it false.
        Assert.False(spine.GetComponent<ConfigurableJoint>());
        // green.GetComponent gives the hips Rigidbody, so the spine must now hang from the hips by
        // a CharacterJoint.
        Assert.Same(green.GetComponent<Rigidbody>(), spine.GetComponent<CharacterJoint>().connectedBody);
        Assert.All(green.GetComponentsInChildren<JointFollowAnimRot>(), j => Assert.False(j.enabled));
        Assert.Equal(RigidbodyConstraints.None, green.spine.constraints);
        var face = green.GetComponentInChildren<AlwaysFaceCamera>().gameObject;
        Assert.False(face.GetComponent<CharacterJoint>() || face.GetComponent<Rigidbody>());
        Assert.False(green.anim.enabled || green.enabled);
        Play(1.5f);
        Assert.False(red.wanttohit || red.ishitting);
        var position = red.transform.position;
        Play(0.5f);
        // Within 0.5 s at WalkSpeed 3, Red can walk up to 1.5. The test expects it to move more
        // than 1 and to head for a point away from Green.
        Assert.True(Vector3.Distance(red.moveto, green.transform.position) > 3.6f);
        Assert.True(Vector3.Distance(position, red.transform.position) > 1);
    }

    [Fact]
    public void KnockedOutDuringItsOwnPunchStaysDown()
    {
        Place();
        green.target = red.transform;
        green.anim.enabled = true;
        Host.Frame(dt, "f");
        // Both press f on the same frame and target each other, so whichever goes down first is
        // checked.
        PlayUntil(() => red.isfullragdoll || green.isfullragdoll);
        Play(2);
        var down = red.isfullragdoll ? red : green;
        // Its own punch must not bring back the Animator two seconds later.
        Assert.True(down.ishitting);
        Assert.False(down.anim.enabled);
    }

    [Fact]
    public void Grab()
    {
        KnockedOutGreen();
        Assert.Same(green.handright, red.handtograb);
        PlayUntil(() => !red.isgrabbing);
        // Single throws unless exactly one of Red's hands holds a FixedJoint; the predicate uses
        // the implicit bool.
        var joint = new[] { red.handleft, red.handright }.Select(h => h.GetComponent<FixedJoint>()).Single(j => j);
        Assert.Equal(100000, joint.breakForce);
        var held = green.GetComponent<GrabChecker>();
        Assert.True(joint.connectedBody.gameObject == green.handleft ? held.grabbedleft : held.grabbedright);
        Assert.False(red.wanttograb);
    }

    [Fact]
    public void DropTheBall()
    {
        var ball = green.ball.GetComponent<Rigidbody>();
        Assert.False(ball.useGravity);
        Host.Frame(dt, "b");
        Assert.True(ball.useGravity);
    }

    [Fact]
    public void StartKnockedOut()
    {
        // A second Build replaces the scene the constructor made, so isfullragdoll is set before
        // Start has run on the new characters.
        var characters = Scene.Build();
        characters[0].isfullragdoll = true;
        Host.Frame(dt);
        Assert.False(characters[0].enabled || characters[0].anim.enabled);
        Assert.True(characters[0].spine.GetComponent<CharacterJoint>());
        Assert.True(characters[1].enabled);
    }

    [Fact]
    public void StiffArmAndBack()
    {
        Place();
        Host.Frame(dt, "f");
        PlayUntil(() => red.hittime);
        // Hit is called directly, so its effects are checked on the same frame, before any other
        // step.
        red.Hit();
        var forearm = red.hand.transform.parent.gameObject;
        var arm = forearm.transform.parent.gameObject;
        Assert.False(forearm.GetComponent<ConfigurableJoint>() || arm.GetComponent<ConfigurableJoint>());
        Assert.Equal(-90, forearm.GetComponent<CharacterJoint>().lowTwistLimit.limit);
        Assert.Same(red.spine, arm.GetComponent<CharacterJoint>().connectedBody);
        Assert.Equal("hand", forearm.tag);
        Assert.True(red.hand.GetComponent<SphereCollider>().enabled);
        // StartCoroutine runs the routine's first step at once. Play then resumes it as its waits
        // run out, over 30 frames.
        red.StartCoroutine(red.ReverseHit());
        Play(0.6f);
        Assert.True(forearm.GetComponent<ConfigurableJoint>() && arm.GetComponent<ConfigurableJoint>());
        Assert.False(forearm.GetComponent<CharacterJoint>() || arm.GetComponent<CharacterJoint>());
        Assert.True(forearm.GetComponent<JointFollowAnimRot>().enabled && arm.GetComponent<JointFollowAnimRot>().enabled);
        Near(Quaternion.identity, forearm.transform.localRotation);
        Assert.Equal(0.1f, arm.GetComponent<Rigidbody>().mass);
        Assert.False(red.hand.GetComponent<SphereCollider>().enabled);
    }

    [Fact]
    public void LimbsFollowTheAnimation()
    {
        var arm = red.handleft.transform.parent.parent;
        var follow = arm.GetComponent<JointFollowAnimRot>();
        follow.animbone.localRotation = Quaternion.Euler(10, 20, 30);
        // Trace of one frame: FixedUpdate sets targetRotation to Inverse(bone) times the start
        // rotation, which is identity. Step then sets localRotation to identity times
        // Inverse(Inverse(bone)), which is the bone's rotation again.
        Host.Frame(dt);
        Near(Quaternion.Euler(10, 20, 30), arm.localRotation);
        // Once the follower is disabled its FixedUpdate is skipped, so a hand-set targetRotation
        // survives the frame.
        follow.enabled = false;
        arm.GetComponent<ConfigurableJoint>().targetRotation = Quaternion.Euler(50, 45, 45);
        Host.Frame(dt);
        Assert.Equal(Quaternion.Euler(50, 45, 45), arm.GetComponent<ConfigurableJoint>().targetRotation);
    }

    [Fact]
    public void FollowTheAnimatedHead()
    {
        var follow = red.GetComponentInChildren<FollowAnimPosition>();
        var start = follow.transform.localPosition;
        follow.head.localPosition = new Vector3(0, 2, 1);
        Host.Frame(dt);
        Assert.True(Vector3.Distance(follow.head.position, follow.transform.position) < 1e-4f);
        red.FullRagdoll();
        Host.Frame(dt);
        // After FullRagdoll the head follower must be back at its start offset of (0, 1.3, 0) and
        // then stay wherever it is put.
        Assert.True(Vector3.Distance(start, follow.transform.localPosition) < 1e-4f);
        follow.transform.localPosition = Vector3.zero;
        Host.Frame(dt);
        Assert.Equal(Vector3.zero, follow.transform.localPosition);
    }

    [Fact]
    public void FaceTheCamera()
    {
        var face = red.GetComponentInChildren<AlwaysFaceCamera>().transform;
        // The constructor's frame has already run AlwaysFaceCamera.Update, so the face's forward
        // points at the camera.
        Assert.True(Vector3.Dot(face.forward, (Camera.main.transform.position - face.position).normalized) > 0.999f);
    }

    [Fact]
    public void KnockOutComesOnlyFromTheTargetsAttackerWhileHittimeIsOn()
    {
        Place();
        red.ishitting = red.hittime = true;
        red.target = red.transform;
        var collider = red.handright.GetComponent<SphereCollider>();
        // Spheres leaves out disabled colliders, so one frame disabled drops the hand's pairs from
        // touching. Re-enabling it makes them start again and fire anew.
        collider.enabled = false;
        Host.Frame(dt);
        collider.enabled = true;
        // At rest the hand, at local (0.6, -1.7, 0), lies about 1.8 from Red's own hips, inside 2
        // + 0.5. This contact must not knock out Red even though its target is itself.
        Host.Frame(dt);
        Assert.False(red.isfullragdoll);
        red.target = green.transform;
        red.hittime = false;
        Touch(red.handright, green.gameObject);
        Assert.False(green.isfullragdoll);
    }

    [Fact]
    public void HeldHandIsNotGrabbedAgainAndTheOtherIsTaken()
    {
        // Green's right hand is marked as held before KnockedOutGreen runs, so only the left
        // should be chosen.
        green.GetComponent<GrabChecker>().grabbedright = true;
        KnockedOutGreen();
        Assert.Same(green.handleft, red.handtograb);
        Touch(red.handright, green.handright);
        Assert.False(red.handright.GetComponent<FixedJoint>());
        Touch(red.handleft, green.handleft);
        Assert.Same(green.handleft.GetComponent<Rigidbody>(), red.handleft.GetComponent<FixedJoint>().connectedBody);
        Assert.True(green.GetComponent<GrabChecker>().grabbedleft);
    }

    [Fact]
    public void BWithNoBallDoesNothing()
    {
        var ball = green.ball.GetComponent<Rigidbody>();
        green.ball = null;
        var log = new StringWriter();
        // Host writes a script's exceptions to Console.Error. An empty capture therefore means no
        // script threw on that frame; standard error is restored before asserting.
        Console.SetError(log);
        Host.Frame(dt, "b");
        Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
        Assert.Equal("", log.ToString());
        Assert.False(ball.useGravity);
    }

    [Fact]
    public void SelectTargetNeverPicksItself()
    {
        for (int i = 0; i < 30; i++)
        {
            red.SelectTarget();
            Assert.NotSame(red.transform, red.target);
        }
        var characters = Scene.Build();
        // Destroy follows the children, so removing each root removes that character's hips and
        // Patrolling too. Red is left as its own only choice.
        foreach (var other in characters.Skip(1)) UnityEngine.Object.Destroy(other.transform.root.gameObject);
        Host.Frame(dt);
        Assert.Same(characters[0].transform, characters[0].target);
    }
}
