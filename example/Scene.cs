// The scene that the Unity editor would load, built by hand: a camera, three characters and a ball.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the scene that the example and the tests play, by hand. Each call to Build starts over,
/// so only the latest scene's objects get frames.
/// </summary>
public static class Scene
{
    public static List<Patrolling> Build()
    {
        // Clear runs first so that a second Build, as some tests do, replaces the earlier scene
        // instead of adding to it. It also reseeds Random, so the same targets and points come out
        // again.
        Host.Clear();
        // The MainCamera tag is what Camera.main looks up, and the faces turn toward that camera.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 10, -20);
        // Callers index this list in the order Red, Green, Blue. Only index 1, Green, gets the
        // ball.
        var characters = new List<Patrolling>
        {
            Character("Red", new Vector3(-10, 0, 0)), Character("Green", new Vector3(10, 0, 0)), Character("Blue", new Vector3(0, 0, 8))
        };
        var ball = new GameObject("Ball");
        // Gravity starts off on the ball; the tests expect the b key to turn it on.
        ball.AddComponent<Rigidbody>().useGravity = false;
        characters[1].ball = ball;
        return characters;
    }

    // A root whose first child is the hips; the limbs hang under the spine, their bones under the animated skeleton.
    static Patrolling Character(string name, Vector3 position)
    {
        // Patrolling sits on the hips, not on this root. A character's transform is therefore its
        // hips, and transform.root reaches the named object.
        var root = new GameObject(name);
        root.transform.position = position;
        var hips = Part("Hips", root.transform, Vector3.zero);
        hips.tag = "player";
        var patrolling = hips.AddComponent<Patrolling>();
        hips.AddComponent<GrabChecker>();
        // The hips Rigidbody must exist before Limb builds the spine. Limb joins each limb to its
        // parent's Rigidbody found by GetComponent, which would give null here otherwise.
        hips.AddComponent<Rigidbody>();
        hips.AddComponent<Animator>();
        // Two characters' hips triggers, radius 2 each, overlap when the hips are less than 4
        // apart; for example Red at x -10 and Green at x 10 are 20 apart and do not touch.
        var trigger = hips.AddComponent<SphereCollider>();
        trigger.radius = 2;
        trigger.isTrigger = true;
        // Every animated bone hangs straight under Skeleton, side by side, not nested like the
        // physical limbs.
        var skeleton = Part("Skeleton", hips.transform, Vector3.zero).transform;
        var spine = Limb("Spine", hips.transform, new Vector3(0, 0.3f, 0), skeleton);
        patrolling.spine = spine.GetComponent<Rigidbody>();
        var face = Part("Face", spine.transform, new Vector3(0, 1, 0));
        face.AddComponent<AlwaysFaceCamera>();
        face.AddComponent<Rigidbody>();
        face.AddComponent<ConfigurableJoint>().connectedBody = patrolling.spine;
        // With no rotation anywhere, Red's left side works out as follows: hips (-10, 0, 0), spine
        // (-10, 0.3, 0), arm (-10.6, 0.3, 0), forearm (-10.6, -0.7, 0), hand (-10.6, -1.7, 0).
        patrolling.handleft = Arm("Left", -1, spine.transform, skeleton);
        patrolling.handright = Arm("Right", 1, spine.transform, skeleton);
        patrolling.prepposleft = Part("PrepPosLeft", hips.transform, new Vector3(-1, 0, 0.5f)).transform;
        patrolling.prepposright = Part("PrepPosRight", hips.transform, new Vector3(1, 0, 0.5f)).transform;
        var follow = Part("HeadFollow", hips.transform, new Vector3(0, 1.3f, 0)).AddComponent<FollowAnimPosition>();
        follow.hips = hips;
        follow.head = Part("AnimHead", skeleton, new Vector3(0, 1.3f, 0)).transform;
        return patrolling;
    }

    /// <summary>
    /// x is -1 for the left arm and 1 for the right. It mirrors the shoulder offset and decides
    /// which of the indicator's two flags is set; 0 would set neither.
    /// </summary>
    static GameObject Arm(string side, int x, Transform spine, Transform skeleton)
    {
        var arm = Limb("Arm" + side, spine, new Vector3(0.6f * x, 0, 0), skeleton);
        var forearm = Limb("Forearm" + side, arm.transform, new Vector3(0, -1, 0), skeleton);
        var hand = Part("Hand" + side, forearm.transform, new Vector3(0, -1, 0));
        hand.tag = "hand";
        hand.AddComponent<Rigidbody>();
        // The hand is held by a CharacterJoint rather than a ConfigurableJoint, so no
        // JointFollowAnimRot turns it.
        hand.AddComponent<CharacterJoint>().connectedBody = forearm.GetComponent<Rigidbody>();
        hand.AddComponent<SphereCollider>();
        var indicator = hand.AddComponent<HandIndicator>();
        indicator.left = x < 0;
        indicator.right = x > 0;
        hand.AddComponent<HandGrab>();
        return hand;
    }

    /// <summary>
    /// Each limb gets a twin bone named Anim plus its name under the skeleton, at the same local
    /// position. JointFollowAnimRot copies that twin's local rotation into the limb's joint.
    /// </summary>
    static GameObject Limb(string name, Transform parent, Vector3 position, Transform skeleton)
    {
        var limb = Part(name, parent, position);
        limb.AddComponent<Rigidbody>();
        limb.AddComponent<ConfigurableJoint>().connectedBody = parent.GetComponent<Rigidbody>();
        limb.AddComponent<JointFollowAnimRot>().animbone = Part("Anim" + name, skeleton, position).transform;
        return limb;
    }

    /// <summary>
    /// The parent is set before the local position, so the given position is measured from the
    /// parent.
    /// </summary>
    static GameObject Part(string name, Transform parent, Vector3 position)
    {
        var part = new GameObject(name);
        part.transform.parent = parent;
        part.transform.localPosition = position;
        return part;
    }
}
