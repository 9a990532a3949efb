/*
 * Maps Viseme values to the vowel groups A, I, U, O and E plus S, with every other value counted
 * as Silence; SetViseme is virtual so that subclasses decide what a viseme does.
 */
using UnityEngine;

//this script is meant for CATS mapping
public class VisemeReceiver : MonoBehaviour
{

    public virtual void SetViseme(Viseme viseme)
    {
        var group = GetVisemeGroup(viseme);
    }

    /// <summary>
    /// Any value not listed, Silence included, falls through to the default.
    /// </summary>
    public VisemeGroup GetVisemeGroup(Viseme viseme){
        switch (viseme)
        {
            case Viseme.AAA_1:
            case Viseme.AAA_2:
            case Viseme.AAA_3:
                return VisemeGroup.A;
            case Viseme.AII:
            case Viseme.JII:
                return VisemeGroup.I;
            case Viseme.UUU_1:
                return VisemeGroup.U;
            case Viseme.OOO_1:
            case Viseme.OOO_2:
            case Viseme.OOO_3:
            case Viseme.OOO_4:
                return VisemeGroup.O;
            case Viseme.EEE_1:
            case Viseme.EEE_2:
            case Viseme.EEE_4:
                return VisemeGroup.E;
            case Viseme.DDD:
            case Viseme.TTTS:
            case Viseme.SSS:
                return VisemeGroup.S;
            default:
                return VisemeGroup.Silence;
        }
    }
}
