// Stand-in for RootMotion's Final IK (RootMotion.BipedReferences and RootMotion.FinalIK): the IK components of a rig
// and their solvers' settings. The rigs are art: a solver's Update moves the bones it was given, as far as the stand-in
// reaches (an aim solver turns its bones towards IKPosition; the full body solver brings each effector's bone to its
// offset goal), and clears the effectors' position offsets, as Final IK does after each update.
using UnityEngine;

namespace RootMotion
{
    public class BipedReferences
    {
        public Transform root;
    }
}

namespace RootMotion.FinalIK
{
    public enum FullBodyBipedEffector { Body, LeftShoulder, RightShoulder, LeftThigh, RightThigh, LeftHand, RightHand, LeftFoot, RightFoot }

    public enum FullBodyBipedChain { LeftArm, RightArm, LeftLeg, RightLeg }

    public abstract class IKSolver
    {
        public class Bone
        {
            public Transform transform;
            public float weight = 1f;
        }

        public Vector3 IKPosition;
        public float IKPositionWeight = 1f;

        public abstract void Update();
    }

    public abstract class IKSolverHeuristic : IKSolver
    {
        public Bone[] bones = new Bone[0];
    }

    // Each bone turns, by its weight, so that the last bone's forward axis points at IKPosition
    public class IKSolverAim : IKSolverHeuristic
    {
        public override void Update()
        {
            if (IKPositionWeight <= 0f || bones.Length == 0 || bones[bones.Length - 1].transform == null) return;
            Transform aim = bones[bones.Length - 1].transform;
            foreach (Bone b in bones)
            {
                if (b.transform == null) continue;
                Quaternion turn = Quaternion.FromToRotation(aim.forward, IKPosition - aim.position);
                b.transform.rotation = Quaternion.Slerp(Quaternion.identity, turn, b.weight * IKPositionWeight) * b.transform.rotation;
            }
        }
    }

    public class IKConstraintBend
    {
        public float weight;
        public Vector3 direction = Vector3.right;
    }

    public class FBIKChain
    {
        public float pull = 1f;
        public float reach = 0.1f;
        public IKConstraintBend bendConstraint = new IKConstraintBend();
    }

    public class IKEffector
    {
        public Transform bone;
        public Vector3 positionOffset;
    }

    public class IKMappingLimb
    {
        public float maintainRotationWeight;
    }

    public class IKSolverFullBodyBiped : IKSolver
    {
        private readonly IKEffector[] m_Effectors = new IKEffector[9];
        private readonly FBIKChain[] m_Chains = new FBIKChain[5];
        private readonly IKMappingLimb[] m_Limbs = new IKMappingLimb[4];
        private Transform m_Root;

        public IKSolverFullBodyBiped()
        {
            for (int i = 0; i < m_Effectors.Length; i++) m_Effectors[i] = new IKEffector();
            for (int i = 0; i < m_Chains.Length; i++) m_Chains[i] = new FBIKChain();
            for (int i = 0; i < m_Limbs.Length; i++) m_Limbs[i] = new IKMappingLimb();
        }

        public void Initiate(Transform root) { m_Root = root; }

        public IKEffector GetEffector(FullBodyBipedEffector effector) { return m_Effectors[(int)effector]; }

        // Chain 0 is the body's, as in Final IK
        public FBIKChain GetChain(FullBodyBipedChain chain) { return m_Chains[(int)chain + 1]; }

        public IKMappingLimb GetLimbMapping(FullBodyBipedChain chain) { return m_Limbs[(int)chain]; }

        public override void Update()
        {
            if (m_Root == null) return;
            foreach (IKEffector e in m_Effectors)
            {
                if (e.bone != null) e.bone.position += e.positionOffset * IKPositionWeight;
                e.positionOffset = Vector3.zero;
            }
        }
    }

    public class FullBodyBipedIK : MonoBehaviour
    {
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
    }

    public class AimIK : MonoBehaviour
    {
        public IKSolverAim solver = new IKSolverAim();
    }

    public class RotationLimit : MonoBehaviour
    {
        public Quaternion defaultLocalRotation = Quaternion.identity;

        // The rotation the limits are measured from: the bone's current one, or the one given
        public void SetDefaultLocalRotation() { defaultLocalRotation = transform.localRotation; }
        public void SetDefaultLocalRotation(Quaternion localRotation) { defaultLocalRotation = localRotation; }
    }
}
