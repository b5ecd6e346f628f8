/// <summary>
/// Contract with a parameterless bool query and a parameterless action call.
/// </summary>
public interface RatcherVehicle
{
	bool FindRatcher();

	void MakeRatcherJumpOut();
}
