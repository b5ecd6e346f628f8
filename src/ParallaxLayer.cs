using UnityEngine;

/// <summary>
/// Moves the background layers behind the camera, each by its share of the camera's movement
/// (0 stays put, 1 moves with the camera). A teleport of the camera moves every layer along with
/// it, so the background looks unchanged. SetMaterial swaps the layers' material for an effect;
/// null gives each layer its own back.
/// </summary>
public class ParallaxLayer : MonoBehaviour
{
	public Transform[] layers;
	public float[] followFactors;

	private Transform cameraTransform;
	private Vector3 lastCameraPosition;
	private Material[] defaultMaterials;

	public void Start()
	{
		cameraTransform = Camera.main.transform;
		lastCameraPosition = cameraTransform.position;
		defaultMaterials = new Material[layers.Length];
		for (int i = 0; i < layers.Length; i++)
		{
			defaultMaterials[i] = layers[i].GetComponent<Renderer>().sharedMaterial;
		}
	}

	public void LateUpdate()
	{
		Vector3 delta = cameraTransform.position - lastCameraPosition;
		for (int i = 0; i < layers.Length; i++)
		{
			layers[i].position += new Vector3(delta.x * followFactors[i], delta.y * followFactors[i], 0);
		}
		lastCameraPosition = cameraTransform.position;
	}

	public void WarpCamera(Vector3 offset)
	{
		for (int i = 0; i < layers.Length; i++)
		{
			layers[i].position += new Vector3(offset.x, offset.y, 0);
		}
		lastCameraPosition += offset;
	}

	public void SetMaterial(Material m)
	{
		for (int i = 0; i < layers.Length; i++)
		{
			layers[i].GetComponent<Renderer>().sharedMaterial = m != null ? m : defaultMaterials[i];
		}
	}
}
