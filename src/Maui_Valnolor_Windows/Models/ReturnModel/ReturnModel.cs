/*
 * Wrapper for API replies, whose payload sits under a Data field.
 */
namespace Maui_Valnolor_Windows.Models.ReturnModel;

public class ReturnModel<T>
{
    public T Data { get; set; }
}
