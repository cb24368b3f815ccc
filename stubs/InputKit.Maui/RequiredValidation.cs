// Stand-in for InputKit.Maui's validations: a field's rule, and the one that fails an empty or missing text.
namespace InputKit.Shared.Validations;

public interface IValidation
{
    bool Validate(object value);
}

public class RequiredValidation : IValidation
{
    public bool Validate(object value) => !string.IsNullOrEmpty(value as string);
}
