// Stand-in for InputKit.Maui's IValidatable: a field that FormView validates.
namespace InputKit.Shared.Abstraction;

public interface IValidatable
{
    bool IsValid { get; }
}
