/*
 * Replaces the Salsa component's audio analyzer with a peak finder that works over interleaved
 * sample data.
 */
using UnityEngine;
using CrazyMinnow.SALSA;

// How to use plugin-code that calculates audio clip peak volumes
public class SALSA_Template_CustomAudioAnalysisPlugin : MonoBehaviour {
    void Start() {
        this.GetComponent<Salsa>().audioAnalyzer = CalcSimpleMaxPeakValue;
    }

    private float CalcSimpleMaxPeakValue(int channels, float[] audioData) {
        float peakValue = 0.0f;
        // Stepping by channels reads only the first channel; for stereo data, that is every second
        // sample. Only positive samples raise the peak, so empty or all-negative data returns 0.
        for (int i = 0; i < audioData.Length; i += channels){
            if (audioData[i] > peakValue) {
                peakValue = audioData[i];
            }
        }
        return peakValue;
    }
}
