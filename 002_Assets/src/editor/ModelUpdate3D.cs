public enum VisualizationType {
    Uninitialized,
    Voxel,
    MarchingCubes,
    Texture3D
}

public class ModelUpdate3D {
    public readonly VisualizationType visType;
    public readonly float volumeConstraint;
    public readonly Vec3i resolution;
    public readonly double[] loads;
    public readonly double[] supports;
    public readonly float visualizeTreshold;
    public readonly Vec3i symmetry;
    public readonly float rmin;
    public readonly short[] passiveElements;
    private readonly bool valid;

    public ModelUpdate3D(VisualizationType visType, float volumeConstraint, Vec3i resolution, double[] loads, double[] supports,
        float visualizeTreshold, Vec3i symmetry, float rmin, short[] passiveElements, bool valid) {
        this.visType = visType;
        this.volumeConstraint = volumeConstraint;
        this.resolution = resolution;
        this.loads = loads;
        this.supports = supports;
        this.visualizeTreshold = visualizeTreshold;
        this.symmetry = symmetry;
        this.rmin = rmin;
        this.passiveElements = passiveElements;
        this.valid = valid;
    }

    public bool Valid() {
        return valid;
    }
}
