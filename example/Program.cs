// Plays the engine's part for the FirstLook SDK against the API replacement (see run.sh), then
// packs two records with the generated packers.
using System;
using System.Threading.Tasks;
using Fendezo.FirstLook;
using PurrNet;
using PurrNet.Packing;
using UnityEngine;

var host = new GameObject("FirstLook");
// The lifecycle component is attached to a host object and started by hand below, since there is
// no engine to call Start.
var lifecycle = host.AddComponent<FirstLookAutoLifecycle>();
var ready = new TaskCompletionSource<bool>();
lifecycle.OnReady += ready.SetResult;
host.SendMessage("Start");
// Waits until the lifecycle raises OnReady, then prints the bool it passed.
Console.WriteLine($"OnReady {await ready.Task}");

var client = lifecycle.Client;
Console.WriteLine($"Session id: {client?.CurrentSessionId}");
// The lifecycle creates this driver object by name; the null checks below cover the case where it
// does not exist.
var driver = GameObject.Find("FirstLookRuntimeDriver");
// Thirty Update calls at about 16 ms each imitate roughly half a second of frames.
for (var frame = 0; frame < 30; frame++)
{
    driver?.SendMessage("Update");
    await Task.Delay(16);
}

host.SendMessage("OnApplicationQuit");
driver?.SendMessage("OnApplicationQuit");
// Waits until the quit messages have ended the session before the objects are destroyed.
while (client != null && client.IsSessionActive)
    await Task.Delay(10);
UnityEngine.Object.Destroy(host);
UnityEngine.Object.Destroy(driver);
Console.WriteLine($"Session active after quit: {client?.IsSessionActive}; client reset by Destroy: {FirstLookClient.Instance == null}");

var packer = new BitPacker();
Packer<HitscanShooter.FireInput>.Write(packer, new HitscanShooter.FireInput { fire = true });
// fireBits is the position after the first record, and subtracting it from the later position
// gives the second record's size.
var fireBits = packer.positionInBits;
Packer<StatisticsManager.ServerStatsPacket>.Write(packer, new StatisticsManager.ServerStatsPacket { avgFps = 60, maxFps = 144, minFpx = 30 });
var statsBits = packer.positionInBits - fireBits;
// Rewinds so the two records are read back in the order they were written; reads must match write
// order.
packer.ResetPosition();
var fire = default(HitscanShooter.FireInput);
var stats = default(StatisticsManager.ServerStatsPacket);
Packer<HitscanShooter.FireInput>.Read(packer, ref fire);
Packer<StatisticsManager.ServerStatsPacket>.Read(packer, ref stats);
Console.WriteLine($"FireInput read back fire={fire.fire} in {fireBits} bits");
Console.WriteLine($"ServerStatsPacket read back avgFps={stats.avgFps} maxFps={stats.maxFps} minFpx={stats.minFpx} in {statsBits} bits");
