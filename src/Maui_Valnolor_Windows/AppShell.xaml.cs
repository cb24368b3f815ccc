/*
 * Shell whose constructor only loads its XAML markup.
 */
namespace Maui_Valnolor_Windows;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
