// DistanceToRay and DistanceToObjectByAxis are MathExtra's extension methods; callers name this namespace.
namespace Topology {
}
