public enum RayCastType {
	Sphere
}
