using UnityEngine;

public class BindPoseExample : MonoBehaviour 
{
	void Start()
	{	
		//Make animation and rendering component
		gameObject.AddComponent<Animation>();
		gameObject.AddComponent<SkinnedMeshRenderer>();
		SkinnedMeshRenderer r = GetComponent<SkinnedMeshRenderer>();
		Animation a = GetComponent<Animation>();
		
		//Let's make a mesh!
		Mesh m = new Mesh();
		//Make triangles
		m.vertices = new Vector3[] {
				new Vector3(-1, 0, 0),
				new Vector3( 1, 0, 0),
				new Vector3(-1, 5, 0),
				new Vector3( 1, 5, 0)
		};
		m.uv = new Vector2[] {
			new Vector2(0, 0),
			new Vector2(1, 0),
			new Vector2(0, 1),
			new Vector2(1, 1)
		};
		m.triangles = new int[] {0, 1, 2, 1, 3, 2};
		m.RecalculateNormals();		
		//Apply material
		r.material = new Material(Shader.Find ("Diffuse"));
		
		//Apply weighting (first two vertices are weighted to "lower" bone, last two are weighted to "upper" bone)
		BoneWeight[] bw = new BoneWeight[4];
		// boneIndex refers to positions in r.bones and m.bindposes. A weight0 of 1 makes each
		// vertex follow exactly one bone.
		bw[0].boneIndex0 = 0;
		bw[0].weight0	= 1.0f;
		bw[1].boneIndex0 = 0;
		bw[1].weight0 = 1.0f;
		bw[2].boneIndex0 = 1;
		bw[2].weight0 = 1.0f;
		bw[3].boneIndex0 = 1;
		bw[3].weight0 = 1.0f;
		
		m.boneWeights = bw;
		
		//Apply bindposes
		Transform[] bones = new Transform[2];
		Matrix4x4[] bindPoses = new Matrix4x4[2];
		
		//We need to make 2 bones, then the binding poses.
		bones[0] = (new GameObject ("Lower")).transform;
		bones[0].parent = transform;
		//Set relationship such that the bone is in the origin
		bones[0].localRotation = Quaternion.identity;
		bones[0].localPosition = Vector3.zero;
		// The bind pose is the bone's world-to-local matrix times the mesh's local-to-world
		// matrix, taken at bind time. Here it is identity, because this bone sits at the mesh
		// origin with no rotation.
		bindPoses[0] = (bones[0].worldToLocalMatrix * transform.localToWorldMatrix);
		
		//Again for the second bone
		bones[1] = (new GameObject ("Upper")).transform;
		bones[1].parent = transform;
		//Set relationship such that the bone is 5 units up
		bones[1].localRotation = Quaternion.identity;
		bones[1].localPosition = new Vector3 (0, 5, 0);
		//We need the inverse world transformation of this bone at bind time since the model is exported
		//at the origin.
		bindPoses[1] = (bones[1].worldToLocalMatrix * transform.localToWorldMatrix);
		
		//Asign the bindposes to the mesh, and the bones to the renderer
		m.bindposes = bindPoses;
		// r.bones and m.bindposes must have the same length and order, so that bone index i uses
		// bind pose i.
		r.bones = bones;
		r.sharedMesh = m;
		
		//Now we can animate!
		AnimationCurve ac = new AnimationCurve();
		// Local z goes 0 → 3 → 0 over 2 seconds, with flat tangents at each key.
		ac.keys = new Keyframe[3] { new Keyframe (0, 0, 0,0), new Keyframe (1, 3, 0, 0), new Keyframe (2, 0, 0, 0) };
		AnimationClip clip = new AnimationClip();
		// "Lower" is a path to a child's name, so renaming that GameObject stops this curve from
		// driving it.
		clip.SetCurve ("Lower", typeof(Transform), "m_LocalPosition.z", ac);
		// The Animation component plays only legacy clips.
		clip.legacy = true;
		clip.wrapMode = WrapMode.Loop;
		a.AddClip (clip, "test");
		a.Play("test");
		
	}
}
