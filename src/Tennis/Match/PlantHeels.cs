using System.Collections;
using UnityEngine;

//===========================================================================
// Keeps the player model's feet on the ground: each leg's toe is never drawn below the height it had in the
// rest pose (measured once the model is scaled: DelayedStart, ScalingUpdated). CPlayer turns it off while
// its own IK places the feet (m_Ignore) and reads the toe heights for its grounded-foot IK.
internal class PlantHeels : MonoBehaviour
{
    [System.Serializable]
    internal class Leg
    {
        public Transform    foot;
        public Transform    toe;
        internal float      toeHeight;      // height of the toe above the ground in the rest pose, in metres
    }

    public Leg[]            legs            = new Leg[2];
    internal bool           m_DelayStart    = true;
    internal bool           m_Ignore;

    //---------------------------------------------------------------------------
    void Start()
    {
        if (m_DelayStart)
            StartCoroutine(DelayedStart(true));
    }

    //---------------------------------------------------------------------------
    // Measures the toes once the model stands in its rest pose (the frame after, if Delay)
    internal IEnumerator DelayedStart(bool Delay)
    {
        if (Delay)
            yield return null;
        for (int i = 0; i < legs.Length; i++)
            if (legs[i] != null && legs[i].toe != null)
                legs[i].toeHeight = legs[i].toe.position.y - transform.position.y;
    }

    //---------------------------------------------------------------------------
    // The model's scale went from its previous value to Scale: the measured heights follow (or are measured again)
    internal void ScalingUpdated(bool Remeasure, float Scale)
    {
        if (Remeasure)
        {
            StartCoroutine(DelayedStart(false));
            return;
        }
        float Previous = transform.localScale.y;
        for (int i = 0; i < legs.Length; i++)
            if (legs[i] != null && Previous != 0f)
                legs[i].toeHeight *= Scale / Previous;
    }

    //---------------------------------------------------------------------------
    void LateUpdate()
    {
        if (m_Ignore)
            return;
        for (int i = 0; i < legs.Length; i++)
        {
            Leg L = legs[i];
            if (L == null || L.foot == null || L.toe == null)
                continue;
            float Below = transform.position.y + L.toeHeight - L.toe.position.y;
            if (Below > 0f)
                L.foot.position += new Vector3(0f, Below, 0f);
        }
    }
}
