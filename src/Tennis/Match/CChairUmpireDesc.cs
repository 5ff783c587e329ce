using UnityEngine;

// Set on a chair umpire's prefab: the bones of his head and neck, which turn to follow the ball
internal class CChairUmpireDesc : MonoBehaviour
{
	internal Transform	m_Head;
	internal Transform	m_Neck;
}
