/// <summary>
/// One level's saved scene name, score and one flag per banana.
/// </summary>
public class SavedLevelData
{
	public string sceneName;
	public int score;
	public bool[] bananas;
}
