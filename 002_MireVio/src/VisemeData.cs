/*
 * Holds one viseme event: its id, start time and duration, as set by the constructor.
 */
using UnityEngine;
using Newtonsoft.Json;

public class VisemeData
{
    public double Time { get; set; }
    public double Duration { get; set; }
    public uint Viseme { get; set; }

    public VisemeData(double startTime, uint viseme, double duration)
    {
        Time = startTime;
        Viseme = viseme;
        Duration = duration;
    }
}
