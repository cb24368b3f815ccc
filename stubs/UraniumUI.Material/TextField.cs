// Stand-in for UraniumUI.Material's TextField: an Entry that keeps the text, with the field's validations.
using InputKit.Shared.Abstraction;
using InputKit.Shared.Validations;

[assembly: XmlnsDefinition("http://schemas.enisn-projects.io/dotnet/maui/uraniumui/material", "UraniumUI.Material.Controls")]

namespace UraniumUI.Material.Controls;

public class TextField : ContentView, IValidatable
{
    public static readonly BindableProperty TitleColorProperty =
        BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(TextField),
            propertyChanged: (field, _, color) => ((TextField)field).entry.PlaceholderColor = (Color)color);

    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextField),
            propertyChanged: (field, _, color) => ((TextField)field).entry.TextColor = (Color)color);

    private readonly Entry entry = new();

    public TextField()
    {
        Content = entry;
    }

    /// <summary>
    /// Text isn't bindable here, unlike UraniumUI's TextField.
    /// </summary>
    public string Text
    {
        get => entry.Text;
        set => entry.Text = value;
    }

    public string Title
    {
        get => entry.Placeholder;
        set => entry.Placeholder = value;
    }

    public Color TitleColor
    {
        get => (Color)GetValue(TitleColorProperty);
        set => SetValue(TitleColorProperty, value);
    }

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    /// <summary>
    /// These four are only stored and change nothing shown, whereas UraniumUI's TextField draws
    /// them.
    /// </summary>
    public ImageSource Icon { get; set; }

    public double CornerRadius { get; set; }

    public Color AccentColor { get; set; }

    public Color BorderColor { get; set; }

    public List<IValidation> Validations { get; } = new();

    public bool IsValid => Validations.All(validation => validation.Validate(Text));
}
