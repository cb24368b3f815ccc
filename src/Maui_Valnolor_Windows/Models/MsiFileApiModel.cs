/*
 * Installer version data read from api/msi; the snake_case names match the JSON keys.
 */
namespace Maui_Valnolor_Windows.Models;

public class MsiFileApiModel
{
    public int version_code { get; set; }
    public string windows_version { get; set; }
}
