/// <summary>
/// Two checkpoint kinds, Enter and Exit; Enter is the default.
/// </summary>
public enum RatcherCheckpointType
{
	Enter,
	Exit
}
