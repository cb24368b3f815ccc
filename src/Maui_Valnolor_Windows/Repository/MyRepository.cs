using System.Net.Http.Json;
using Maui_Valnolor_Windows.Models;
using Maui_Valnolor_Windows.Models.ReturnModel;
using Maui_Valnolor_Windows.Utils;

namespace Maui_Valnolor_Windows.Repository;

public class MyRepository
{
    public static readonly HttpClient Client = new() { BaseAddress = new Uri(Constants.ApiUrl) };

    public Task<ReturnModel<MsiFileApiModel>> GetWireScokMsiInfo(string type)
    {
        return Client.GetFromJsonAsync<ReturnModel<MsiFileApiModel>>($"api/msi/{type}");
    }

    public async Task<bool> UserLogin(LoginModel loginModel)
    {
        using var response = await Client.PostAsJsonAsync("api/login", loginModel);
        return response.IsSuccessStatusCode;
    }
}
