/// <summary>
/// Gizmo shape choices, solid or wire, cube or sphere; Cube is the default.
/// </summary>
public enum HelperType{
		Cube,
		Sphere,
		WireCube,
		WireSphere
	}
