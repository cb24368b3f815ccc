// Stand-in for InputKit.Maui's FormView: a vertical stack whose submit button validates every field
// of the form and runs SubmitCommand only when all of them pass.
using System.Windows.Input;
using InputKit.Shared.Abstraction;

namespace InputKit.Shared.Controls;

public class FormView : VerticalStackLayout
{
    public static readonly BindableProperty SubmitCommandProperty =
        BindableProperty.Create(nameof(SubmitCommand), typeof(ICommand), typeof(FormView));

    public static readonly BindableProperty IsSubmitButtonProperty =
        BindableProperty.CreateAttached("IsSubmitButton", typeof(bool), typeof(FormView), false,
            propertyChanged: (button, _, isSubmit) =>
            {
                if ((bool)isSubmit)
                {
                    ((Button)button).Clicked += (sender, _) => Submit((Element)sender);
                }
            });

    public ICommand SubmitCommand
    {
        get => (ICommand)GetValue(SubmitCommandProperty);
        set => SetValue(SubmitCommandProperty, value);
    }

    public static bool GetIsSubmitButton(BindableObject view) => (bool)view.GetValue(IsSubmitButtonProperty);

    public static void SetIsSubmitButton(BindableObject view, bool value) => view.SetValue(IsSubmitButtonProperty, value);

    private static void Submit(Element button)
    {
        var form = button.Parent;
        while (form is not FormView)
        {
            form = form.Parent;
        }
        var formView = (FormView)form;
        if (formView.GetVisualTreeDescendants().OfType<IValidatable>().All(field => field.IsValid))
        {
            formView.SubmitCommand?.Execute(null);
        }
    }
}
