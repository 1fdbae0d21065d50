// Plays the scene at 0.02 s a frame. Each line typed presses its keys for one frame (the word grab
// ticks Want To Grab on every character still standing), then plays two seconds and prints what the characters do.
using System;
using System.Linq;
using UnityEngine;

var characters = Scene.Build();
for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Contains("grab"))
        foreach (var character in characters.Where(c => !c.isfullragdoll)) character.wanttograb = true;
    // Words other than grab split into one-character keys, so "fb" presses f and b together.
    var keys = words.Where(w => w != "grab").SelectMany(w => w.Select(k => k.ToString())).ToArray();
    // 100 frames of 0.02 s make the two seconds; keys go in on the first frame only, so GetKeyDown
    // sees each press once.
    for (int frame = 0; frame < 100; frame++) Host.Frame(0.02f, frame == 0 ? keys : new string[0]);
    foreach (var c in characters)
    {
        var held = c.GetComponent<GrabChecker>();
        Console.WriteLine($"{c.transform.root.gameObject.name} at {c.transform.position} target {c.target.root.gameObject.name}"
            + $" wanttohit {c.wanttohit} ishitting {c.ishitting} isfullragdoll {c.isfullragdoll} isgrabbing {c.isgrabbing}"
            + $" held{(held.grabbedleft ? " left" : "")}{(held.grabbedright ? " right" : "")}");
    }
    Console.WriteLine($"ball useGravity {characters[1].ball.GetComponent<Rigidbody>().useGravity}");
}
