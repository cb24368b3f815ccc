/*
 * Page whose constructor only loads its XAML layout.
 */
namespace Maui_Valnolor_Windows.View.Pages;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
    }
}
