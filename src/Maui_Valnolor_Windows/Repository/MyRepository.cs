/*
 * Calls the app's API through one static HttpClient based at Constants.ApiUrl, which MauiUtils
 * also reuses for the installer download. Every exception is caught: a failed MSI lookup returns
 * null and a failed login returns false. Callers therefore can't tell a network error from a
 * rejected request.
 */
using System.Net.Http.Json;
using Maui_Valnolor_Windows.Models;
using Maui_Valnolor_Windows.Models.ReturnModel;
using Maui_Valnolor_Windows.Utils;

namespace Maui_Valnolor_Windows.Repository;

public class MyRepository
{
    public static readonly HttpClient Client = new() { BaseAddress = new Uri(Constants.ApiUrl) };

    public async Task<ReturnModel<MsiFileApiModel>> GetWireScokMsiInfo(string type)
    {
        try
        {
            return await Client.GetFromJsonAsync<ReturnModel<MsiFileApiModel>>($"api/msi/{type}");
        }
        catch (Exception)
        {
            return null;
        }
    }

    public async Task<bool> UserLogin(LoginModel loginModel)
    {
        try
        {
            using var response = await Client.PostAsJsonAsync("api/login", loginModel);
            return response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
