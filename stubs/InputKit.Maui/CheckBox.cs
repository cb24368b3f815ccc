// Stand-in for InputKit.Maui's CheckBox: a labelled box whose IsChecked a tap toggles.
namespace InputKit.Shared.Controls;

public class CheckBox : HorizontalStackLayout
{
    private readonly Label label = new();

    public CheckBox()
    {
        Children.Add(label);
        GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = !IsChecked) });
    }

    /// <summary>
    /// IsChecked raises no change notice here, unlike InputKit's bindable IsChecked.
    /// </summary>
    public bool IsChecked { get; set; }

    public Color Color { get; set; }

    public string Text
    {
        get => label.Text;
        set => label.Text = value;
    }

    public Color TextColor
    {
        get => label.TextColor;
        set => label.TextColor = value;
    }
}
