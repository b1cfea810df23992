// How a message is encoded: JSON when the message has no Protocal attribute, Binary when it says so.
namespace LightNet
{
    public enum ProtocalKind
    {
        JSON,
        Binary
    }
}
