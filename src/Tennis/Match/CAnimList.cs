using UnityEngine;

// The animations of one kind a prefab lists (Resources Animation/<Anim>/!List, or a mod's asset bundle): each clip with
// its name in the menus, its accelerated version and its timings
internal class CAnimList : MonoBehaviour
{
	[System.Serializable]
	internal class CAnimInfo
	{
		/// <summary>
		/// m_Strike may be null. CAnim3D.LoadClip then puts null in the override controllers but
		/// still takes the entry's speed, info and author.
		/// </summary>
		[SerializeField] internal AnimationClip	m_Strike;
		[SerializeField] internal string			m_Name			= string.Empty;		// empty: the clip's name less the animation's
		[SerializeField] internal string			m_Acceleration	= string.Empty;		// name of the accelerated version
		[SerializeField] internal string			m_Speed			= string.Empty;		// playing speed, empty: the clip's
		[SerializeField] internal string			m_Info			= string.Empty;		// impact and other times (CAnim3D.m_InfoSup)
		[SerializeField] internal string			m_Author		= string.Empty;
		[SerializeField] internal bool			m_Hidden;							// not offered in the character sheet
	}

	[SerializeField] internal CAnimInfo[]	m_List;
	internal AssetBundle	m_AssetBundle;		// the mod's bundle it came from, null for the game's own
}
