using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Background clouds: they drift left through the view at their own speeds, and one that leaves
/// the view on the left comes back from the right at a new height.
/// </summary>
public class CloudController : MonoBehaviour
{
	public GameObject[] cloudPrefabs;
	public int numberOfClouds = 8;
	public float minSpeed = 0.5f, maxSpeed = 2f;
	public float minY = 5f, maxY = 20f;

	private List<GameObject> clouds;
	private List<float> speeds;
	private Camera mainCamera;

	public void Start()
	{
		mainCamera = Camera.main;
		clouds = new List<GameObject>(numberOfClouds);
		speeds = new List<float>(numberOfClouds);
		if (cloudPrefabs.Length == 0)
		{
			return;
		}
		for (int i = 0; i < numberOfClouds; i++)
		{
			float x = Mathf.Lerp(ViewLeft(), ViewRight(), (i + 0.5f) / numberOfClouds);
			GameObject cloud = (GameObject)Instantiate(cloudPrefabs[i % cloudPrefabs.Length], new Vector3(x, Random.Range(minY, maxY), 0), Quaternion.identity);
			cloud.transform.parent = transform;
			clouds.Add(cloud);
			speeds.Add(Random.Range(minSpeed, maxSpeed));
		}
	}

	float ViewLeft()
	{
		return mainCamera.ViewportToWorldPoint(Vector3.zero).x;
	}

	float ViewRight()
	{
		return mainCamera.ViewportToWorldPoint(Vector3.one).x;
	}

	public void Update()
	{
		for (int i = 0; i < clouds.Count; i++)
		{
			Transform cloud = clouds[i].transform;
			cloud.position += Vector3.left * speeds[i] * Time.deltaTime;
			// Off the left edge by a screen's tenth: back in from the right.
			float margin = (ViewRight() - ViewLeft()) * 0.1f;
			if (cloud.position.x < ViewLeft() - margin)
			{
				cloud.position = new Vector3(ViewRight() + margin, Random.Range(minY, maxY), cloud.position.z);
				speeds[i] = Random.Range(minSpeed, maxSpeed);
			}
		}
	}

	public List<GameObject> GetClouds()
	{
		return clouds;
	}
}
