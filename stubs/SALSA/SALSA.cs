// Stand-in for SALSA LipSync (not its code): Salsa holds the audio analyzer that a script sets.
using System;
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class Salsa : MonoBehaviour
    {
        public Func<int, float[], float> audioAnalyzer;
    }
}
