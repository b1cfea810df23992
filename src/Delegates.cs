/// <summary>
/// Callback types shared by the lobby, HTTP and network code.
/// </summary>
namespace Delegates
{
    public delegate void VoidCallback();

    public delegate void ObjectCallback<T>(T arg);
}
