/*
 * Credentials posted as JSON to api/login; the lowercase names become the JSON keys.
 */
namespace Maui_Valnolor_Windows.Models;

public class LoginModel
{
    public string email { get; set; }
    public string password { get; set; }
}
