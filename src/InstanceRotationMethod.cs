/// <summary>
/// How a mesh instancer turns its instances: by the structure's facing, by a random yaw with wind
/// sway, or by the yaw given with each instance plus wind sway.
/// </summary>
public enum InstanceRotationMethod
{
	DirectionSensitive,
	RandomWind,
	SpecifiedWind
}
