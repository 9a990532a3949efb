/*
 * Serializable usage counter holding accumulated seconds and a remaining allowance that starts at
 * 3600 seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Newtonsoft.Json;

namespace MireVio.Blocks
{
    [Serializable]
    public class RentadexUsage
    {
        public double TotalSeconds;
        public double TotalSecondsRemaining = 3600d;

        public RentadexUsage() { }
    }
}
