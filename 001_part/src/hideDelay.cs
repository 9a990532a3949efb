/*
 * Ten seconds after Awake, turns off the look-at and arm IK, then deactivates its own GameObject.
 */
using UnityEngine;
using RootMotion.FinalIK;
using Animancer;

public class hideDelay : MonoBehaviour {
    public LookAtController lookController;
    public LookAtIK lookIk;
    public ArmIK arm;

    private void Awake() {
        HideBoneDelay();
    }

    public void HideBoneDelay(){
        Invoke("HideBone", 10.0f);
    }

  

    void HideBone(){

        lookController.weight = 0f;
        // Both look-at weights are set to zero before the components are disabled.
        lookIk.solver.SetLookAtWeight(0f);
        

        lookController.enabled = false;
        arm.enabled = false;
    
        gameObject.SetActive(false);
    }

}
